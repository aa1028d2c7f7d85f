// Uploader (jobs U2 to U6). Every test runs in a copy of bin/ with its own clientdb.3df, against the stand-ins:
// upload with submit and the restore at start run Uploader.exe as the client starts it; the tests on a mainform
// run themselves in "mono jalvivik.tests.uploader.exe <test>" there (in the test host Application.StartupPath,
// where mainform writes, is the host's folder).
using System;
using System.Collections.Generic;
using System.Data;
using System.Data.SQLite;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.InteropServices;
using System.Runtime.Serialization.Formatters.Binary;
using System.Security.Cryptography;
using System.Threading;
using System.Windows.Forms;
using OrderHelper;
using Uploader;
using Xunit;

namespace jalvivik.tests.uploader
{
    /// <summary>
    /// Tests for the uploader. The ones that build a mainform call InOwnProcess first, so in the
    /// test host they only start a child process and check how it exits. The others copy the
    /// program, start Uploader.exe there and poll its SQLite files until the expected rows change.
    /// </summary>
    public class UploaderTests
    {
        /// <summary>
        /// Bin is the folder of this test assembly and App is the running program's startup folder.
        /// In a child started by InOwnProcess, this assembly is itself the program run from the
        /// copy, so the two are the same folder. InOwnProcess uses that equality to tell the child
        /// from the test host.
        /// </summary>
        static readonly string Bin = Path.GetDirectoryName(typeof(UploaderTests).Assembly.Location), App = Application.StartupPath;
        /// <summary>
        /// Sql opens a path that ends in ".db" as the database file itself, so a TDS_DB value has
        /// to end that way to be read as a file and not as a folder holding clientdb.3df.
        /// </summary>
        static readonly string Dpm = Environment.GetEnvironmentVariable("TDS_DB") ?? "/tmp/jalvivik-dpm.db";
        /// <summary>
        /// This side makes the noise photo in PausedUploadResumesToTheWholePackage 2000 by 3000
        /// pixels (2000 * 3 / 2).
        /// </summary>
        const int NoiseSize = 2000;

        /// <summary>
        /// This is the entry point when the assembly runs as "mono jalvivik.tests.uploader.exe
        /// &lt;test&gt;". args[0] names a public test method, which is invoked on a fresh instance.
        /// If the test throws, its inner exception goes to standard error and the process exits
        /// with 1. InOwnProcess reads both the code and that text.
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            // Ended at once, as a kill ends the uploader in the other tests: at a plain end, Mono aborts a submission still
            // running on a worker thread, and the program's error box for that abort keeps the process alive.
            try { typeof(UploaderTests).GetMethod(args[0]).Invoke(new UploaderTests(), null); }
            catch (TargetInvocationException e) { Console.Error.WriteLine(e.InnerException); Environment.Exit(1); }
            Environment.Exit(0);
        }

        /// <summary>False in the test host, after running the calling test in its own process from a copy of bin/.</summary>
        static bool InOwnProcess([CallerMemberName] string test = "")
        {
            // In the child the test body runs here and now.
            if (App == Bin) return true;
            // In the host the test runs in a fresh copy of bin/. The test name comes from
            // CallerMemberName, so each test passes its own name without spelling it out.
            string dir = CopyProgram();
            using (Process p = Start(dir, "jalvivik.tests.uploader.exe " + test))
            {
                // Standard error is read asynchronously before the wait, so a child that writes a
                // lot can't stall on a full pipe. The text becomes the assertion message.
                System.Threading.Tasks.Task<string> error = p.StandardError.ReadToEndAsync();
                // The child gets five minutes, in milliseconds.
                bool exited = p.WaitForExit(300000);
                if (!exited) p.Kill();
                // After a kill this second wait lets the process really end before ExitCode is
                // read.
                p.WaitForExit();
                // error.Result is only touched when the child ended on its own. A timeout reports
                // "did not end" instead.
                Assert.True(exited && p.ExitCode == 0, exited ? error.Result : "did not end");
            }
            // The copy is removed only when the assertion passed, because a failing Assert throws
            // before this line.
            Directory.Delete(dir, true);
            // False tells the calling test, still in the host, to return without running its body
            // again.
            return false;
        }

        /// <summary>
        /// The manifest holds four items: a full-screen 5-inch item printed twice, a 6-inch item
        /// cut at scale 1 from cutX 0 and cutY 34, a 6-inch item with no cut values, and a noprint
        /// item using a second, small photo. Only the first three are expected as images in the
        /// package. The noprint photo is expected under Reserved.
        /// </summary>
        [Fact]
        public void PrintPackageRendersTheThreeModes()
        {
            if (!InOwnProcess()) return;
            string photo = Photo(400, 300), kept = Photo(40, 30);
            Guid work = Guid.NewGuid();
            Write(App, "Work/" + work.ToString("N") + "/mainfest.xml", "<printInfo>" + Item(1, 2, false, photo, 1050, 1500, "true", "", "", "")
                + Item(2, 1, false, photo, 1200, 1800, "false", "1", "0", "34") + Item(2, 1, false, photo, 1200, 1800, "false", "", "", "")
                + Item(1, 1, true, kept, 1050, 1500, "true", "", "", "") + "</printInfo>");
            using (mainform form = new mainform())
            {
                // The private packaging method takes the work folder's Guid and a print
                // requirement, and returns the PhotoPrintItem in serialized bytes.
                byte[] package = (byte[])Call(form, "getPhotoItemData", work, "光面");
                // The expected image sizes come from the form's own sizing helpers for the 400 x
                // 300 photo and each target size, so the test does not fix those numbers itself.
                int[] full = (int[])Call(form, "GetFullScreenRec", 400, 300, 1050, 1500);
                int[] cut = (int[])Call(form, "GetCutFitRec", 400, 300, 1200, 1800);

                PhotoPrintItem item = (PhotoPrintItem)new BinaryFormatter().Deserialize(new MemoryStream(package));
                Bitmap[] images = item.ImageData.Select(b => new Bitmap(new MemoryStream(b))).ToArray();
                // The images keep the manifest's order, and the noprint item adds none, which
                // gives three sizes.
                Assert.Equal(new[] { new Size(full[0], full[1]), new Size(cut[0], cut[1]), new Size(cut[0], cut[1]) }, images.Select(i => i.Size));
                // Each folder name is the size name, a hyphen and the item's devcount.
                Assert.Equal(new[] { "5寸-2", "6寸-1", "6寸-1" }, item.UnzipFolderName);
                Assert.Equal("光面", item.PrintRequirt);
                // Full screen keeps white margins; the custom cut starts at row 34 (blue), the centred crop at row 17 (red).
                Assert.True(images[0].GetPixel(2, 150).B > 200 && images[0].GetPixel(2, 150).R > 200);
                // The red band covers rows 0 to 29, so a cut starting at row 34 leaves blue at the
                // top row. Blue above 200 with red below 80 tells it from the red of the next
                // check.
                Assert.True(images[1].GetPixel(200, 1).B > 200 && images[1].GetPixel(200, 1).R < 80);
                Assert.True(images[2].GetPixel(200, 1).R > 200 && images[2].GetPixel(200, 1).B < 80);
            }
            // The noprint photo must be found exactly once anywhere under Reserved.
            Assert.Single(Directory.GetFiles(Path.Combine(App, "Reserved"), Path.GetFileName(kept), SearchOption.AllDirectories));
            // Packaging is expected to remove the work folder.
            Assert.False(Directory.Exists(Path.Combine(App, "Work/" + work.ToString("N"))));
        }

        [Fact]
        public void OrderIsUploadedAndSubmitted()
        {
            string dir = CopyProgram();
            // The photo here is 1600 x 1200.
            Guid orderId = PrintOrder(dir, Photo(1600, 1200));
            // Kill sits in finally, so the uploader ends even when the wait times out. The success
            // condition is the order's row leaving tb_uploadOrder within 90 seconds.
            using (Process p = Start(dir, "Uploader.exe " + orderId))
                try { WaitFor(() => Sql(dir, "SELECT orderid FROM tb_uploadOrder WHERE orderid=@p0", orderId).Rows.Count == 0, 90); }
                finally { p.Kill(); }
            Assert.Equal(0, Sql(dir, "SELECT orderItemId FROM tb_uploadOrderItem WHERE orderId=@p0", orderId).Rows.Count);
            Assert.Equal(0, Sql(dir, "SELECT OrderId FROM tb_photoPrintOrder WHERE OrderId=@p0", orderId).Rows.Count);
            Assert.Empty(Directory.GetFiles(Path.Combine(dir, "Work/upload")));
            // The id is compared with lower(), because Guid.ToString writes lowercase and the
            // stored text may not be.
            Assert.Equal(1, Sql(Dpm, "SELECT OrderId FROM dpm_Order WHERE lower(OrderId)=@p0", orderId.ToString()).Rows.Count);
            // The copy is left behind when an assertion above fails.
            Directory.Delete(dir, true);
        }

        [Fact]
        public void PickUpOrderLeavesItsNoteAndIsFinished()
        {
            string dir = CopyProgram();
            // This send mode id differs from PrintOrder's default, and this order is expected to
            // leave a text note in SelftTakeInfo.
            Guid orderId = PrintOrder(dir, Photo(400, 300), "40000000-0000-0000-0000-000000000001");
            // This test waits for the item rows to go, then requires the order row to be gone as
            // well.
            using (Process p = Start(dir, "Uploader.exe " + orderId))
                try { WaitFor(() => Sql(dir, "SELECT orderItemId FROM tb_uploadOrderItem WHERE orderId=@p0", orderId).Rows.Count == 0, 90); }
                finally { p.Kill(); }
            Assert.Equal(0, Sql(dir, "SELECT orderid FROM tb_uploadOrder WHERE orderid=@p0", orderId).Rows.Count);
            // Assert.Single both checks that only one .txt note was written and returns its path.
            string note = Assert.Single(Directory.GetFiles(Path.Combine(dir, "SelftTakeInfo"), "*.txt"));
            Assert.Equal(new[] { "店面取件(城东店)", "订单号:" + orderId.ToString("N"), "取件门店:冲印中心", "门店电话:010-12345678", "取件人:张三", "联系电话:13800000001" },
                File.ReadAllLines(note));
            Directory.Delete(dir, true);
        }

        [Fact]
        public void PausedUploadResumesToTheWholePackage()
        {
            if (!InOwnProcess()) return;
            // Width and height are passed through so the manifest's setting size matches the 2000
            // x 3000 noise photo.
            Guid orderId = PrintOrder(App, Noise(NoiseSize, NoiseSize * 3 / 2), width: NoiseSize, height: NoiseSize * 3 / 2);
            using (mainform form = new mainform())
            {
                form.Show();
                FlowLayoutPanel panel = Field<FlowLayoutPanel>(form, "container_upload");
                // The wait is for the single bar whose pause button shows its running text. That
                // means the upload has begun before pause is clicked.
                WaitFor(() => panel.Controls.Count == 1 && panel.Controls[0].Controls["btn_pause"].Text == "暂停", 120);
                UploadFileControlbar bar = (UploadFileControlbar)panel.Controls[0];
                Button pause = (Button)bar.Controls["btn_pause"];
                pause.PerformClick();
                Assert.Equal("继传", pause.Text);
                // isBusy turning false means the bar's worker has stopped after the pause.
                WaitFor(() => !bar.isBusy, 30);
                // The service is expected to write the upload to this path, named by the item id
                // in "N" format.
                string uploaded = Path.Combine("/tmp/jalvivik-uploads", bar.ItemId.ToString("N") + ".rar");
                long paused = new FileInfo(uploaded).Length;
                Thread.Sleep(1000);
                // A size that stays the same for a second shows the upload stopped. Being smaller
                // than the local package shows it stopped part way.
                Assert.Equal(paused, new FileInfo(uploaded).Length);
                Assert.True(paused < new FileInfo(Path.Combine(App, "Work/upload/" + bar.ItemId.ToString("N") + ".rar")).Length);

                // A second click resumes. Success means all item rows are gone and the order
                // reaches the dpm database.
                pause.PerformClick();
                WaitFor(() => Sql(App, "SELECT orderItemId FROM tb_uploadOrderItem").Rows.Count == 0, 120);
                form.Close();
            }
            Assert.Equal(1, Sql(Dpm, "SELECT OrderId FROM dpm_Order WHERE lower(OrderId)=@p0", orderId.ToString()).Rows.Count);
        }

        [Fact]
        public void FinishedBarsLeaveTheUploadThreadLimit()
        {
            if (!InOwnProcess()) return;
            Guid[] orders = { PrintOrder(App, Photo(400, 300)), PrintOrder(App, Photo(400, 300)), PrintOrder(App, Photo(400, 300)) };
            using (mainform form = new mainform())
            {
                // The thread limit is set to 1 before Show starts uploading. All three orders must
                // then finish in turn within 120 seconds, which they can only do if each finished
                // bar frees the one slot.
                Field<TextBox>(form, "tb_uploadNumber").Text = "1";
                form.Show();
                WaitFor(() => Sql(App, "SELECT orderItemId FROM tb_uploadOrderItem").Rows.Count == 0, 120);
                form.Close();
            }
            foreach (Guid orderId in orders)
                Assert.Equal(1, Sql(Dpm, "SELECT OrderId FROM dpm_Order WHERE lower(OrderId)=@p0", orderId.ToString()).Rows.Count);
        }

        [Fact]
        public void ChangedPackageIsRestoredAtStart()
        {
            string dir = CopyProgram();
            // The package is 5000 bytes counting 0, 1, ... 255, 0, ..., as each int is cast to a
            // byte.
            byte[] package = Enumerable.Range(0, 5000).Select(i => (byte)i).ToArray();
            Guid itemId = Guid.NewGuid();
            // The row carries the package as itemFile and its MD5 in BitConverter form, uppercase
            // hex pairs joined by hyphens.
            Sql(dir, "INSERT INTO tb_uploadOrderItem (orderId, orderItemId, saveFolderGuid, isDiy, uploadComplete, createTime, itemFile, fileSize, md5) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8)",
                Guid.NewGuid(), itemId, Guid.NewGuid(), false, false, DateTime.Now, package, package.Length, BitConverter.ToString(MD5.Create().ComputeHash(package)));
            string file = Path.Combine(dir, "Work/upload/" + itemId.ToString("N") + ".rar");
            // The package file on disk is overwritten with other content, so it no longer matches
            // the stored row.
            Write(dir, "Work/upload/" + itemId.ToString("N") + ".rar", "changed");
            // Uploader.exe starts without an order id. The file must come back equal to the stored
            // bytes within 30 seconds, and IOExceptions while it is being rewritten only count as
            // not yet.
            using (Process p = Start(dir, "Uploader.exe"))
                try { WaitFor(() => File.ReadAllBytes(file).SequenceEqual(package), 30); }
                finally { p.Kill(); }
            Directory.Delete(dir, true);
        }

        [Fact]
        public void CopyDataMessageAddsBarAndBuildsPackage()
        {
            if (!InOwnProcess()) return;
            using (mainform form = new mainform())
            {
                System.ComponentModel.BackgroundWorker scan = Field<System.ComponentModel.BackgroundWorker>(form, "checkUploadOrderThread");
                // The scan that runs at start must finish first, so that this order is only
                // reached through the message.
                WaitFor(() => !scan.IsBusy, 60);
                // With auto upload off, the bar stays queued and the test can check it and its
                // package without an upload running.
                Field<CheckBox>(form, "cb_autoUpload").Checked = false;
                Guid orderId = PrintOrder(App, Photo(400, 300));
                Guid itemId = (Guid)Sql(App, "SELECT orderItemId FROM tb_uploadOrderItem WHERE orderId=@p0", orderId).Rows[0][0];

                // 37 is the 36 characters of a hyphenated Guid plus one for a terminating
                // character.
                COPYDATASTRUCT cds = new COPYDATASTRUCT { lpData = orderId.ToString(), cbData = 37 };
                IntPtr data = Marshal.AllocHGlobal(Marshal.SizeOf(cds));
                Marshal.StructureToPtr(cds, data, false);
                // 0x4A is the Win32 WM_COPYDATA message. Its lParam points at the structure
                // marshalled above.
                object[] m = { Message.Create(form.Handle, 0x4A, IntPtr.Zero, data) };
                // WndProc is protected on Control, so it is called through reflection, as if the
                // message had arrived from another process.
                typeof(Control).GetMethod("WndProc", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(form, m);

                Assert.Contains(Field<FlowLayoutPanel>(form, "container_upload").Controls.Cast<UploadFileControlbar>(), b => b.ItemId == itemId);
                // A non-null md5 on the item row shows the package was built.
                WaitFor(() => Sql(App, "SELECT md5 FROM tb_uploadOrderItem WHERE orderItemId=@p0 AND md5 IS NOT NULL", itemId).Rows.Count == 1, 30);
                Assert.True(File.Exists(Path.Combine(App, "Work/upload/" + itemId.ToString("N") + ".rar")));
            }
        }

        [Fact]
        public void ThreadLimitBoxFallsBackToTwo()
        {
            if (!InOwnProcess()) return;
            using (mainform form = new mainform())
            {
                TextBox box = Field<TextBox>(form, "tb_uploadNumber");
                // Surrounding spaces are accepted: " 3 " gives 3.
                box.Text = " 3 ";
                Assert.Equal(3, Call(form, "CheckUploadLimit"));
                box.Text = "abc";
                // Text that is not a number gives 2 and is written back into the box.
                Assert.Equal(2, Call(form, "CheckUploadLimit"));
                Assert.Equal("2", box.Text);
            }
        }

        [Fact]
        public void MinimisedWindowGoesToTrayAndTrayRestores()
        {
            if (!InOwnProcess()) return;
            using (mainform form = new mainform())
            {
                NotifyIcon tray = Field<NotifyIcon>(form, "notifyIcon1");
                // The tray icon is hidden first, so that it showing afterwards proves the handler
                // did it.
                tray.Visible = false;
                // No window manager runs under Xvfb to iconify a mapped window; Mono keeps Minimized on an unmapped one.
                form.CreateControl();
                // With a handle but no mapped window, Minimized stays set. Deactivate is then
                // raised by hand.
                form.WindowState = FormWindowState.Minimized;
                Raise(form, typeof(Form), "OnDeactivate");
                Assert.True(tray.Visible);
                // The protected On* methods are called directly in place of real clicks.
                Raise(tray, typeof(NotifyIcon), "OnDoubleClick");
                Assert.True(form.Visible);
                Assert.Equal(FormWindowState.Normal, form.WindowState);
                // the tray menu's 主界面 restores as well
                form.Hide();
                Field<ToolStripMenuItem>(form, "主界面ToolStripMenuItem").PerformClick();
                Assert.True(form.Visible);
            }
        }

        [Fact]
        public void FailedUploadWaitsAndIsRetried()
        {
            if (!InOwnProcess()) return;
            Guid orderId = PrintOrder(App, Photo(400, 300));
            // The settings object is reached by reflection, and its web-service URL is swapped in
            // memory before the form is created.
            var settings = (System.Configuration.ApplicationSettingsBase)typeof(mainform).Assembly.GetType("Uploader.Properties.Settings").GetProperty("Default").GetValue(null);
            string url = (string)settings["Uploader_com_telnerel_cpv81_ClientHandler"];
            // This address points at a local port where the test expects no service, so the first
            // upload fails to connect.
            settings["Uploader_com_telnerel_cpv81_ClientHandler"] = "http://127.0.0.1:9/wse/ClientHandler.asmx";
            using (mainform form = new mainform())
            {
                form.Show();
                FlowLayoutPanel panel = Field<FlowLayoutPanel>(form, "container_upload");
                // The wait is for the bar's waiting text, which shows the failed attempt has been
                // noted.
                WaitFor(() => panel.Controls.Count == 1 && panel.Controls[0].Controls["btn_pause"].Text == "等待上传", 60);
                UploadFileControlbar bar = (UploadFileControlbar)panel.Controls[0];
                // no connection: the bar waits, unfinished
                WaitFor(() => !bar.isBusy, 30);
                Assert.False(bar.IsFinish);
                // Both the setting and the bar's own Wse client get the good URL back. The bar's
                // client was created while the bad URL was in force.
                settings["Uploader_com_telnerel_cpv81_ClientHandler"] = url;
                ((System.Web.Services.Protocols.SoapHttpClientProtocol)typeof(UploadFileControlbar).GetField("Wse", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(bar)).Url = url;
                // a service fault (its file name taken by a folder) leaves it waiting as well
                string uploaded = Path.Combine("/tmp/jalvivik-uploads", bar.ItemId.ToString("N") + ".rar");
                // A folder standing where the service would write the file makes the service fail
                // on this upload.
                Directory.CreateDirectory(uploaded);
                // UploadFiles is called by hand to retry at once.
                Call(form, "UploadFiles");
                WaitFor(() => !bar.isBusy, 30);
                Assert.Equal("等待上传", bar.Controls["btn_pause"].Text);
                Assert.False(bar.IsFinish);
                // Once the blocking folder is removed, the next retry has to reach the end and
                // submit.
                Directory.Delete(uploaded);
                // and it is uploaded and submitted once the service can take it
                Call(form, "UploadFiles");
                WaitFor(() => Sql(App, "SELECT orderItemId FROM tb_uploadOrderItem").Rows.Count == 0, 60);
                form.Close();
            }
            Assert.Equal(1, Sql(Dpm, "SELECT OrderId FROM dpm_Order WHERE lower(OrderId)=@p0", orderId.ToString()).Rows.Count);
        }

        [Fact]
        public void ItemsThatCannotBePackagedAreSkippedAtStart()
        {
            if (!InOwnProcess()) return;
            // The closer is started before the form, so boxes shown during the start scan are also
            // caught.
            List<string> messages = CloseMessageBoxes();
            // an item without its work folder, a cart of such an item, an item with a photo that is no image, a good item
            Guid missing = PrintOrder(App, Photo(400, 300)), cart = PrintOrder(App, Photo(400, 300)), broken = PrintOrder(App, Photo(400, 300)), good = PrintOrder(App, Photo(400, 300));
            Directory.Delete(Path.Combine(App, "Work/" + Folder(missing)), true);
            // The cart order's item is made a DIY item pointing at a folder that isn't there, and
            // a matching cart row is added.
            Sql(App, "UPDATE tb_uploadOrderItem SET saveFolderGuid=@p1, isDiy=1 WHERE orderId=@p0", cart, Guid.Empty);
            Sql(App, "INSERT INTO tb_shoppingCartOrder (orderId, saveGuid, idDiy, devolopNumber, productName, price, printRequirt) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6)",
                cart, Guid.NewGuid(), false, 1, "冲印", 1.60m, "");
            string brokenPhoto = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
            File.WriteAllText(brokenPhoto, "no image");
            string manifest = Path.Combine(App, "Work/" + Folder(broken) + "/mainfest.xml");
            // The photo path is replaced by a text file named .jpg. The old path moves into an
            // extra x attribute, so the XML stays well formed.
            File.WriteAllText(manifest, File.ReadAllText(manifest).Replace("originalImage=\"", "originalImage=\"" + brokenPhoto + "\" x=\""));
            using (mainform form = new mainform())
            {
                Field<CheckBox>(form, "cb_autoUpload").Checked = false;
                System.ComponentModel.BackgroundWorker scan = Field<System.ComponentModel.BackgroundWorker>(form, "checkUploadOrderThread");
                WaitFor(() => !scan.IsBusy, 60);
                // Only the good item gets itemFile filled in. The three others keep it null.
                Assert.Equal(1, Sql(App, "SELECT orderId FROM tb_uploadOrderItem WHERE itemFile IS NOT NULL AND orderId=@p0", good).Rows.Count);
                Assert.Equal(3, Sql(App, "SELECT orderId FROM tb_uploadOrderItem WHERE itemFile IS NULL").Rows.Count);
                // The broken order's manifest must survive the failed attempt.
                Assert.True(File.Exists(manifest));
                Assert.Single(Field<FlowLayoutPanel>(form, "container_upload").Controls.Cast<UploadFileControlbar>());
            }
            // Four boxes are expected by the end, counted from the list the timer fills.
            Assert.Equal(4, messages.Count);
        }

        static string Folder(Guid orderId)
        {
            // This reads the work folder of the order's first item row, in "N" format, which is
            // the folder name used under Work/.
            return ((Guid)Sql(App, "SELECT saveFolderGuid FROM tb_uploadOrderItem WHERE orderId=@p0", orderId).Rows[0][0]).ToString("N");
        }

        /// <summary>Closes, from a timer, each message box the program shows on any of its threads, and keeps its text.</summary>
        static List<string> CloseMessageBoxes()
        {
            List<string> texts = new List<string>();
            HashSet<Form> closed = new HashSet<Form>();
            // A Windows Forms timer ticks on the thread that created it, and only while that
            // thread pumps messages, as WaitFor does with DoEvents.
            System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
            timer.Tick += delegate
            {
                foreach (Form box in Application.OpenForms.Cast<Form>().ToArray())
                {
                    // Only forms that have a private msgbox_text field count as message boxes.
                    FieldInfo text = box.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                    // The closed set stops a box being counted again in a later tick while it is
                    // still closing.
                    if (text == null || !closed.Add(box)) continue;
                    texts.Add((string)text.GetValue(box));
                    // BeginInvoke posts Close to the box's own thread, which need not be the
                    // timer's.
                    box.BeginInvoke(new Action(box.Close));
                }
            };
            timer.Start();
            // The list keeps filling after this returns, so callers read it at the end of the
            // test.
            return texts;
        }

        /// <summary>An order as frmComfirmOrder.SumbitPhotoPrint writes it, over a print work of one full-screen photo.</summary>
        static Guid PrintOrder(string dir, string photo, string sendMode = "40000000-0000-0000-0000-000000000002", int width = 1050, int height = 1500)
        {
            Guid orderId = Guid.NewGuid(), work = Guid.NewGuid();
            // The manifest has one full-screen 5-inch item printed twice, at 1050 x 1500 unless
            // other sizes are passed in.
            Write(dir, "Work/" + work.ToString("N") + "/mainfest.xml", "<printInfo>" + Item(1, 2, false, photo, width, height, "true", "", "", "") + "</printInfo>");
            // The amounts agree with the print row below: 2 prints at 0.80 give the orderAmount
            // 1.60. The 10.00 is sendingPayment.
            Sql(dir, "INSERT INTO tb_uploadOrder (orderid, customerid, customercode, username, storeid, sendmodeid,sendingPayment,orderAmount,Consignee,Address,Phone,printRequirt) VALUES (@p0, @p1, @p2, @p3, @p4, @p5, @p6, @p7, @p8, @p9, @p10, @p11)",
                orderId, new Guid("20000000-0000-0000-0000-000000000001"), "C001", "zhang", new Guid("10000000-0000-0000-0000-000000000001"),
                new Guid(sendMode), 10.00m, 1.60m, "张三", "北京市东城区一号", "13800000001", "");
            Sql(dir, "INSERT INTO tb_uploadOrderItem (orderId, orderItemId,saveFolderGuid,isDiy, uploadComplete,createTime) VALUES (@p0, @p1, @p2, @p3, @p4, @p5)",
                orderId, Guid.NewGuid(), work, false, false, DateTime.Now);
            Sql(dir, "INSERT INTO tb_photoPrintOrder (OrderId, photoSpecId, price, number) VALUES (@p0, @p1, @p2, @p3)", orderId, "1", 0.80m, 2);
            return orderId;
        }

        /// <summary>
        /// Spec 1 names the 5-inch size and any other spec the 6-inch one. full, scale, cutX and
        /// cutY are written as given, so empty strings leave those attributes empty.
        /// </summary>
        static string Item(int spec, int count, bool noprint, string photo, int width, int height, string full, string scale, string cutX, string cutY)
        {
            return string.Format("<item photoSpecId=\"{0}\" sizeName=\"{1}\" devcount=\"{2}\" noprint=\"{3}\" originalImage=\"{4}\" settingWidth=\"{5}\" settingHeight=\"{6}\" isfullsceen=\"{7}\" scale=\"{8}\" cutX=\"{9}\" cutY=\"{10}\"/>",
                spec, spec == 1 ? "5寸" : "6寸", count, noprint ? "true" : "false", photo, width, height, full, scale, cutX, cutY);
        }

        /// <summary>A JPEG with a red band over the first 30 rows, blue below.</summary>
        static string Photo(int width, int height)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
            using (Bitmap b = new Bitmap(width, height))
            using (Graphics g = Graphics.FromImage(b))
            {
                g.Clear(Color.Blue);
                // The band is 30 rows high, rows 0 to 29, across the full width.
                g.FillRectangle(Brushes.Red, 0, 0, width, 30);
                b.Save(file, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            return file;
        }

        /// <summary>A JPEG of random pixels, which the package keeps at about its full size.</summary>
        static string Noise(int width, int height)
        {
            string file = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N") + ".jpg");
            // A fixed seed gives the same pixels on every run.
            using (Bitmap b = new Bitmap(width, height, System.Drawing.Imaging.PixelFormat.Format24bppRgb))
            {
                System.Drawing.Imaging.BitmapData data = b.LockBits(new Rectangle(0, 0, width, height), System.Drawing.Imaging.ImageLockMode.WriteOnly, b.PixelFormat);
                // Stride includes any row padding, so the buffer covers every byte LockBits
                // exposes.
                byte[] pixels = new byte[data.Stride * height];
                new Random(1).NextBytes(pixels);
                Marshal.Copy(pixels, 0, data.Scan0, pixels.Length);
                b.UnlockBits(data);
                b.Save(file, System.Drawing.Imaging.ImageFormat.Jpeg);
            }
            return file;
        }

        /// <summary>The program's files from bin/ in a folder of its own, with a clientdb.3df made from the schema.</summary>
        static string CopyProgram()
        {
            string dir = Path.Combine(Path.GetTempPath(), "uploader-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            // Only .dll, .exe and .config files are copied.
            foreach (string f in Directory.GetFiles(Bin).Where(f => f.EndsWith(".dll") || f.EndsWith(".exe") || f.EndsWith(".config")))
                File.Copy(f, Path.Combine(dir, Path.GetFileName(f)));
            // Sql opens clientdb.3df in the new folder and runs the client's schema script on it.
            Sql(dir, File.ReadAllText(Path.Combine(Bin, "../jalvivik.client/clientdb.sql")));
            return dir;
        }

        /// <summary>
        /// Start is used both for Uploader.exe and for this test assembly in a child. Standard
        /// error is redirected for InOwnProcess to read.
        /// </summary>
        static Process Start(string dir, string args)
        {
            // Without a terminal, as from the client's window: with one, xdg-open runs a text viewer (vim) in it and waits.
            ProcessStartInfo info = new ProcessStartInfo("setsid", "mono " + args) { WorkingDirectory = dir, UseShellExecute = false, RedirectStandardError = true };
            // MONO_IOMAP=all makes Mono tolerate differences in path case and separators.
            info.EnvironmentVariables["MONO_IOMAP"] = "all";
            return Process.Start(info);
        }

        static void WaitFor(Func<bool> done, int seconds)
        {
            // The condition is checked before the deadline, so a last check runs before the test
            // fails with "timed out".
            DateTime end = DateTime.Now.AddSeconds(seconds);
            while (true)
            {
                // FileNotFoundException derives from IOException, so a file that doesn't exist yet
                // also counts as not done.
                try { if (done()) return; } catch (IOException) { }
                Assert.True(DateTime.Now < end, "timed out");
                // DoEvents pumps this thread's messages. That lets in-process forms, their
                // workers' completions and the message box timer run while waiting.
                Application.DoEvents();
                Thread.Sleep(100);
            }
        }

        /// <summary>SQL on dir/clientdb.3df, or on the database file dir names.</summary>
        static DataTable Sql(string dir, string sql, params object[] values)
        {
            // Each call opens and closes its own connection to the file.
            string file = dir.EndsWith(".db") ? dir : Path.Combine(dir, "clientdb.3df");
            using (SQLiteConnection conn = new SQLiteConnection("data source=" + file))
            {
                conn.Open();
                SQLiteCommand cmd = new SQLiteCommand(sql, conn);
                // Values bind by position: the first is @p0, the next @p1, and so on.
                for (int i = 0; i < values.Length; i++) cmd.Parameters.AddWithValue("@p" + i, values[i]);
                DataTable table = new DataTable();
                // Fill also runs INSERT and UPDATE statements and then returns an empty table.
                new SQLiteDataAdapter(cmd).Fill(table);
                return table;
            }
        }

        static void Write(string dir, string path, string text)
        {
            string file = Path.Combine(dir, path);
            // Missing parent folders are created first.
            Directory.CreateDirectory(Path.GetDirectoryName(file));
            File.WriteAllText(file, text);
        }

        static object Call(mainform form, string name, params object[] args)
        {
            // The overload is picked from the runtime types of the arguments, so no argument may
            // be null, and an int argument matches only an int parameter.
            return typeof(mainform).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance, null, args.Select(a => a.GetType()).ToArray(), null).Invoke(form, args);
        }

        static void Raise(object sender, Type type, string on)
        {
            // The protected On* method is invoked with EventArgs.Empty, which raises the event as
            // a user action would.
            type.GetMethod(on, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(sender, new object[] { EventArgs.Empty });
        }

        static T Field<T>(mainform form, string name)
        {
            // This reads a private instance field of the form and casts it to T. A wrong name
            // makes GetField return null and the next call throw.
            return (T)typeof(mainform).GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
        }
    }
}
