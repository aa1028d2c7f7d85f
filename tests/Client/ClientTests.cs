/*
 * Each [Fact] that calls RunScenario starts this same test assembly again under mono with a
 * scenario name, and ClientScenarios.Main runs that scenario in the child process. A scenario
 * drives the client's forms, settings and SQLite database directly, then prints any exception to
 * stdout and exits with 1. The parent asserts exit code 0 and shows the child's output when it
 * fails. The browser and thumbnail tests run inside the test host instead. Modal message boxes
 * block the line that opened them, so scenarios close them from a WinForms Timer that searches
 * Application.OpenForms for a modal form other than their own.
 */
using System;
using System.Data;
using System.Reflection;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using jalvivik.client;
using jalvivik.client.commonforms;
using jalvivik.client.Properties;
using jalvivik.client.Utils;
using jalvivik.client.controls.form;
using V8WseHelper;
using Xunit;

// Needs the ClientHandler stand-in (stubs/ClientHandler/service.sh start) and a display (xvfb-run).
public class ClientTests
{
    // C4: a wrong password is refused by the login form, which says so and stays open; Sign stays empty.
    [Fact]
    public void WrongLoginStaysOnLoginFormWithEmptySign()
    {
        RunScenario("login");
    }

    // C6: loading the main window lists the store's templates, caches the DiyProduct rows in tb_diyProduct and
    // downloads the template covers into Work\Temp.
    [Fact]
    public void MainFormLoadCachesTemplates()
    {
        RunScenario("templates");
    }

    // C8: a DIY order submitted from the main window's order menu starts the uploader with its id.
    [Fact]
    public void DiyOrderStartsTheUploader()
    {
        RunScenario("diyorder");
    }

    // C12: 旋转画布 and 保存 on a landscape photo redo its album page, now portrait.
    [Fact]
    public void SavedPhotoRedoesItsPage()
    {
        RunScenario("savephoto");
    }

    // C2: a hidden, minimised main window shows itself again on WM_SHOWFIRSTINSTANCE.
    [Fact]
    public void MainFormShowsItselfOnShowFirstInstance()
    {
        RunScenario("showfirst");
    }

    // C5: the mini window's "下次不再显示" box saves MiniFormNotNextShow.
    [Fact]
    public void MiniFormNotNextShowIsSaved()
    {
        RunScenario("mini");
    }

    // C13: closing the browser window only hides it; an empty address is refused.
    [Fact]
    public void BrowserFormClosingOnlyHides()
    {
        using (BrowserForm form = new BrowserForm())
        {
            form.Show();
            form.Close();
            Assert.False(form.Visible);
            Assert.False(form.IsDisposed);
            form.Show();
            Assert.True(form.Visible);
            // The assertion needs exactly ArgumentNullException; any other exception type, or no
            // exception, fails the test.
            Assert.Throws<ArgumentNullException>(() => form.NavigateUrl = "");
        }
    }

    // C12: thumbnails fit into 268x201 keeping the aspect ratio.
    [Theory]
    [InlineData(4000, 3000, 268, 201)]
    [InlineData(3000, 4000, 150, 201)]
    public void ThumbnailFitsInto268x201(int width, int height, int thumbWidth, int thumbHeight)
    {
        // A GUID-named folder keeps the two theory cases from sharing files, and the finally block
        // deletes it recursively even when an assertion fails.
        string dir = Path.Combine(Path.GetTempPath(), "jalvivik-thumb-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        try
        {
            string photo = Path.Combine(dir, "photo.jpg");
            string thumb = Path.Combine(dir, "thumb.jpg");
            // Only the dimensions matter here, so a blank bitmap of the requested size is saved as
            // a JPEG.
            using (Bitmap bitmap = new Bitmap(width, height))
            {
                bitmap.Save(photo, ImageFormat.Jpeg);
            }
            // The constructor alone writes the thumbnail file; the object is not kept. The
            // expected sizes follow the larger shrink factor: for 4000x3000, 268/4000 gives
            // 268x201, and for 3000x4000, 201/4000 scales the width to 150.75, which the expected
            // 150 shows cut to a whole pixel.
            new ImageFilter(photo, thumb);
            using (Bitmap result = new Bitmap(thumb))
            {
                Assert.Equal(new Size(thumbWidth, thumbHeight), result.Size);
            }
        }
        finally
        {
            Directory.Delete(dir, true);
        }
    }

    // Under the test host, Application.StartupPath is the host's folder and Settings read no config of ours:
    // these scenarios run as the program runs, in "mono bin/jalvivik.tests.client.exe <scenario>".
    private static void RunScenario(string name)
    {
        // The assembly path is quoted so a folder with spaces stays one argument; mono runs the
        // assembly as a program, so ClientScenarios.Main is its entry point.
        ProcessStartInfo start = new ProcessStartInfo("mono", "\"" + typeof(ClientTests).Assembly.Location + "\" " + name);
        start.UseShellExecute = false;
        start.RedirectStandardOutput = true;
        using (Process process = Process.Start(start))
        {
            // Standard output is read to the end before WaitForExit, so a child that fills the
            // pipe is never left waiting for the parent.
            string output = process.StandardOutput.ReadToEnd();
            process.WaitForExit();
            // The child's printed exception becomes the failure message.
            Assert.True(process.ExitCode == 0, output);
        }
    }
}

public static class ClientScenarios
{
    /// <summary>
    /// Windows Forms expects a single-threaded apartment for its forms and common dialogs.
    /// </summary>
    [STAThread]
    public static int Main(string[] args)
    {
        try
        {
            // With no arguments, args[0] throws IndexOutOfRangeException, which the catch below
            // turns into exit code 1.
            if (args[0] == "login")
                WrongLogin();
            else if (args[0] == "templates")
                Templates();
            else if (args[0] == "showfirst")
                ShowFirstInstance();
            else if (args[0] == "mini")
                MiniNotNextShow();
            else if (args[0] == "diyorder")
                DiyOrder();
            else if (args[0] == "savephoto")
                SavePhoto();
            else
                throw new ArgumentException(args[0]);
            return 0;
        }
        catch (Exception ex)
        {
            // The exception goes to stdout because that is the stream RunScenario reads.
            Console.WriteLine(ex);
            return 1;
        }
    }

    private static void WrongLogin()
    {
        bool messageShown = false;
        using (LoginForm form = new LoginForm())
        using (Timer timer = new Timer { Interval = 200 })
        {
            form.txtStoreCode.Text = "0001";
            form.txtLoginName.Text = "zhang";
            form.txtPassword.Text = "wrong";
            // closes the message box that the login shows
            timer.Tick += delegate
            {
                // The tick runs inside the message box's own message loop, so the first modal form
                // that is not the login form is taken to be the message box.
                foreach (Form open in Application.OpenForms)
                {
                    if (open != form && open.Modal)
                    {
                        messageShown = true;
                        open.Close();
                        return;
                    }
                }
            };
            form.Show();
            timer.Start();
            // PerformClick returns only after the login handler ends, that is, after the timer has
            // closed its message box.
            form.btnLogin.PerformClick();
            timer.Stop();
            Assert.True(messageShown);
            Assert.True(form.Visible);
        }
        Assert.Equal(string.Empty, GlobalsHelper.Sign);
    }

    private static void Templates()
    {
        Guid calendarId = new Guid("60000000-0000-0000-0000-000000000003");
        string connectionString = "data source=" + Path.Combine(Application.StartupPath, "clientdb.3df");
        using (SQLiteConnection connection = new SQLiteConnection(connectionString))
        {
            connection.Open();
            // The calendar row and the three covers are removed first, so the checks below prove
            // that this load wrote them again.
            SQLiteCommand delete = new SQLiteCommand("DELETE FROM tb_diyProduct WHERE DiyProductId=@id", connection);
            delete.Parameters.Add("@id", DbType.Guid).Value = calendarId;
            delete.ExecuteNonQuery();
        }
        string[] covers = { "60000000000000000000000000000001.jpg", "60000000000000000000000000000002.jpg", "60000000000000000000000000000003.jpg" };
        Directory.CreateDirectory(Path.Combine(Application.StartupPath, "Work", "Temp"));   // as the program's first start does
        foreach (string cover in covers)
            File.Delete(Path.Combine(Application.StartupPath, "Work", "Temp", cover));
        // MainForm needs a successful login before it is created.
        Assert.True(GlobalsHelper.Login("0001", "zhang", "123456"));

        using (MainForm form = new MainForm(null))
        {
            form.Show();
            Assert.Equal("相册", form.tvTemplates.Nodes[0].Text);
            Assert.Equal("宝宝成长册", form.tvTemplates.Nodes[0].Nodes[0].Nodes[0].Text);
            // This polls for up to about 15 seconds (300 x 50 ms), pumping messages so the cover
            // downloads can finish. A timeout does not fail here: the Bitmap constructor below
            // throws for a missing cover.
            for (int i = 0; i < 300 && !covers.All(c => File.Exists(Path.Combine(Application.StartupPath, "Work", "Temp", c))); i++)
            {
                Application.DoEvents();
                System.Threading.Thread.Sleep(50);
            }
            foreach (string cover in covers)
                using (Bitmap bitmap = new Bitmap(Path.Combine(Application.StartupPath, "Work", "Temp", cover)))
                    Assert.Equal(new Size(120, 90), bitmap.Size);
            form.Close();
        }

        // A new connection is opened after the form closes to read the row the load cached again.
        using (SQLiteConnection connection = new SQLiteConnection(connectionString))
        {
            connection.Open();
            SQLiteCommand select = new SQLiteCommand("SELECT Name, MinPage FROM tb_diyProduct WHERE DiyProductId=@id", connection);
            select.Parameters.Add("@id", DbType.Guid).Value = calendarId;
            using (SQLiteDataReader reader = select.ExecuteReader())
            {
                Assert.True(reader.Read());
                Assert.Equal("十三月台历", reader.GetString(0));
                Assert.Equal(13, reader.GetInt32(1));
            }
        }
    }

    private static void ShowFirstInstance()
    {
        Assert.True(GlobalsHelper.Login("0001", "zhang", "123456"));
        using (MainForm form = new MainForm(null))
        {
            form.Show();
            form.WindowState = FormWindowState.Minimized;
            // The form is minimised and then hidden, so the message must restore both its
            // visibility and its window state.
            form.Hide();
            // Mono's own PostMessage (user32's is Windows-only): the message goes through the form's queue to WndProc
            Type xplatUI = typeof(Form).Assembly.GetType("System.Windows.Forms.XplatUI");
            Type msg = typeof(Form).Assembly.GetType("System.Windows.Forms.Msg");
            // The exact parameter types select the right overload. Enum.ToObject turns the integer
            // constant into the internal Msg enum that the method takes.
            xplatUI.GetMethod("PostMessage", BindingFlags.Static | BindingFlags.NonPublic, null,
                new Type[] { typeof(IntPtr), msg, typeof(IntPtr), typeof(IntPtr) }, null).Invoke(null,
                new object[] { form.Handle, Enum.ToObject(msg, WinHelper.WM_SHOWFIRSTINSTANCE), IntPtr.Zero, IntPtr.Zero });
            // DoEvents dispatches the queued message to the form's WndProc before the assertions
            // run.
            Application.DoEvents();
            Assert.True(form.Visible);
            Assert.Equal(FormWindowState.Normal, form.WindowState);
            form.Close();
        }
    }

    private static void DiyOrder()
    {
        // If the dialog never submits, the id stays Guid.Empty, and the cleanup below then deletes
        // nothing.
        Guid orderId = Guid.Empty;
        using (MainForm form = NewAlbum())
        using (Timer timer = new Timer { Interval = 200 })
        {
            WseHelper wse = new WseHelper();
            // unfinished orders of earlier runs against a long-running stand-in would eat zhang's 500.00
            if (wse.getUncompleteOrderAmount(GlobalsHelper.Customer.CustomerId) > 300) wse.ClearUncompleteOrderAmount();
            timer.Tick += delegate
            {
                frmComfirmOrder dialog = Application.OpenForms.OfType<frmComfirmOrder>().FirstOrDefault();
                // The tick waits until the payment label stops showing its loading text; stopping
                // the timer first makes sure the submit button is clicked only once.
                if (dialog == null || dialog.Controls.Find("lb_payinfo", true)[0].Text == "数据读取中")
                    return;
                timer.Stop();
                ((Button)dialog.Controls.Find("btnSubmit", true)[0]).PerformClick();
                orderId = dialog.OrderId;
            };
            timer.Start();
            // The order dialog appears while this handler runs, and the timer ticks inside it.
            Menu(form, "menuDiyOrder_Click");
            form.Close();
        }
        // The order id read from the dialog is passed on here.
        StartedUploader.Stop(orderId);
        // the order leaves the program's own database, where a later start from bin/ would upload it
        using (SQLiteConnection connection = new SQLiteConnection("data source=" + Path.Combine(Application.StartupPath, "clientdb.3df")))
        {
            connection.Open();
            foreach (string table in new[] { "tb_uploadOrder", "tb_uploadOrderItem", "tb_DiyOrder" })
            {
                // The table names are fixed literals, and the order id is passed as a parameter.
                SQLiteCommand delete = new SQLiteCommand("DELETE FROM " + table + " WHERE orderId=@id", connection);
                delete.Parameters.Add("@id", DbType.Guid).Value = orderId;
                delete.ExecuteNonQuery();
            }
        }
    }

    private static void SavePhoto()
    {
        using (MainForm form = NewAlbum())
        using (Timer timer = new Timer { Interval = 200 })
        {
            form.lstPhotos.SelectedIndex = 0;
            // The first photo is the 400x300 landscape one that NewAlbum added.
            Menu(form, "menuRotateCanvas_Click");
            // closes the message box "照片已保存"
            timer.Tick += delegate
            {
                foreach (Form open in Application.OpenForms)
                    if (open != form && open.Modal) { open.Close(); return; }
            };
            timer.Start();
            Menu(form, "menuSavePhoto_Click");
            form.Close();
        }
        // After the rotation and the save, the redone page must be taller than it is wide; the
        // size is shown if it is not.
        using (Bitmap page = new Bitmap(Path.Combine(Application.StartupPath, "Work", "customTempFolder", "output", "page1.jpg")))
            Assert.True(page.Height > page.Width, page.Size.ToString());
    }

    /// <summary>The main window, logged in as zhang, with a new 宝宝成长册 album of one landscape photo.</summary>
    private static MainForm NewAlbum()
    {
        // The caller owns the returned form and disposes of it.
        Assert.True(GlobalsHelper.Login("0001", "zhang", "123456"));
        MainForm form = new MainForm(null);
        form.Show();
        // This is the same tree path whose text Templates checks as 宝宝成长册.
        form.tvTemplates.SelectedNode = form.tvTemplates.Nodes[0].Nodes[0].Nodes[0];
        Menu(form, "menuNewAlbum_Click");
        string photo = Path.Combine(Path.GetTempPath(), "jalvivik-landscape.jpg");
        using (Bitmap bitmap = new Bitmap(400, 300))
            bitmap.Save(photo, ImageFormat.Jpeg);
        form.AddPhotos(new[] { photo });
        // The private LoadPhotoList refreshes lstPhotos, so index 0 exists for SavePhoto.
        typeof(MainForm).GetMethod("LoadPhotoList", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, null);
        return form;
    }

    private static void Menu(MainForm form, string handler)
    {
        // Handlers are private (sender, EventArgs) methods called with a null sender. A renamed
        // handler makes GetMethod return null, so Invoke throws, and the scenario exits with 1.
        typeof(MainForm).GetMethod(handler, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, new object[] { null, EventArgs.Empty });
    }

    private static void MiniNotNextShow()
    {
        bool before = Settings.Default.MiniFormNotNextShow;
        using (MiniForm form = new MiniForm())
        {
            try
            {
                form.chkNotNextShow.Checked = !before;
                // Reload reads the stored settings again, so the check proves the checkbox wrote
                // the value to storage, not only to memory.
                Settings.Default.Reload();
                Assert.Equal(!before, Settings.Default.MiniFormNotNextShow);
            }
            finally
            {
                // The original value is put back even when the assertion fails.
                form.chkNotNextShow.Checked = before;
            }
        }
        // The final Reload checks that putting the value back was saved as well.
        Settings.Default.Reload();
        Assert.Equal(before, Settings.Default.MiniFormNotNextShow);
    }
}
