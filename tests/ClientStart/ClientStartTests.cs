using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using System.Xml;
using jalvivik.client.diy;
using Xunit;

/// <summary>
/// Starts the client exe once, as a new user, in a fresh copy of the output folder (HOME in a temp folder too),
/// and kills it once its last start-up step (the second desktop shortcut) is done and the login window is up.
/// </summary>
public class ClientStartRun : IDisposable
{
    public readonly string Root = Path.Combine(Path.GetTempPath(), "jalvivik-start-" + Guid.NewGuid().ToString("N"));
    public string App { get { return Path.Combine(Root, "app"); } }
    public string Desktop { get { return Path.Combine(Root, "home", "Desktop"); } }

    public ClientStartRun()
    {
        Directory.CreateDirectory(App);
        Directory.CreateDirectory(Desktop);
        foreach (string file in Directory.GetFiles(AppDomain.CurrentDomain.BaseDirectory))
            if (file.EndsWith(".dll") || file.EndsWith(".exe") || file.EndsWith(".config"))
                File.Copy(file, Path.Combine(App, Path.GetFileName(file)));
        // A name without ".lnk" gets it appended; a name with an invalid file-name character gets the default.
        string config = Path.Combine(App, "jalvivik.client.exe.config");
        XmlDocument doc = new XmlDocument();
        doc.Load(config);
        ((XmlElement)doc.SelectSingleNode("//appSettings/add[@key='ReservedPath.ShortcutName']")).SetAttribute("value", "我的不印");
        ((XmlElement)doc.SelectSingleNode("//appSettings/add[@key='OrdersPath.ShortcutName']")).SetAttribute("value", "订单|目录");
        doc.Save(config);

        ProcessStartInfo psi = new ProcessStartInfo("mono", "jalvivik.client.exe") { WorkingDirectory = App, UseShellExecute = false };
        psi.EnvironmentVariables["HOME"] = Path.Combine(Root, "home");
        psi.EnvironmentVariables.Remove("XDG_CONFIG_HOME");
        using (Process p = Process.Start(psi))
        {
            string last = Path.Combine(Desktop, "冲印泡泡-订单目录.lnk");
            for (int i = 0; i < 600 && !p.HasExited && !(File.Exists(last) && new FileInfo(last).Length > 0); i++)
                Thread.Sleep(100);
            Thread.Sleep(2000);
            bool running = !p.HasExited;
            if (running) p.Kill();
            Assert.True(running, "the client ended during start-up");
        }
    }

    public void Dispose()
    {
        Directory.Delete(Root, true);
    }
}

public class ClientStartTests : IClassFixture<ClientStartRun>
{
    readonly ClientStartRun run;

    public ClientStartTests(ClientStartRun run)
    {
        this.run = run;
    }

    // C1: a first start prepares the startup folder and the desktop shortcuts.
    [Fact]
    public void FirstStartPreparesFolders()
    {
        string app = run.App;
        Assert.True(Directory.Exists(Path.Combine(app, "Work", "Temp")));
        Assert.True(Directory.Exists(Path.Combine(app, "Work", "customResultTempFolder", "thumb")));
        XmlDocument info = new XmlDocument();
        info.Load(Path.Combine(app, "Work", "customResultTempFolder", "info.xml"));
        Assert.Equal("albumlist", info.DocumentElement.Name);
        Assert.True(Directory.Exists(Path.Combine(app, "Reserved")));
        Assert.True(Directory.Exists(Path.Combine(app, "Orders")));
        foreach (string swf in new[] { "printpopo.swf", "photoalbum.swf", "photopreview.swf", "diycovershow.swf" })
            Assert.True(File.Exists(Path.Combine(app, "swf", swf)), swf);
        Assert.NotEmpty(Directory.GetFiles(Path.Combine(app, "skin")));
        foreach (string tool in new[] { "samhaxe.exe", "haxe.exe", "library.swf", "images/logo.png" })
            Assert.True(File.Exists(Path.Combine(app, "tools", tool)), tool);
        XmlDocument conf = new XmlDocument();
        conf.Load(Path.Combine(app, "tools", "samhaxe.conf.xml"));
        Assert.Equal(Path.Combine(app, "tools", "modules"), ((XmlElement)conf.SelectSingleNode("/samhaxe/modules")).GetAttribute("path"));
        Assert.True(File.Exists(Path.Combine(app, "icons", "orders.ico")));
        Assert.True(File.Exists(Path.Combine(app, "icons", "reserved.ico")));
        Assert.Equal(new[] { "冲印泡泡-订单目录.lnk", "我的不印.lnk" }, SortedNames(run.Desktop));
    }

    // C1: each .lnk file read back by the MS-SHLLINK layout names its folder, working folder and icon.
    [Fact]
    public void ShortcutsPointAtTheirFolders()
    {
        string[] reserved = ReadShortcut(Path.Combine(run.Desktop, "我的不印.lnk"));
        Assert.Equal(new[] { Path.Combine(run.App, "Reserved"), Path.Combine(run.App, "Reserved"), Path.Combine(run.App, "icons\\reserved.ico") }, reserved);
        string[] orders = ReadShortcut(Path.Combine(run.Desktop, "冲印泡泡-订单目录.lnk"));
        Assert.Equal(new[] { Path.Combine(run.App, "Orders"), Path.Combine(run.App, "Orders"), Path.Combine(run.App, "icons\\orders.ico") }, orders);
    }

    static string[] SortedNames(string folder)
    {
        List<string> names = new List<string>();
        foreach (string file in Directory.GetFiles(folder)) names.Add(Path.GetFileName(file));
        names.Sort(StringComparer.Ordinal);
        return names.ToArray();
    }

    /// <summary>Target (LinkInfo's LocalBasePathUnicode), working folder and icon location (StringData).</summary>
    static string[] ReadShortcut(string path)
    {
        byte[] b = File.ReadAllBytes(path);
        Assert.Equal(0x4C, BitConverter.ToInt32(b, 0));
        Assert.Equal(new Guid("00021401-0000-0000-C000-000000000046"), new Guid(b.Skip(4).Take(16).ToArray()));
        int flags = BitConverter.ToInt32(b, 0x14);
        Assert.Equal(0x02 | 0x10 | 0x40 | 0x80, flags);   // HasLinkInfo, HasWorkingDir, HasIconLocation, IsUnicode
        Assert.Equal(1, BitConverter.ToInt32(b, 0x3C));  // SW_SHOWNORMAL
        int linkInfo = 0x4C;
        Assert.True(BitConverter.ToInt32(b, linkInfo + 4) >= 0x24);
        int unicodeOffset = linkInfo + BitConverter.ToInt32(b, linkInfo + 0x1C);
        int end = unicodeOffset;
        while (b[end] != 0 || b[end + 1] != 0) end += 2;
        string target = Encoding.Unicode.GetString(b, unicodeOffset, end - unicodeOffset);
        int pos = linkInfo + BitConverter.ToInt32(b, linkInfo);
        string[] strings = new string[2];
        for (int i = 0; i < 2; i++)
        {
            int count = BitConverter.ToUInt16(b, pos);
            strings[i] = Encoding.Unicode.GetString(b, pos + 2, count * 2);
            pos += 2 + count * 2;
        }
        Assert.Equal(0, BitConverter.ToInt32(b, pos));  // TerminalBlock
        return new[] { target, strings[0], strings[1] };
    }
}

public class ExportSwfTests
{
    // C11: a two-page album is exported through samhaxe.exe and haxe.exe (the stand-ins in tools.dll) to a SWF.
    [Fact]
    public void TwoPageAlbumExportsToSwf()
    {
        string baseDir = AppDomain.CurrentDomain.BaseDirectory;
        // as Program.initToolsFolder does on start
        using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(Path.Combine(baseDir, "tools.dll")))
            zip.ExtractAll(baseDir, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
        string output = Path.Combine(baseDir, "Work", "customTempFolder", "output");
        Directory.CreateDirectory(output);
        File.Delete(Path.Combine(baseDir, "tools", "lib.swf"));
        foreach (string page in new[] { "c11page1", "c11'page2" })
            using (Bitmap bmp = new Bitmap(400, 300))
                bmp.Save(Path.Combine(output, page + ".jpg"), ImageFormat.Jpeg);
        string xml = "<imageList diyproductid=\"60000000-0000-0000-0000-000000000001\" albumname=\"宝宝成长册\">" +
            "<item tempfilename=\"c11page1\"><container><item originalFileName=\"file:///C|/photos/a.jpg\"/></container></item>" +
            "<item tempfilename=\"c11'page2\"><container><item originalFileName=\"file:///C|/photos/b.jpg\"/></container></item></imageList>";
        string swf = Path.Combine(Path.GetTempPath(), "jalvivik-c11-" + Guid.NewGuid().ToString("N") + ".swf");

        // ExportSwf builds its paths on AppDomain.BaseDirectory, which ends with a separator in the client but not
        // in the test host: the export runs in a domain whose base is the output folder with it.
        AppDomain domain = AppDomain.CreateDomain("c11", null, new AppDomainSetup { ApplicationBase = baseDir.TrimEnd('/') + "/" });
        string[] messages;
        try
        {
            ExportRunner runner = (ExportRunner)domain.CreateInstanceAndUnwrap(typeof(ExportRunner).Assembly.FullName, typeof(ExportRunner).FullName);
            messages = runner.Export(swf, xml);
        }
        finally
        {
            AppDomain.Unload(domain);
        }
        try
        {
            Assert.Equal(new[] { "导出成功" }, messages);
            byte[] b = File.ReadAllBytes(swf);
            Assert.Equal("FWS", Encoding.ASCII.GetString(b, 0, 3));
            Assert.Equal(9, b[3]);
            Assert.Equal(b.Length, BitConverter.ToInt32(b, 4));
            // stage: 2 x 400 is under the 840 menu band, so 840 + 20 wide; 20 + 300 + 20 + 100 + 10 high (in twips)
            Assert.Equal(new[] { 0, 860 * 20, 0, 450 * 20 }, ReadRect(b));
            string text = Encoding.ASCII.GetString(b);
            Assert.Contains("Pic0\0", text);
            Assert.Contains("Pic1\0", text);
            Assert.Contains("LogoPng\0", text);
            // the store's name stays one Haxe string; the viewer's page bounds are the album's own; formats are set before the texts
            string main = File.ReadAllText(Path.Combine(baseDir, "tools", "Main.hx"));
            Assert.Contains("t1.text = \"城东\\\"店\\\\\" + \"荣誉出品\";", main);
            Assert.Contains("if(countIndex>=totalPage)", main);
            Assert.Contains("if(page>=0&&page<totalPage)", main);
            Assert.Contains("label1.defaultTextFormat = format;", main);
        }
        finally
        {
            File.Delete(swf);
        }
    }

    class ExportRunner : MarshalByRefObject
    {
        /// <summary>Runs the export and returns the texts of the message boxes it showed (each closed by a timer).</summary>
        public string[] Export(string swf, string xml)
        {
            List<string> messages = new List<string>();
            using (System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 })
            {
                timer.Tick += delegate
                {
                    foreach (Form open in Application.OpenForms)
                    {
                        FieldInfo text = open.GetType().GetField("msgbox_text", BindingFlags.NonPublic | BindingFlags.Instance);
                        if (text == null) continue;
                        messages.Add((string)text.GetValue(open));
                        open.Close();
                        return;
                    }
                };
                timer.Start();
                new ExportSwf("城东\"店\\", "0571-12345678", swf, xml, false);
            }
            return messages.ToArray();
        }
    }

    static int[] ReadRect(byte[] b)
    {
        int nbits = b[8] >> 3, bit = 5;
        int[] values = new int[4];
        for (int i = 0; i < 4; i++)
            for (int j = 0; j < nbits; j++, bit++)
                values[i] = values[i] << 1 | (b[8 + bit / 8] >> (7 - bit % 8) & 1);
        return values;
    }
}
