// Order dialog (jobs C7 to C10): frmComfirmOrder opened with ShowDialog as the program opens it, logged in against the
// ClientHandler stand-in, on input made in Work\ in the shared formats. The dialog finds Work\, clientdb.3df and
// Uploader.exe beside its program (Application.StartupPath), which in a test host is the host's folder: each dialog test
// runs its scenario in this project's own program, "mono jalvivik.tests.order.exe <test name>", in a copy of bin/ with a
// clientdb.3df made from the schema (the service URL comes from the program's config).
using System;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.ExceptionServices;
using System.Threading;
using System.Windows.Forms;
using jalvivik.client.commonforms;
using jalvivik.client.Utils;
using V8WseHelper;
using Xunit;

namespace jalvivik.tests.order
{
    /// <summary>
    /// Class fixture: xUnit builds one for OrderDialogTests and shares it across that class's
    /// tests, which run one after another. Every scenario therefore runs in the same folder and
    /// database, and Dispose runs after the last of them.
    /// </summary>
    public class ProgramCopy : IDisposable
    {
        /// <summary>
        /// Each fixture gets a new folder name, so copies made by separate runs never collide.
        /// </summary>
        public readonly string Dir = Path.Combine(Path.GetTempPath(), "jalvivik-order-" + Guid.NewGuid().ToString("N"));

        public ProgramCopy()
        {
            string bin = Path.GetDirectoryName(typeof(ProgramCopy).Assembly.Location);
            Directory.CreateDirectory(Dir);
            // Only top-level .dll, .config and .exe files are copied, and these include this
            // project's own executable that Run starts.
            foreach (string f in Directory.GetFiles(bin).Where(f => f.EndsWith(".dll") || f.EndsWith(".config") || f.EndsWith(".exe")))
                File.Copy(f, Path.Combine(Dir, Path.GetFileName(f)));
            // Opening the connection creates the empty clientdb.3df. The schema script from
            // ../jalvivik.client, relative to bin, then builds its tables.
            using (SQLiteConnection conn = new SQLiteConnection("data source=" + Path.Combine(Dir, "clientdb.3df")))
            {
                conn.Open();
                new SQLiteCommand(File.ReadAllText(Path.Combine(bin, "../jalvivik.client/clientdb.sql")), conn).ExecuteNonQuery();
            }
        }

        public void Dispose()
        {
            // Removes the whole copy, including the Work inputs and the database that the
            // scenarios left.
            Directory.Delete(Dir, true);
        }
    }

    public class OrderDialogTests : IClassFixture<ProgramCopy>
    {
        readonly string dir;

        public OrderDialogTests(ProgramCopy copy)
        {
            dir = copy.Dir;
        }

        [Fact]
        public void PhotoPrintWorkIsPricedAndSubmitted() { Run(); }

        [Fact]
        public void DiyAlbumIsPricedEditedAndSubmitted() { Run(); }

        [Fact]
        public void CartIsPricedAndSubmitted() { Run(); }

        [Fact]
        public void TooLittleBalanceIsRefused() { Run(); }

        [Fact]
        public void PickUpModeStoresNoConsignee() { Run(); }

        [Fact]
        public void DiyAlbumWithoutManifestIsRefused() { Run(); }

        /// <summary>
        /// Runs in the test process, because the counter needs no dialog, files or service.
        /// </summary>
        [Fact]
        public void PhotoPrintPayCounterMergesRepeatedSpecIds()
        {
            PhotoPrintPayCounter cart = new PhotoPrintPayCounter();
            cart.InsertNewRecorder("1", "5寸", 1.20m, 0.80m, 2);
            PhotoPrintPayCounter work = new PhotoPrintPayCounter();
            work.InsertNewRecorder("2", "6寸", 1.00m, 1.00m, 1);
            work.InsertNewRecorder("1", "5寸", 9m, 9m, 3);
            work.InsertNewRecorder("2", "6寸", 1.00m, 1.00m, 4);
            // Merging work into cart sums spec 1 to 2 + 3 = 5 and spec 2 to 1 + 4 = 5. Each row
            // keeps the first prices seen for its spec, so work's 9.00 is dropped, and rows stay
            // in first-seen order.
            cart.InsertNewRecorder(work);
            // Row format is size;count;list price;charged price;amount;spec id. Amount is count ×
            // charged price: 5 × 0.80 = 4.00 and 5 × 1.00 = 5.00.
            Assert.Equal(new[] { "5寸;5;1.20;0.80;4.00;1", "6寸;5;1.00;1.00;5.00;2" }, cart.GetData());
        }

        // Runs the scenario of the same name in the copy of the program, under the test's display.
        void Run([CallerMemberName] string scenario = null)
        {
            // CallerMemberName sets scenario to the calling test's name, and Main looks that name
            // up as a method in the child program.
            ProcessStartInfo psi = new ProcessStartInfo("mono", "jalvivik.tests.order.exe " + scenario)
            {
                WorkingDirectory = dir,
                UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true
            };
            // MONO_IOMAP=all lets Mono resolve Windows-style paths, with backslashes and any
            // letter case.
            psi.EnvironmentVariables["MONO_IOMAP"] = "all";
            using (Process p = Process.Start(psi))
            {
                // Standard output is drained and ignored so that a full pipe cannot stall the
                // child.
                p.StandardOutput.ReadToEndAsync();
                // An Uploader.exe that a failed scenario left running holds the stream open.
                System.Threading.Tasks.Task<string> error = p.StandardError.ReadToEndAsync();
                p.WaitForExit();
                // Stderr carries the failing scenario's exception. If it does not close within 5
                // s, the message is just failed.
                Assert.True(p.ExitCode == 0, error.Wait(5000) ? error.Result : "failed");
            }
        }
    }

    /// <summary>
    /// Entry point of the child program that Run starts. It logs in, writes the shared inputs into
    /// Work, then runs the scenario named by its argument.
    /// </summary>
    static class OrderScenarios
    {
        const string PhotoWork = "7c0000000000000000000000000000b1", DiyAlbum = "7c0000000000000000000000000000b2";
        /// <summary>
        /// Work sits beside the running executable, which in the child is the program copy's
        /// folder.
        /// </summary>
        static readonly string Work = Path.Combine(Application.StartupPath, "Work");

        /// <summary>
        /// Windows Forms dialogs and message boxes expect a single-threaded apartment on the main
        /// thread.
        /// </summary>
        [STAThread]
        static int Main(string[] args)
        {
            // Every scenario starts logged in; TooLittleBalanceIsRefused then logs in again as
            // another customer.
            Assert.True(GlobalsHelper.Login("0001", "zhang", "123456"));
            WseHelper wse = new WseHelper();
            // Unfinished orders of earlier runs against a long-running stand-in would eat zhang's 500.00.
            if (wse.getUncompleteOrderAmount(GlobalsHelper.Customer.CustomerId) > 300) wse.ClearUncompleteOrderAmount();
            // Every run rewrites these inputs, so a scenario that deletes one does not affect the
            // next. Spec 1 gets counts 2, 4 and 3, with the 4 marked noprint; the dialog's spec 1
            // row shows 2 + 3 = 5, so noprint items are left out.
            Write(PhotoWork + "/mainfest.xml", "<printInfo>" + Item(1, "5寸", 2, false) + Item(1, "5寸", 4, true) + Item(1, "5寸", 3, false) + Item(2, "6寸", 1, false) + "</printInfo>");
            // There are 22 pages, each with one placed image. Against the product's minimum of 20
            // pages, that gives the 2 appended pages stored in tb_DiyOrder.
            string album = "<imageList diyproductid=\"60000000-0000-0000-0000-000000000001\" albumname=\"宝宝成长册\">"
                + string.Concat(Enumerable.Range(1, 22).Select(i => "<item tempfilename=\"page" + i + "\"><container><item originalFileName=\"file:///C|/photos/a.jpg\"/></container></item>")) + "</imageList>";
            Write("customTempFolder/originImage/mainfest.xml", album);
            // The same page list is written into the DIY album's own result folder. The
            // customTempFolder copy is the one that DiyAlbumWithoutManifestIsRefused deletes.
            Write("customResultTempFolder/" + DiyAlbum + "/originImage/mainfest.xml", album);
            // The third album is not in the order. The cart shows only the DIY album with
            // printnumber 2 and the photo work's rows.
            Write("customResultTempFolder/info.xml", "<albumlist>" + Album(PhotoWork, "photoprint", 1, true) + Album(DiyAlbum, "diy", 2, true)
                + Album("7c0000000000000000000000000000b3", "diy", 1, false) + "</albumlist>");
            // The product as C6 caches it from getAllTemplateInfo (base 50.00, page 1.50, 20 pages; zhang pays 40.00 and 1.00).
            Sql("INSERT OR REPLACE INTO tb_diyProduct (DiyProductId, Name, BasePrice, PagePrice, MaxPage, MinPage) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                new Guid("60000000-0000-0000-0000-000000000001"), "宝宝成长册", 50.00m, 1.50m, 40, 20);
            try
            {
                // The scenario is a private static method of this class named by args[0]. Only
                // exceptions thrown inside it arrive wrapped in TargetInvocationException and
                // become exit code 1.
                typeof(OrderScenarios).GetMethod(args[0], BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
                return 0;
            }
            catch (TargetInvocationException e)
            {
                // Run shows this inner exception text as the failure message.
                Console.Error.WriteLine(e.InnerException);
                return 1;
            }
        }

        static void PhotoPrintWorkIsPricedAndSubmitted()
        {
            frmComfirmOrder f = new frmComfirmOrder(false) { SaveGuidString = PhotoWork, PrintRequirt = "" };
            DialogResult r = Show(f, d =>
            {
                // List prices are 1.20 and 1.00 against charged prices 0.80 and 1.00. Goods are 5
                // × 0.80 + 1.00 = 5.00, and the discount is 7.00 − 5.00 = 2.00.
                Assert.Equal(new[] { "5寸;5;1.20;0.80;4.00;1", "6寸;1;1.00;1.00;1.00;2" }, Rows(d));
                Assert.Equal("商品金额:5.00元+运费:0.00元,比原价优惠:2.00元,应付总额:5.00", Get<Label>(d, "lb_payinfo").Text);
                // Index 2 picks a stored consignee whose name and address show up in
                // tb_uploadOrder below. Send mode 1 leads to the sending payment of 10.
                Get<ComboBox>(d, "ddlConsignees").SelectedIndex = 2;
                Get<ComboBox>(d, "ddlSendModes").SelectedIndex = 1;
                Get<Button>(d, "btnSubmit").PerformClick();
            });
            Assert.Equal(DialogResult.OK, r);
            // This folder's items from earlier scenarios stay in the shared database, so the
            // newest rowid belongs to this submission.
            Guid id = (Guid)Sql("SELECT orderId FROM tb_uploadOrderItem WHERE saveFolderGuid=@p0 ORDER BY rowid DESC LIMIT 1", new Guid(PhotoWork)).Rows[0][0];
            // orderAmount holds the goods amount 5, kept apart from the sending payment of 10.
            Assert.Equal("张四 北京市西城区二号 10 5", Join(Sql("SELECT Consignee, Address, sendingPayment, orderAmount FROM tb_uploadOrder WHERE orderid=@p0", id)));
            // Two rows of spec, charged price and count: spec 1 at 0.8 × 5 and spec 2 at 1 × 1.
            Assert.Equal("1 0.8 5 2 1 1", Join(Sql("SELECT photoSpecId, price, number FROM tb_photoPrintOrder WHERE OrderId=@p0 ORDER BY photoSpecId", id)));
            StartedUploader.Stop(id);
        }

        static void DiyAlbumIsPricedEditedAndSubmitted()
        {
            frmComfirmOrder f = new frmComfirmOrder(false) { IsDiy = true, SaveGuidString = DiyAlbum, PrintRequirt = "" };
            DialogResult r = Show(f, d =>
            {
                // List price 53.00 = 50.00 + 2 appended pages × 1.50; charged price 42.00 = 40.00
                // + 2 × 1.00. The spec id column stays empty for a DIY row.
                Assert.Equal(new[] { "宝宝成长册;1;53.00;42.00;42.00;" }, Rows(d));
                EditQuantity(d, "3");
                Assert.Equal(new[] { "宝宝成长册;3;53.00;42.00;126.00;" }, Rows(d));
                // 3 × 42.00 = 126.00 is due against 3 × 53.00 = 159.00, so the discount is 33.00.
                Assert.Equal("商品金额:126.00元+运费:0.00元,比原价优惠:33.00元,应付总额:126.00", Get<Label>(d, "lb_payinfo").Text);
                Assert.Equal(3, Get<ComboBox>(d, "ddlSendModes").Items.Count);   // 满百包邮 is offered above 100
                // Text that is not a number puts the count back to 1, and the amounts follow.
                EditQuantity(d, "abc");
                Assert.Equal(new[] { "宝宝成长册;1;53.00;42.00;42.00;" }, Rows(d));
                Assert.StartsWith("店面取件", Get<ComboBox>(d, "ddlSendModes").Text);   // the rebound list keeps a mode chosen
                Get<ComboBox>(d, "ddlSendModes").SelectedIndex = 1;
                Get<Button>(d, "btnSubmit").PerformClick();
            });
            Assert.Equal(DialogResult.OK, r);
            // Submitted with count 1 after the reset: 42 is the goods amount and 10 the sending
            // payment.
            Assert.Equal("张三 10 42", Join(Sql("SELECT Consignee, sendingPayment, orderAmount FROM tb_uploadOrder WHERE orderid=@p0", f.OrderId)));
            // The DIY row is stored with the charged prices 40 and 1, not the list prices 50.00
            // and 1.50.
            Assert.Equal("2 40 1 1 宝宝成长册", Join(Sql("SELECT appendPageCount, basePrice, pagePrice, deolopNumber, diyProductName FROM tb_DiyOrder WHERE OrderId=@p0", f.OrderId)));
            Assert.Equal(new Guid(DiyAlbum), Sql("SELECT saveFolderGuid FROM tb_uploadOrderItem WHERE orderId=@p0 AND isDiy=1", f.OrderId).Rows[0][0]);
        }

        static void CartIsPricedAndSubmitted()
        {
            frmComfirmOrder f = new frmComfirmOrder(true);
            DialogResult r = Show(f, d =>
            {
                // The DIY album takes its count 2 from printnumber in info.xml, so 2 × 42.00 =
                // 84.00. The photo work adds 4.00 + 1.00, for 89.00.
                Assert.Equal(new[] { "宝宝成长册;2;53.00;42.00;84.00;", "5寸;5;1.20;0.80;4.00;1", "6寸;1;1.00;1.00;1.00;2" }, Rows(d));
                // List total is 2 × 53.00 + 5 × 1.20 + 1.00 = 113.00; less 89.00, the discount is
                // 24.00.
                Assert.Equal("商品金额:89.00元+运费:0.00元,比原价优惠:24.00元,应付总额:89.00", Get<Label>(d, "lb_payinfo").Text);
                Get<ComboBox>(d, "ddlSendModes").SelectedIndex = 1;
                Get<Button>(d, "btnSubmit").PerformClick();
            });
            Assert.Equal(DialogResult.OK, r);
            Assert.Equal("张三 10 89", Join(Sql("SELECT Consignee, sendingPayment, orderAmount FROM tb_uploadOrder WHERE orderid=@p0", f.OrderId)));
            // Each album its own row, in album order: the photo-print album with its amount (4.00 + 1.00), the DIY album
            // with its count and charged price.
            Assert.Equal("False 1 宝宝成长册 5 True 2 宝宝成长册 42", Join(Sql("SELECT idDiy, devolopNumber, productName, price FROM tb_shoppingCartOrder WHERE orderId=@p0 ORDER BY rowid", f.OrderId)));
            StartedUploader.Stop(f.OrderId);
        }

        static void TooLittleBalanceIsRefused()
        {
            // This second customer's balance, shown next, is 1.00, too small for the 5.00 of
            // goods.
            Assert.True(GlobalsHelper.Login("0001", "li", "123456"));
            string message = null;
            frmComfirmOrder f = new frmComfirmOrder(false) { SaveGuidString = PhotoWork, PrintRequirt = "" };
            DialogResult r = Show(f, d =>
            {
                Assert.Equal("1.00", Get<TextBox>(d, "txtBalance").Text);
                message = ClosingMessageBox(d, () => Get<Button>(d, "btnSubmit").PerformClick());
            });
            Assert.Equal("金额不足,请先充值", message);
            // Nothing closed the dialog on refusal, so Show closed it and ShowDialog reports
            // Cancel.
            Assert.Equal(DialogResult.Cancel, r);
            Assert.Equal(0, Sql("SELECT orderid FROM tb_uploadOrder WHERE customerid=@p0", GlobalsHelper.Customer.CustomerId).Rows.Count);
        }

        static void PickUpModeStoresNoConsignee()
        {
            frmComfirmOrder f = new frmComfirmOrder(false) { IsDiy = true, SaveGuidString = DiyAlbum, PrintRequirt = "" };
            Show(f, d =>
            {
                // Pick-up is the default mode, and the consignee box is still filled with the
                // customer's name.
                Assert.StartsWith("店面取件", Get<ComboBox>(d, "ddlSendModes").Text);
                Assert.Equal("张三", Get<TextBox>(d, "txtConsignee").Text);
                Get<Button>(d, "btnSubmit").PerformClick();
            });
            // Consignee, Address and Phone are all stored empty; three empty strings joined by
            // spaces leave only two spaces.
            Assert.Equal("  ", Join(Sql("SELECT Consignee, Address, Phone FROM tb_uploadOrder WHERE orderid=@p0", f.OrderId)));
        }

        static void DiyAlbumWithoutManifestIsRefused()
        {
            // Only the customTempFolder manifest is removed, and Main writes it again on the next
            // run.
            File.Delete(Path.Combine(Work, "customTempFolder/originImage/mainfest.xml"));
            frmComfirmOrder f = new frmComfirmOrder(false) { IsDiy = true, SaveGuidString = DiyAlbum, PrintRequirt = "" };
            DialogResult r = DialogResult.None;
            // The failure message appears while ShowDialog loads, so ClosingMessageBox wraps
            // ShowDialog itself and Show is not used.
            Assert.Equal("数据读取失败", ClosingMessageBox(f, () => r = f.ShowDialog()));
            Assert.Equal(DialogResult.Cancel, r);
        }

        // Shows the dialog modally; once its rows are loaded, runs act in it, then closes it unless act did.
        static DialogResult Show(frmComfirmOrder f, Action<frmComfirmOrder> act)
        {
            // Exceptions from act are held here because, inside the Shown handler, they would
            // surface from the dialog's message loop rather than from this method.
            Exception error = null;
            f.Shown += delegate
            {
                try
                {
                    // Waits while the pay label still shows the loading text, for up to 400 rounds
                    // of about 25 ms. It pumps messages between checks so the loading can finish.
                    for (int i = 0; i < 400 && Get<Label>(f, "lb_payinfo").Text == "数据读取中"; i++) Pump();
                    act(f);
                }
                catch (Exception e) { error = e; }
                // Closing a modal form with no result set makes ShowDialog return Cancel. A result
                // that act set, such as OK on submit, is kept.
                if (f.DialogResult == DialogResult.None) f.Close();
            };
            DialogResult result = f.ShowDialog();
            // Rethrows act's failure with its original stack trace once the dialog is gone.
            if (error != null) ExceptionDispatchInfo.Capture(error).Throw();
            return result;
        }

        // Runs act, closes the MessageBox it shows from a timer (the owner too when none comes in 15 s), and gives its text.
        static string ClosingMessageBox(Form owner, Action act)
        {
            string text = null;
            int ticks = 0;
            // A Windows Forms timer ticks on the UI thread, so it keeps firing inside the message
            // loop of a modal box or dialog that act opens.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 100 };
            timer.Tick += delegate
            {
                // 150 ticks of 100 ms make the 15 s limit. Closing the owner ends a ShowDialog in
                // act that would otherwise keep waiting.
                if (++ticks == 150) owner.Close();
                // Any visible open form other than the owner is taken to be the message box.
                Form box = Application.OpenForms.Cast<Form>().FirstOrDefault(o => o != owner && o.Visible);
                if (box == null) return;
                FieldInfo field = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);   // Mono's MessageBoxForm
                // Reads the message from Mono's private field; where the form has no such field,
                // its caption is returned instead.
                text = field != null ? (string)field.GetValue(box) : box.Text;
                box.Close();
            };
            timer.Start();
            act();
            // text stays null if no box appeared before act returned.
            timer.Dispose();
            return text;
        }

        static void EditQuantity(frmComfirmOrder d, string text)
        {
            DataGridView grid = Get<DataGridView>(d, "dataGridView1");
            // Column 1 holds the count, as in the Rows format, so this makes the first row's count
            // cell current.
            grid.CurrentCell = grid.Rows[0].Cells[1];
            // BeginEdit fails on a read-only cell, so this assertion also checks that the count is
            // editable.
            Assert.True(grid.BeginEdit(true));
            grid.EditingControl.Text = text;
            // EndEdit commits the typed text, after which the tests expect the row repriced.
            grid.EndEdit();
        }

        static string[] Rows(frmComfirmOrder d)
        {
            // One string per grid row, with cell values joined by semicolons. A null cell becomes
            // empty, which gives DIY rows their trailing semicolon.
            return Get<DataGridView>(d, "dataGridView1").Rows.Cast<DataGridViewRow>()
                .Select(row => string.Join(";", row.Cells.Cast<DataGridViewCell>().Select(c => Convert.ToString(c.Value)))).ToArray();
        }

        static T Get<T>(frmComfirmOrder d, string name)
        {
            // Reads a private field of the dialog by name. A wrong name leaves GetField null and
            // fails with a NullReferenceException.
            return (T)typeof(frmComfirmOrder).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(d);
        }

        static void Pump()
        {
            // DoEvents handles pending messages, letting the dialog's loading update its label
            // between checks.
            Application.DoEvents();
            Thread.Sleep(25);
        }

        static DataTable Sql(string sql, params object[] values)
        {
            // This is the database beside the running program, the same one the dialog writes.
            using (SQLiteConnection conn = new SQLiteConnection("data source=" + Path.Combine(Application.StartupPath, "clientdb.3df")))
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                // Values bind in order as @p0, @p1 and so on.
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                DataTable table = new DataTable();
                new SQLiteDataAdapter(cmd).Fill(table);
                return table;
            }
        }

        static string Join(DataTable t)
        {
            // Joins every cell of every row, in row order, with single spaces, so a two-row result
            // reads as one flat list.
            return string.Join(" ", t.Rows.Cast<DataRow>().SelectMany(row => row.ItemArray.Select(v => Convert.ToString(v))));
        }

        static void Write(string path, string text)
        {
            string file = Path.Combine(Work, path);
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        static string Item(int spec, string size, int count, bool noprint)
        {
            // One print entry for the photo manifest. Only spec, size name, count and noprint vary
            // between calls.
            return string.Format("<item photoSpecId=\"{0}\" sizeName=\"{1}\" devcount=\"{2}\" noprint=\"{3}\" originalImage=\"/tmp/a.jpg\" settingWidth=\"1050\" settingHeight=\"1500\" isfullsceen=\"true\" scale=\"\" cutX=\"\" cutY=\"\"/>",
                spec, size, count, noprint ? "true" : "false");
        }

        static string Album(string guid, string type, int number, bool inOrder)
        {
            // One album entry for info.xml; inOrder false keeps an album out of the cart.
            return string.Format("<album guid=\"{0}\" producttype=\"{1}\" albumname=\"宝宝成长册\" printnumber=\"{2}\" inOrder=\"{3}\" printrequirt=\"\"/>", guid, type, number, inOrder ? "true" : "false");
        }
    }
}
