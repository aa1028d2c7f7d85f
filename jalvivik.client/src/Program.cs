/*
 * Starts the client, using a named global mutex keyed by the assembly GUID to keep a single
 * instance; a second launch only posts WM_SHOWFIRSTINSTANCE to the window titled applicationName
 * and returns. The first instance then builds its working folders, writes the embedded .swf
 * resources to disk, extracts the skin and tools archives and writes the samhaxe config. It also
 * creates desktop shortcuts to the Reserved and Orders folders, using the paths returned by the
 * folder step. It then starts the WSE 3 check on a background worker and runs ClientAppContext
 * until the application exits, and any exception thrown during startup is shown in a message box.
 */
using System;
using System.IO;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Windows.Forms;
using jalvivik.client.Properties;
using jalvivik.client.Utils;
using System.Xml;
using System.Runtime.InteropServices;
using System.Diagnostics;
using cp.shared.utils;

namespace jalvivik.client
{
    internal static class Program
    {
        /// <summary>
        /// A second instance finds the running one by this window caption through FindWindow.
        /// </summary>
        private const string applicationName = "冲印泡泡";

        [STAThread]
        private static void Main()
        {
            try
            {  


                bool created;
                string mutexName = string.Format("Global\\{0}", AssemblyGuid);
                // initiallyOwned is true, and created comes back false when another process
                // already made a mutex with this name, which marks an instance as running.
                Mutex mutex = new Mutex(true, mutexName, out created);
                if (!created)
                {
                    // The mutex was already created by another instance of this form
                    //    (ie: There is already an instance running)
                    // Find the window
                    IntPtr winHndl = WinHelper.FindWindow(null, applicationName);

                    // Send our message                
                    WinHelper.PostMessage(winHndl, WinHelper.WM_SHOWFIRSTINSTANCE,
                         IntPtr.Zero, IntPtr.Zero);
                    // The second instance exits here before touching any folders or files.
                    return;
                }

                string reservedPath = String.Empty;
                string ordersPath = String.Empty;

                // The Reserved and Orders paths returned here are the shortcut targets used below.
                TryCreateNeedDirectories(out reservedPath, out ordersPath);

                TryRestoreFlashFiles();
                //解压皮肤压缩包
                ExtractSkinFiles();
                initToolsFolder();

                //初始化快捷方式
                TryCreateDesktopShortcutsAndQuickLauchers(reservedPath, ordersPath);

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);

                // With threadScope true, exceptions on UI threads are routed to the
                // Application.ThreadException event.
                Application.SetUnhandledExceptionMode(UnhandledExceptionMode.CatchException, true);

                CheckWSE3Class checkWSE3Obj = new CheckWSE3Class();
                // Returns at once, because the WSE 3 check and any silent install run on a worker
                // thread while the login form opens.
                checkWSE3Obj.checkWSE3();

                Application.Run(new ClientAppContext());
                // Keeps the mutex reachable until Run returns, so it is not collected and its name
                // freed while the first instance is still running.
                GC.KeepAlive(mutex);
            }
            catch (Exception ex)
            {
                MessageBox.Show(ex.ToString());
            }
        }

        private static void FreeImage_Message(FreeImageAPI.FREE_IMAGE_FORMAT fif, String message)
        {
            // Writes the FreeImage format and message to the trace listeners.
            System.Diagnostics.Trace.WriteLine("fif:" + fif + ", message:" + message);
        }

        /// <summary>
        /// 尝试创建不印目录
        /// </summary>
        /// <param name="reservedPath">不印目录</param>
        /// <param name="ordersPath">订单目录</param>
        private static void TryCreateNeedDirectories(out string reservedPath, out string ordersPath)
        {
            // The Work subtree, with its Temp and customResultTempFolder folders and info.xml, is
            // created only when Work itself is missing; an existing Work folder is left as it is.
            string workPath = Path.Combine(Application.StartupPath, "Work");
            if (!Directory.Exists(workPath))
            {
                //创建一般性目录
                IOHelper.CreateDirectory(workPath);
                string tempFolder = Path.Combine(workPath, "Temp");
                //创建临时文件夹
                IOHelper.CreateDirectory(tempFolder);

                string customResultTempFolder = Path.Combine(workPath, "customResultTempFolder");
                //创建制作成果临时文件夹
                IOHelper.CreateDirectory(customResultTempFolder, false);
                IOHelper.CreateDirectory(Path.Combine(customResultTempFolder, "thumb"), false);

                XmlDocument doc = new XmlDocument();
                // info.xml starts as an empty albumlist root element in UTF-8.
                doc.LoadXml("<?xml version='1.0' encoding='utf-8'?><albumlist></albumlist>");
                doc.Save(Path.Combine(customResultTempFolder, "info.xml"));
                doc = null;
            }

            // Reserved and Orders are created on every start and handed back to Main through the
            // out parameters.
            reservedPath = Path.Combine(Application.StartupPath, "Reserved");
            IOHelper.CreateDirectory(reservedPath, false);

            ordersPath = Path.Combine(Application.StartupPath, "Orders");
            IOHelper.CreateDirectory(ordersPath, false);
        }

        /// <summary>
        /// 尝试从资源中恢复 flash 文件
        /// </summary>
        private static void TryRestoreFlashFiles()
        {
            string swfPath = Path.Combine(Application.StartupPath, "swf");
            if (!Directory.Exists(swfPath))
            {
                Directory.CreateDirectory(swfPath);

            }
            // Each embedded resource whose name ends in .swf, in any case, is written to the swf
            // folder on every start, overwriting the file. Its file name is the entry below that
            // the resource name ends with, compared case-sensitively, so a resource named
            // X.printpopo.swf becomes swf\printpopo.swf.
            var specialFlashFileNames=new string[]{"printpopo.swf","photoalbum.swf","photopreview.swf","diycovershow.swf"};
            Assembly assembly = Assembly.GetExecutingAssembly();
            //读取资源
            foreach (string rsname in assembly.GetManifestResourceNames())
            {
                Debug.WriteLine("rsname:"+rsname);
                if (rsname.ToLower().EndsWith(".swf"))
                {
                    string fileName = Array.Find(specialFlashFileNames, s => rsname.EndsWith(s));
                    //将资源复制到内存流
                    Stream stream = assembly.GetManifestResourceStream(rsname);
                    try
                    {

                        // The buffer is sized from the stream length, so the whole resource is
                        // read in one call.
                        byte[] buffer = new byte[stream.Length];
                        stream.Read(buffer, 0, buffer.Length);    //从流中读取检查是否已到达文件末尾。
                        stream.Close();   //关闭流
                        //将资源写入到文件
                        File.WriteAllBytes(Path.Combine(swfPath, fileName), buffer);
                    }
                    finally
                    {
                        if(stream!=null)
                        stream.Dispose();
                    }
                }
            }
        }

        /// <summary>
        /// 解压skin.dll里面的压缩文件
        /// </summary>
        private static void ExtractSkinFiles()
        {
            string skinDllPath = Path.Combine(Application.StartupPath, "skin.dll");
            // skin.dll is opened as a zip archive and extracted into the skin folder, replacing
            // existing files; without it nothing is extracted.
            if (File.Exists(skinDllPath))
            {
                using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(skinDllPath))
                {
                    zip.ExtractAll(Path.Combine(Application.StartupPath, "skin"), Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                }
            }
        }

        /// <summary>
        /// 解压tools文件夹
        /// </summary>
        private static void initToolsFolder()
        {
            string toolDllPath = Path.Combine(Application.StartupPath, "tools.dll");
            // The samhaxe config is written afterwards whether or not tools.dll exists.
            if (File.Exists(toolDllPath))
            {
                using (Ionic.Zip.ZipFile zip = Ionic.Zip.ZipFile.Read(toolDllPath))
                {
                    // Entries are extracted relative to the startup folder itself, replacing
                    // existing files.
                    zip.ExtractAll(Application.StartupPath, Ionic.Zip.ExtractExistingFileAction.OverwriteSilently);
                }
            }
            //samhaxe.conf.xml
            initSamHaxeConfigXml();
        }
        /// <summary>
        /// 初始化samhaxe.conf.xml配置文件
        /// </summary>
        private static void initSamHaxeConfigXml()
        {
            string toolsPath=Path.Combine(Application.StartupPath, "tools");
            string samHaxeConfigXmlPath = Path.Combine(toolsPath, "samhaxe.conf.xml");
            // Opened with append set to false, so the config is rewritten from scratch on every
            // start.
            using (StreamWriter sw = new StreamWriter(samHaxeConfigXmlPath, false))
            {
                StringBuilder sb = new StringBuilder("<?xml version='1.0' encoding='utf-8'?><samhaxe> <modules path='");
                // The modules path is the absolute tools\modules folder, placed inside a
                // single-quoted attribute.
                sb.Append(Path.Combine(toolsPath,"modules")+"'>");
                sb.Append("<module name='Binary' uri='http://mindless-labs.com/samhaxe/modules/Binary'/>" +
                    "<module name='Compose' uri='http://mindless-labs.com/samhaxe/modules/Compose'/>" +
                    "<module name='Font' uri='http://mindless-labs.com/samhaxe/modules/Font'/>" +
                    "<module name='Image' uri='http://mindless-labs.com/samhaxe/modules/Image'/>");
                sb.Append("<module name='Sound' uri='http://mindless-labs.com/samhaxe/modules/Sound'/>" +
                    "<module name='Swf' uri='http://mindless-labs.com/samhaxe/modules/Swf'/></modules></samhaxe>");
                sw.Write(sb.ToString());
            }
        }

        /// <summary>
        /// 尝试创建快捷方式
        /// </summary>
        private static void TryCreateDesktopShortcutsAndQuickLauchers(string reservedPath, string ordersPath)
        {
            // Icon files are written from resources only when missing, while both shortcuts are
            // saved again on every start with their icons pointing into this folder.
            string iconsPath = Path.Combine(Application.StartupPath, "icons");
            if (!Directory.Exists(iconsPath))
            {
                Directory.CreateDirectory(iconsPath);
            }
            string ordersIconPath = Path.Combine(iconsPath, "orders.ico");
            //保存资源中的图标到文件夹
            if (!File.Exists(ordersIconPath))
            {
                
                using (Stream fs = File.Create(ordersIconPath))
                {
                    Resources.orders.Save(fs);
                    fs.Flush();
                    fs.Close();
                }
            }
            string reservedIconPath = Path.Combine(iconsPath, "reserved.ico");
            //保存资源中的图标到文件夹
            if (!File.Exists(reservedIconPath))
            {
                using (Stream fs = File.Create(reservedIconPath))
                {
                    Resources.reserved.Save(fs);
                    fs.Flush();
                    fs.Close();
                }
            }
            string desktopPath = System.Environment.GetFolderPath(Environment.SpecialFolder.DesktopDirectory);
            string quicLauchPath = Path.Combine(System.Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), @"Microsoft\Internet Explorer\Quick Launch\");

            // A configured name gets .lnk appended when it lacks that extension in any case. If
            // any character is invalid in a file name, including the extra characters listed below
            // and the backslash, the whole name falls back to the default: Orders becomes
            // Orders.lnk, while A:B is replaced.
            string reservedName = ConfigHelper.GetConfig("ReservedPath.ShortcutName", "冲印泡泡-不印目录.lnk");
            if (!reservedName.EndsWith(".lnk", StringComparison.InvariantCultureIgnoreCase))
                reservedName += ".lnk";
            //移除非法字符
            if (new List<char>(reservedName.ToCharArray()).Exists(
                delegate(char c)
                {
                    foreach (char ch in Path.GetInvalidFileNameChars().Concat("\"<>|:*?\\"))
                    {
                        if (ch == c)
                            return true;
                    }
                    return false;
                }))
            {
                reservedName = "冲印泡泡-不印目录.lnk";
            }

            string reservedShortcutPath = Path.Combine(desktopPath, reservedName);
            // The shortcut opens the Reserved folder, uses it as the working directory, and shows
            // the reserved.ico written above.
            var reservedShortcut = new cp.shared.utils.shell.ShellShortcut(reservedShortcutPath)
            {
                Path = reservedPath,
                WorkingDirectory = reservedPath,
                IconPath = Path.Combine(Application.StartupPath, "icons\\reserved.ico"),
                IconIndex = 0,
                WindowStyle = ProcessWindowStyle.Normal,
            };
            reservedShortcut.Save();

            // Same naming rules as the reserved shortcut, read under the OrdersPath.ShortcutName
            // key.
            string ordersName = ConfigHelper.GetConfig("OrdersPath.ShortcutName", "冲印泡泡-订单目录.lnk");
            if (!ordersName.EndsWith(".lnk", StringComparison.InvariantCultureIgnoreCase))
                ordersName += ".lnk";
            //移除非法字符
            if (new List<char>(ordersName.ToCharArray()).Exists(
                delegate(char c)
                {
                    foreach (char ch in Path.GetInvalidFileNameChars().Concat("\"<>|:*?\\"))
                    {
                        if (ch == c)
                            return true;
                    }
                    return false;
                }))
            {
                ordersName = "冲印泡泡-订单目录.lnk";
            }
            string ordersShortcutPath = Path.Combine(desktopPath, ordersName);
            var ordersShortcut = new cp.shared.utils.shell.ShellShortcut(ordersShortcutPath)
            {
                Path = ordersPath,
                WorkingDirectory = ordersPath,
                IconPath = Path.Combine(Application.StartupPath, "icons\\orders.ico"),
                IconIndex = 0,
                WindowStyle = ProcessWindowStyle.Normal,
            };
            ordersShortcut.Save();
        }

        public static string ApplicationName
        {
            get
            {
                return applicationName;
            }
        }

        public static string AssemblyGuid
        {
            get
            {
                // Reads the GuidAttribute of the executing assembly, which names the
                // single-instance mutex; with no such attribute the result is an empty string.
                object[] attributes = Assembly.GetExecutingAssembly().GetCustomAttributes(typeof(GuidAttribute), false);

                if (attributes.Length == 0)
                {
                    return String.Empty;
                }

                return ((GuidAttribute)attributes[0]).Value;
            }
        }
    }
}
