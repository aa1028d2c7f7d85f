/*
 * Turns a list of page images into a page-flipping Flash book by generating input for two external
 * tools in the tools folder and running them. getInfoToExport drives the whole export in a fixed
 * order. It writes the asset tool's config and a resource list of page and button images, and
 * initHaxeCode writes Main.hx and sets the stage size. samhaxe.exe then packs the images into
 * lib.swf, and haxe.exe compiles Main.hx against lib.swf into temp.swf, which is moved to the
 * requested path. The stage size fields are shared state: initHaxeCode must set them before the
 * compiler command line is built. The generated class names (Pic0…PicN, FirstPng and the rest)
 * must agree between samhaxe.xml and Main.hx.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Windows.Forms;
using System.Diagnostics;
using System.Drawing;
using System.Security;
using jalvivik.shared.utils;

namespace jalvivik.client.diy
{
    /// <summary>
    /// Each instance performs one export from its constructor. Every export writes the same fixed
    /// file names in the tools folder.
    /// </summary>
    class ExportSwf
    {
        /// <summary>
        /// Used only inside the generated Haxe code, as the first line of the credit text next to
        /// the logo.
        /// </summary>
        string companyName;
        /// <summary>
        /// Used only inside the generated Haxe code, as the service phone line under the company
        /// name.
        /// </summary>
        string phoneNumber;

        /// <summary>
        /// Its OutputFolder is the prefix for page images when the input is not simple XML; the
        /// image name there is the node's tempfilename plus ".jpg".
        /// </summary>
        CustomTempFolder tempFolder = new CustomTempFolder(AppDomain.CurrentDomain.BaseDirectory + @"Work\customTempFolder\");
        /// <summary>
        /// Working directory for both tools. Every generated file lives here: samhaxe.conf.xml,
        /// samhaxe.xml, Main.hx, lib.swf and temp.swf.
        /// </summary>
        string toolsFolder = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tools");
        /// <summary>
        /// Stage size in pixels. Both fields stay 0 until initHaxeCode computes them from the page
        /// image.
        /// </summary>
        int swfWidth = 0;
        int swfHeight = 0;
        /// <summary>
        /// Margin in pixels. The stage size formula and the generated layout code both use it.
        /// </summary>
        int gap = 20;

        /// <summary>
        /// Any exception from the export is shown in a message box and not rethrown, so
        /// constructing the object never throws. The user sees either the success box or the error
        /// text.
        /// </summary>
        public ExportSwf(string companyname, string phonenumber, string saveName, string xmlString, bool isSimpleXml)
        {
            companyName = companyname;
            phoneNumber = phonenumber;
            try
            {
                // Runs the whole export synchronously on the calling thread, which blocks until
                // both external tools have exited.
                getInfoToExport(xmlString, saveName, isSimpleXml);
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }


        /// <summary>
        /// xmlString's first node has one child per page. In simple mode each child carries a src
        /// attribute; otherwise it carries a tempfilename attribute. A child without the expected
        /// attribute makes Attributes[...] return null, so .Value throws and the export ends in the
        /// constructor's message box.
        /// </summary>
        private void getInfoToExport(string xmlString,string exportSWFFileName,bool isSimpleXml)
        {

            // Must come before samhaxe.exe runs, since it writes the module config into the tools
            // folder, which is that tool's working directory.
            InitSamHaxeConfig();

            XmlDocument xdoc = new XmlDocument();
            // With no resolver, parsing the input never fetches external DTDs or entities.
            xdoc.XmlResolver = null;
            xdoc.LoadXml(xmlString);

            StringBuilder xmlStr = new StringBuilder("<?xml version='1.0'?>");

            // Resources are listed uncompressed inside a single frame. The namespaces tell the
            // tool which module handles the image and swf elements.
            xmlStr.Append("<shx:resources version='9' compress='false' xmlns:shx='http://mindless-labs.com/samhaxe' xmlns:img='http://mindless-labs.com/samhaxe/modules/Image' xmlns:swf='http://mindless-labs.com/samhaxe/modules/Swf'>");
            // library.swf supplies the page-flip class that Main.hx declares as an extern
            // PageFlipClass.
            xmlStr.Append("<shx:frame><swf:library import='" + SecurityElement.Escape(Path.Combine(toolsFolder,"library.swf")) + "'/>");
            // Counts the child nodes of the document's first node. With zero pages both loops are
            // skipped, filename stays empty, and opening the sizing image fails.
            int pageCount = xdoc.FirstChild.ChildNodes.Count;

            // After either loop this holds the last page's path, and initHaxeCode reads only that
            // image to size the stage. Every page is therefore laid out at the last page's width
            // and height.
            string filename = "";

            if (isSimpleXml)
            {
                for (int i = 0; i < pageCount; i++)
                {
                    // The decoded path then has each doubled backslash collapsed to one. For
                    // example, C:\\a\\b.jpg becomes C:\a\b.jpg.
                    filename = FilenameHelper.DecodeFileName(xdoc.FirstChild.ChildNodes[i].Attributes["src"].Value);
                    filename = filename.Replace(@"\\", @"\");
                    // The class name Pic{i} must match the class generated in Main.hx and the name
                    // resolved with Type.resolveClass("Pic" + i) at runtime.
                    // The path is escaped for the single-quoted attribute (an apostrophe or '&' in it).
                    xmlStr.Append("<img:image class='Pic" + i.ToString() + "' import='" + SecurityElement.Escape(filename)+"'/>");
                }
            }
            else
            {
                for (int i = 0; i < pageCount; i++)
                {
                    // Concatenated as is; no separator is inserted between OutputFolder and the
                    // name.
                    filename = tempFolder.OutputFolder + xdoc.FirstChild.ChildNodes[i].Attributes["tempfilename"].Value + ".jpg";
                    xmlStr.Append("<img:image class='Pic" + i.ToString() + "' import='" + SecurityElement.Escape(filename) + "'/>");
                }
            }

            // These six fixed images back the menu buttons and logo. Each class name must match a
            // Type.resolveClass call and a class declaration in the generated Main.hx.
            xmlStr.Append("<img:image class='FirstPng' import='" + SecurityElement.Escape(Path.Combine(toolsFolder,"images\\first.png")) + "'/>");
            xmlStr.Append("<img:image class='LogoPng' import='" + SecurityElement.Escape(Path.Combine(toolsFolder, "images\\logo.png")) + "'/>");
            xmlStr.Append("<img:image class='LastPng' import='" + SecurityElement.Escape(Path.Combine(toolsFolder, "images\\last.png")) + "'/>");
            xmlStr.Append("<img:image class='GotoPng' import='" + SecurityElement.Escape(Path.Combine(toolsFolder, "images\\goto.png")) + "'/>");
            xmlStr.Append("<img:image class='NextPng' import='" + SecurityElement.Escape(Path.Combine(toolsFolder, "images\\next.png")) + "'/>");
            xmlStr.Append("<img:image class='PrePng' import='" + SecurityElement.Escape(Path.Combine(toolsFolder, "images\\pre.png")) + "'/>");
            

            // Closes the frame and the resources root opened above, making the document well
            // formed.
            xmlStr.Append("</shx:frame></shx:resources>");


            // Overwrites any earlier samhaxe.xml using Encoding.Default. The XML declaration names
            // no encoding.
            File.WriteAllText(Path.Combine(toolsFolder, "samhaxe.xml"), xmlStr.ToString(), Encoding.Default);


            // 初始化Haxe代码
            initHaxeCode(filename, pageCount);

            // 编译内容为swf
            Execute(toolsFolder, "samhaxe.exe", "samhaxe.xml lib.swf");

            // The -swf-header value is width:height:frame rate:background. For a 400x600 page this
            // gives 860:750:30:FFFFFF. It reads the fields initHaxeCode just set, so this line
            // must come after that call.
            string args = "-main Main.hx -swf-header " + swfWidth.ToString() + ":" + swfHeight.ToString() + ":30:FFFFFF  -swf-lib lib.swf -swf9 temp.swf";

            // Neither tool's exit code is read. If compilation produced no temp.swf, the problem
            // surfaces as an exception from File.Move below.
            Execute(toolsFolder, "haxe.exe", args);

            // File.Move throws when the destination already exists, so an earlier export at that
            // path is removed first.
            if (File.Exists(exportSWFFileName))
            {
                File.Delete(exportSWFFileName);
            }
            // Moving the file leaves no temp.swf behind in the tools folder for the next export.
            File.Move(Path.Combine(toolsFolder,"temp.swf"), exportSWFFileName);


            // Shown only when every step above completed without throwing.
            MessageBox.Show("导出成功");
        }


        /// <summary>
        /// 执行可执行文件
        /// </summary>
        /// <param name="workFolder">可执行文件所在文件夹</param>
        /// <param name="exeFile">可执行文件</param>
        /// <param name="Arguments">传入参数</param>
        public static void Execute(string workFolder, string exeFile, string Arguments)
        {
            // Failures to start the tool are shown and swallowed, so the caller carries on to its
            // next step.
            try
            {
                Process p = new Process();
                ProcessStartInfo psi = new ProcessStartInfo();
                psi.WorkingDirectory = workFolder;
                // Resolves the executable inside workFolder instead of searching PATH, and the
                // tool runs with that folder as its current directory.
                psi.FileName = Path.Combine(workFolder,exeFile);
                psi.Arguments = Arguments;
                psi.CreateNoWindow = true;
                psi.UseShellExecute = false;
                p.StartInfo = psi;
                p.Start();
                // Blocks until the tool exits, with no timeout.
                p.WaitForExit();
                p.Close();
            }
            catch (Exception e)
            {
                MessageBox.Show(e.ToString());
            }
        }


        /// <summary>
        /// 执行DOS命令，返回DOS命令的输出
        /// </summary>
        /// <param name="dosCommand">dos命令</param>
        /// <param name="outtime">超时时间,如果为0则无超时设置</param>
        /// <returns></returns>
        public static string Execute(string dosCommand, int outtime)
        {
            // Stays empty when the command is null or empty, or when Start returns false.
            string output = "";     //输出字符串
            if (dosCommand != null && dosCommand != "")
            {
                Process process = new Process();     //创建进程对象
                ProcessStartInfo startInfo = new ProcessStartInfo();
                startInfo.FileName = "cmd.exe";           //设定需要执行的命令
                startInfo.Arguments = "/c " + dosCommand; //“/C”表示执行完命令后马上退出
                startInfo.UseShellExecute = false;//不使用系统外壳程序启动进程 
                startInfo.RedirectStandardInput = false;//不重定向输入
                startInfo.RedirectStandardOutput = true; //重定向输出
                startInfo.CreateNoWindow = true;//不创建窗口
                process.StartInfo = startInfo;
                try
                {
                    // If Start or reading the output throws, the exception propagates to the
                    // caller, and the finally block still closes the process.
                    if (process.Start())          //开始进程
                    {
                        // outtime is in milliseconds. The output is read while the command runs, so
                        // a full pipe cannot stop it; a command still running after outtime is killed.
                        System.Threading.Tasks.Task<string> reading = process.StandardOutput.ReadToEndAsync();
                        // With outtime 0 the method waits for the process without limit. For
                        // example, outtime 3000 waits three seconds and then kills cmd.exe.
                        if (outtime == 0)
                            process.WaitForExit();     //这里无限等待进程结束
                        else if (!process.WaitForExit(outtime)) //等待进程结束，等待时间为指定的毫秒
                            process.Kill();
                        // Result blocks until the asynchronous read completes and returns
                        // everything the command wrote to standard output.
                        output = reading.Result;//读取进程的输出
                    }
                }
                catch
                {
                    // A command that cannot be started or read is the caller's error, not an empty output.
                    throw;
                }
                finally
                {
                    // Close runs on every path, success or throw, and releases the process handle.
                    if (process != null)
                        process.Close();
                }
            }
            return output;
        }

        /// <summary>
        /// Writes Main.hx and sets swfWidth and swfHeight. It must run before the haxe command line
        /// is built, because that line bakes in the two fields. The page count and all sizes are
        /// written into the Haxe source as literals.
        /// </summary>
        private void initHaxeCode(string filename, int pageCount)
        {
            try
            {
                // 读图片获取宽高
                Bitmap bmp = new Bitmap(filename.Replace('\\', Path.DirectorySeparatorChar));
                // Only the dimensions are kept, and the bitmap is disposed right away so the image
                // file is not held open.
                int w = bmp.Width;
                int h = bmp.Height;
                bmp.Dispose();

                // The stage fits two pages side by side and is never narrower than 840 plus the
                // gap. A 500-wide page gives 1000 > 840, so the width is 1020. A 400-wide page
                // gives 800, so the width is 860.
                if (w*2 > 840)
                {
                    swfWidth = w * 2 + gap;
                }
                else
                {
                    swfWidth = 840 + gap;
                }
                
                // The height adds up a top margin, the page, a margin, 100 for the menu area and
                // half a margin. For h = 600 that is 20 + 600 + 20 + 100 + 10 = 750.
                swfHeight = gap + h + gap + 100 + gap/2;

                StringBuilder sb = new StringBuilder();
                sb.Append("package ;\r\n");
                sb.Append("import flash.display.MovieClip;\r\n");
                sb.Append("import flash.events.TimerEvent;\r\n");
                sb.Append("import flash.Lib;\r\n");
                sb.Append("import flash.display.Sprite;\r\n");
                sb.Append("import flash.events.MouseEvent;\r\n");
                sb.Append("import flash.net.DynamicPropertyOutput;\r\n");
                sb.Append("import flash.net.URLRequest;\r\n");
                sb.Append("import flash.text.TextField;\r\n");
                sb.Append("import flash.text.TextFormat;\r\n");
                sb.Append("import flash.text.TextFieldAutoSize;\r\n");
                sb.Append("import flash.text.TextFieldType;\r\n");
                sb.Append("import flash.utils.Timer;\r\n");
                sb.Append("import flash.xml.XML;\r\n");
                sb.Append("class Main \r\n");
                sb.Append("{\t\r\n");
                // Created up front so the stopTimer call at the start of the first autoPlay has a
                // timer to stop.
                sb.Append("\tprivate static var timer:Timer = new Timer(1000,null);\r\n");
                sb.Append("\tprivate static var countIndex:Int;\r\n");
                sb.Append("    private  static var totalPage:Int;\r\n");
                sb.Append("    private var currentPage:Int;\r\n");
                sb.Append("\tstatic var pageClass:PageFlipClass = new PageFlipClass();\r\n");
                sb.Append("\tstatic var txtCurrenpage:TextField = new TextField();\r\n");
                sb.Append("\tstatic var cbplay:MyCheckBox = new MyCheckBox();\r\n");
                sb.Append("\tstatic var txttimer:TextField = new TextField();\r\n");

                sb.Append("\tstatic function main() \r\n");
                sb.Append("\t{\t\t\r\n");
                // Haxe's main builds the menu bar first and then the book. totalPage must be set
                // before either runs, because both read it.
                sb.Append("\t\t\ttotalPage = " + pageCount.ToString() + ";\r\n");
                sb.Append("\t\t\tinitMenuBar();\t\r\n");
                sb.Append("\t\t\tinitPage();\r\n");
                sb.Append("\t}\r\n");

                sb.Append("\tprivate static function initPage():Void {\r\n");
                sb.Append("\t\t\tvar i:Int = 0;\r\n");
                sb.Append("\t\tvar la:Array<MovieClip>=new Array();\r\n");
                // The preview XML tells the page-flip class each page's size and lists one page
                // entry per index.
                sb.Append("\t\tvar previewXmlString:String = \"<content width='" + w.ToString() + "' height='" + h.ToString() + "'>\";\r\n");
                sb.Append("\t\twhile (i<totalPage) {\r\n");
                sb.Append("\t\t\t\tpreviewXmlString+=\"<page src='\"+i+\"' />\";\r\n");
                // Each page bitmap is created by class name. Pic{i} is both declared in this file
                // and bound to an image in samhaxe.xml, so the three lists must share the same
                // indices.
                sb.Append("\t\t\t\tvar s = Type.createInstance(Type.resolveClass(\"Pic\" + i),[]);\r\n");
                sb.Append("\t\t\t\tvar m:MovieClip = new MovieClip();\r\n");
                sb.Append("\t\t\t\t\tm.addChild(s);\r\n");
                sb.Append("\t\t\t\tla.push(m);\r\n");
                sb.Append("\t\t\t\ti++;\r\n");
                sb.Append("\t\t\t\t}\r\n");
                sb.Append("\t\tpreviewXmlString += \"</content>\";\r\n");
                
                sb.Append("\t\tvar x:XML = new XML(previewXmlString);\r\n");
                sb.Append("\t\tvar bc:MovieClip = new MovieClip();\r\n");
                sb.Append("\t\tLib.current.addChild(bc);\r\n");
                sb.Append("\t\tpageClass.myXML = x;\r\n");
                sb.Append("\t\tpageClass.loaderArray = la;\r\n");
                sb.Append("\t\tpageClass.book_initpage = 0;\r\n");
                sb.Append("\t\tpageClass.book_root = bc;\r\n");
                // InitBook runs only after myXML, loaderArray, book_initpage and book_root are all
                // assigned.
                sb.Append("\t\tpageClass.InitBook();\r\n");

                // Centres the two-page spread horizontally. It uses bc.width after InitBook has
                // filled it, together with the stage width fixed at generation time.
                sb.Append("\t\tbc.x = (" + swfWidth.ToString() + " - bc.width*2) / 2;\r\n");
                sb.Append("\t\tbc.y = " + gap.ToString() + ";\r\n");
                sb.Append("\t\t}\r\n");

                sb.Append("\tprivate static function initMenuBar():Void {\r\n");
                sb.Append("\t\tvar bg:Sprite = new Sprite();\r\n");
                sb.Append("\t\tbg.graphics.clear();\r\n");
                sb.Append("\t\tbg.graphics.lineStyle(1, 0xa4b7c5);\r\n");
                // The control box is 480x56 with rounded corners. Later steps place the text to
                // its right using that same 480 width and 56 height.
                sb.Append("\t\tbg.graphics.drawRoundRect(0, 0, 480, 56, 6, 6);\r\n");
                
                sb.Append("\t\tcbplay.x = 10;\r\n");
                sb.Append("\t\tcbplay.y = 25;\r\n");
                sb.Append("\t\tbg.addChild(cbplay);\r\n");
                // init must run before cbHandler is added. The checkbox's own click listener,
                // registered in init, then toggles selected before cbHandler reads it in autoPlay.
                sb.Append("\t\tcbplay.init();\r\n");
                sb.Append("\t\tcbplay.addEventListener(MouseEvent.CLICK, cbHandler);\r\n");
                sb.Append("\t\tvar format:TextFormat = new TextFormat();\r\n");
                sb.Append("\t\tformat.size = 14;\r\n");

                sb.Append("\t\tvar label1:TextField = new TextField();\r\n");
                sb.Append("\t\tlabel1.defaultTextFormat = format;\r\n");
                sb.Append("\t\tlabel1.text = \"自动播放\t间隔:\";\r\n");
                sb.Append("\t\tlabel1.x = 25;\r\n");
                sb.Append("\t\tlabel1.y = 20;\r\n");
                sb.Append("\t\tbg.addChild(label1);\r\n");

                sb.Append("\t\ttxttimer.multiline = false;\r\n");
                sb.Append("\t\ttxttimer.autoSize = TextFieldAutoSize.LEFT;\r\n");
                sb.Append("\t\ttxttimer.border = true;\r\n");
                sb.Append("\t\ttxttimer.type = TextFieldType.INPUT;\r\n");
                sb.Append("\t\ttxttimer.x = 117;\r\n");
                sb.Append("\t\ttxttimer.y = 20;\r\n");
                sb.Append("\t\ttxttimer.width = 20;\r\n");
                // The interval defaults to 5 seconds, and the field accepts at most three
                // characters.
                sb.Append("\t\ttxttimer.text = \" 5 \";\r\n");
                sb.Append("\t\ttxttimer.maxChars = 3;\r\n");
                sb.Append("\t\tbg.addChild(txttimer);\r\n");
                

                sb.Append("\t\tvar label2:TextField = new TextField();\r\n");
                sb.Append("\t\tlabel2.text = \"秒\";\r\n");
                sb.Append("\t\tlabel2.setTextFormat(format);\r\n");
                sb.Append("\t\tlabel2.x = 137;\r\n");
                sb.Append("\t\tlabel2.y = 20;\r\n");
                sb.Append("\t\tbg.addChild(label2);\r\n");

                sb.Append("\t\tvar btn_home:Sprite = new Sprite();\r\n");
                sb.Append("\t\tbtn_home.name = \"btn_home\";\r\n");
                sb.Append("\t\tbtn_home.addEventListener(MouseEvent.CLICK, pageHandler);\r\n");
                sb.Append("\t\tbtn_home.x = 160;\r\n");
                sb.Append("\t\tbtn_home.y = 15;\r\n");
                sb.Append("\t\tvar first = Type.createInstance(Type.resolveClass(\"FirstPng\"),[]);\r\n");
                sb.Append("        btn_home.addChild(first);\r\n");
                sb.Append("\t\tbg.addChild(btn_home);\r\n");

                sb.Append("\t\tvar btn_prevpage:Sprite = new Sprite();\r\n");
                sb.Append("\t\tbtn_prevpage.name = \"btn_prevpage\";\r\n");
                sb.Append("\t\tbtn_prevpage.addEventListener(MouseEvent.CLICK, pageHandler);\r\n");
                sb.Append("\t\tbtn_prevpage.x = 200;\r\n");
                sb.Append("\t\tbtn_prevpage.y = 15;\r\n");
                sb.Append("\t\tvar pre = Type.createInstance(Type.resolveClass(\"PrePng\"),[]);\r\n");
                sb.Append("        btn_prevpage.addChild(pre);\r\n");
                sb.Append("\t\tbg.addChild(btn_prevpage);\r\n");

                sb.Append("\t\tvar btn_nextpage:Sprite = new Sprite();\r\n");
                sb.Append("\t\tbtn_nextpage.name = \"btn_nextpage\";\r\n");
                sb.Append("\t\tbtn_nextpage.addEventListener(MouseEvent.CLICK, pageHandler);\r\n");
                sb.Append("\t\tbtn_nextpage.x = 240;\r\n");
                sb.Append("\t\tbtn_nextpage.y = 15;\r\n");
                sb.Append("\t\tvar next = Type.createInstance(Type.resolveClass(\"NextPng\"),[]);\r\n");
                sb.Append("        btn_nextpage.addChild(next);\r\n");
                sb.Append("\t\tbg.addChild(btn_nextpage);\r\n");
                sb.Append("\t\tvar btn_end:Sprite = new Sprite();\r\n");
                sb.Append("\t\tbtn_end.name = \"btn_end\";\r\n");
                sb.Append("\t\tbtn_end.addEventListener(MouseEvent.CLICK, pageHandler);\r\n");
                sb.Append("\t\tbtn_end.x = 280;\r\n");
                sb.Append("\t\tbtn_end.y = 15;\r\n");
                sb.Append("\t\tvar last = Type.createInstance(Type.resolveClass(\"LastPng\"),[]);\r\n");
                sb.Append("        btn_end.addChild(last);\r\n");
                sb.Append("\t\tbg.addChild(btn_end);\r\n");
                sb.Append("\t\tvar btn_topage:Sprite = new Sprite();\r\n");
                sb.Append("\t\tbtn_topage.name = \"btn_topage\";\r\n");
                sb.Append("\t\tbtn_topage.addEventListener(MouseEvent.CLICK, pageHandler);\r\n");
                sb.Append("\t\tbtn_topage.x = 320;\r\n");
                sb.Append("\t\tbtn_topage.y = 15;\r\n");
                sb.Append("\t\tvar goto = Type.createInstance(Type.resolveClass(\"GotoPng\"),[]);\r\n");
                sb.Append("        btn_topage.addChild(goto);\r\n");
                sb.Append("\t\tbg.addChild(btn_topage);\r\n");
                sb.Append("\t\ttxtCurrenpage.wordWrap = true;\r\n");
                sb.Append("\t\ttxtCurrenpage.autoSize = TextFieldAutoSize.CENTER;\r\n");
                sb.Append("\t\ttxtCurrenpage.border = true;\r\n");
                sb.Append("\t\ttxtCurrenpage.type = TextFieldType.INPUT;\r\n");
                sb.Append("\t\ttxtCurrenpage.x = 395;\r\n");
                sb.Append("\t\ttxtCurrenpage.y = 20;\r\n");
                sb.Append("\t\ttxtCurrenpage.width = 25;\r\n");
                // The page box starts at 0, the index of the first spread, and later holds the
                // index sent to PageGoto.
                sb.Append("\t\ttxtCurrenpage.text = \" 0 \";\r\n");
                sb.Append("\t\ttxtCurrenpage.maxChars = 3;\r\n");
                sb.Append("\t\tbg.addChild(txtCurrenpage);\r\n");
                sb.Append("\t\tvar label3:TextField = new TextField();\r\n");
                // The total is read at runtime from totalPage, giving text like "页/12页".
                sb.Append("\t\tlabel3.text = \"页/\"+Std.string(totalPage)+\"页\";\r\n");
                sb.Append("\t\tlabel3.setTextFormat(format);\r\n");
                sb.Append("\t\tlabel3.x = 420;\r\n");
                sb.Append("\t\tlabel3.y = 20;\r\n");
                sb.Append("\t\tbg.addChild(label3);\r\n");

                // 创建logo图片
                sb.Append("\t\tvar logo = Type.createInstance(Type.resolveClass(\"LogoPng\"),[]);\r\n");
                sb.Append("\t\tvar logoSp:Sprite = new Sprite();\r\n");
                sb.Append("\t\tlogoSp.addChild(logo);\r\n");
                sb.Append("\t\tlogoSp.addEventListener(MouseEvent.CLICK, logoClickHandler);\r\n");
                sb.Append("\t\tvar t1:TextField = new TextField();\r\n");
                sb.Append("\t\tt1.defaultTextFormat = format;\r\n");
                // companyName and phoneNumber are pasted into Haxe string literals, with a backslash
                // or double quote in them escaped.
                sb.Append("\t\tt1.text = \"" + companyName.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\" + \"荣誉出品\";\r\n");
                sb.Append("\t\tt1.autoSize = TextFieldAutoSize.LEFT;\r\n");
                sb.Append("\t\tvar t2:TextField = new TextField();\r\n");
                sb.Append("\t\tt2.autoSize = TextFieldAutoSize.LEFT;\r\n");
                sb.Append("\t\tt2.defaultTextFormat = format;\r\n");
                sb.Append("\t\tt2.text = \"服务电话:\" + \"" + phoneNumber.Replace("\\", "\\\\").Replace("\"", "\\\"") + "\";\r\n");
                sb.Append("\t\tt2.y = 20;\r\n");
                sb.Append("\t\tvar txtSp:Sprite = new Sprite();\r\n");
                sb.Append("\t\ttxtSp.addChild(t1);\r\n");
                sb.Append("\t\ttxtSp.addChild(t2);\r\n");
                sb.Append("\tvar menuBar:Sprite = new Sprite();\r\n");
                sb.Append("\tLib.current.addChild(menuBar);\r\n");
                sb.Append("\tmenuBar.addChild(logoSp);\r\n");
                sb.Append("\tmenuBar.addChild(bg);\r\n");
                sb.Append("\tmenuBar.addChild(txtSp);\r\n");
                sb.Append("\tlogoSp.x = 0;\r\n");
                // The layout places the logo at 0, the control box 20 px to its right, and the
                // text block 20 px past the box's 480 width. The logo and text are centred
                // vertically in the box's 56 px height.
                sb.Append("\tbg.x = logoSp.width + 20;\r\n");
                sb.Append("\ttxtSp.x = bg.x +480+ 20;\r\n");
                sb.Append("\tlogo.y = (56 - logo.height) / 2;\r\n");
                sb.Append("\ttxtSp.y = (56-txtSp.height) / 2;\r\n");
                // Centres an 840-wide bar on the stage. A 1020-wide stage gives x = 90, and an
                // 860-wide stage gives x = 10.
                int x = (swfWidth - 840) / 2;
                // For swfHeight 750 this gives y = 680. The 56-high bar then ends at 736, below
                // the page, which ends at 20 + 600 = 620.
                int y = swfHeight - 60 - gap/2;
                sb.Append("\tmenuBar.x = " + x.ToString() + ";\r\n");
                sb.Append("\tmenuBar.y = " + y.ToString() + ";\r\n");
                sb.Append("\t}\r\n");


                sb.Append("\tprivate static function logoClickHandler(e:MouseEvent):Void {\r\n");
                sb.Append("\t\t\tLib.getURL(new URLRequest(\"http://www.photobook.example\"),\"_blank\");\r\n");
                sb.Append("\t\t}\r\n");
                // The button's name picks the target index. Previous and next step by 2, one
                // spread at a time, and go-to parses the page box. The end button passes
                // totalPage, which fails the range check, so the page box keeps its old text while
                // PageGoto still receives that index.
                sb.Append("\tprivate static function pageHandler(evt:MouseEvent):Void {\r\n");
                sb.Append("\t\t\t\tvar page:Int=0;\r\n");
                sb.Append("\t\t\t\tvar evtName:String = evt.currentTarget.name;\r\n");
                sb.Append("\t\t\t\t\tif (evtName==\"btn_topage\") {\r\n");
                sb.Append("\t\t\t\t\t\t\tpage = Std.parseInt(txtCurrenpage.text);\r\n");
                sb.Append("\t\t\t\t\t} else if (evtName==\"btn_prevpage\") {\r\n");
                sb.Append("\t\t\t\t\t\tpage=Std.int(pageClass.book_page-2);\r\n");
                sb.Append("\t\t\t\t\t} else if (evtName==\"btn_nextpage\") {\r\n");
                sb.Append("\t\t\t\t\t\tpage=Std.int(pageClass.book_page+2);\r\n");
                sb.Append("\t\t\t\t\t} else if (evtName==\"btn_home\") {\r\n");
                sb.Append("\t\t\t\t\t\tpage=0;\r\n");
                sb.Append("\t\t\t\t\t} else if(evtName==\"btn_end\") {\r\n");
                sb.Append("\t\t\t\t\t\tpage=totalPage;\r\n");
                sb.Append("\t\t\t\t\t}\r\n");
                sb.Append("\t\t\t\tif(page>=0&&page<totalPage){\r\n");
                sb.Append("\t\t\t\ttxtCurrenpage.text= Std.string(page);\r\n");
                sb.Append("\t\t\t\t}\r\n");
                sb.Append("\t\t\t\tpageClass.PageGoto(page);\r\n");
                sb.Append("\t}\t\r\n");

                //自动翻页处理
                sb.Append("\tprivate static function autoPlay():Void{\r\n");
                sb.Append("\t\t\t\tstopTimer();\r\n");
                sb.Append("\t\t\t\tif(cbplay.selected){\r\n");
                sb.Append("\t\t\t\t\t\tvar n:Int;\r\n");
                sb.Append("\t\t\t\t\t\t\tn=Std.parseInt(txttimer.text);\r\n");
                sb.Append("\t\t\t\t\t\t\tif(n<1){\r\n");
                sb.Append("\t\t\t\t\t\t\t\tn=1;\r\n");
                sb.Append("\t\t\t\t\t\t\t\ttxttimer.text=\"1\";\r\n");
                sb.Append("\t\t\t\t\t\t\t}\r\n");
                sb.Append("\t\t\t\t\t\ttimer = new Timer(n*1000);\r\n");
                sb.Append("\t\t\t\t\t\ttimer.addEventListener(TimerEvent.TIMER,timerHandler);\r\n");
                sb.Append("\t\t\t\t\t\tcountIndex=0;\r\n");
                sb.Append("\t\t\t\t\t\ttimer.start();\r\n");
                sb.Append("\t\t\t\t\t}\t\t\r\n");
                sb.Append("\t\t\t}\r\n");
                // Each tick turns to countIndex and then advances it by 2. With totalPage 5 the
                // ticks show 0, 2 and 4; countIndex then reaches 6, so the timer stops and the box
                // is unchecked.
                sb.Append("\t\t\tprivate static function timerHandler(e:TimerEvent):Void{\r\n");
                sb.Append("\t\t\t\t\tpageClass.PageGoto(countIndex);\r\n");
                sb.Append("\t\t\t\t\tcountIndex+=2;\r\n");
                sb.Append("\t\t\t\t\tif(countIndex>=totalPage){\r\n");
                sb.Append("\t\t\t\t\t\tstopTimer();\r\n");
                sb.Append("\t\t\t\t\t\tcbplay.selected=false;\r\n");
                sb.Append("\t\t\t\t\t}\r\n");
                sb.Append("\t\t\t}\r\n");
                sb.Append("\t\t\tprivate static function stopTimer():Void{\r\n");
                sb.Append("\t\t\t\ttimer.stop();\r\n");
                sb.Append("\t\t\t\ttimer.removeEventListener(TimerEvent.TIMER,timerHandler);\r\n");
                sb.Append("\t\t\t\tcountIndex=0;\r\n");
                sb.Append("\t\t\t}\r\n");
                sb.Append("\t\t\tprivate static function cbHandler(e:MouseEvent):Void {\r\n");
                sb.Append("\t\t\t\tautoPlay();\r\n");
                sb.Append("\t\t\t\t}\r\n");
                sb.Append("}\r\n");
                // Declares, without implementing, the page-flip class that library.swf provides.
                // Member names and types must match that class, because haxe links it through
                // -swf-lib lib.swf.
                sb.Append("extern class PageFlipClass extends flash.display.MovieClip {\r\n");
                sb.Append("\tvar book_TimerNum : Float;\r\n");
                sb.Append("\tvar book_initpage : Float;\r\n");
                sb.Append("\tvar book_page : Float;\r\n");
                sb.Append("\tvar book_root : flash.display.MovieClip;\r\n");
                sb.Append("\tvar book_totalpage : Float;\r\n");
                sb.Append("\tvar loaderArray : Array<Dynamic>;\r\n");
                sb.Append("\tvar myXML:XML;\r\n");
                sb.Append("\tvar onLoadEnd : Dynamic;\r\n");
                sb.Append("\tvar onLoading : Dynamic;\r\n");
                sb.Append("\tvar onLoadinit : Dynamic;\r\n");
                sb.Append("\tvar onPageEnd : Dynamic;\r\n");
                sb.Append("\tfunction new() : Void;\r\n");
                sb.Append("\tfunction InitBook() : Void;\r\n");
                sb.Append("\tfunction PageDraw(p0 : Float) : flash.display.BitmapData;\r\n");
                sb.Append("\tfunction PageGoto(p0 : Float) : Void;\r\n");
                sb.Append("}\r\n");
                // A drawn 10x10 checkbox. Clicking it toggles selected and shows or hides the
                // tick, and hovering raises the box's alpha from 0.6 to 1.
                sb.Append("class MyCheckBox extends  Sprite {\r\n");
                sb.Append("\tprivate var rec:Sprite;\r\n");
                sb.Append("\tprivate var symbal:Sprite;\r\n");
                sb.Append("\tpublic var selected:Bool;\r\n");
                sb.Append("\tpublic\tfunction init() {\r\n");
                sb.Append("\t\t\tselected = false;\r\n");
                sb.Append("\t\t\trec = new Sprite();\r\n");
                sb.Append("\t\t\trec.graphics.clear();\r\n");
                sb.Append("\t\t\trec.graphics.lineStyle(1, 0x000000, 1);\r\n");
                sb.Append("\t\t\trec.graphics.beginFill(0xffffff, 1);\r\n");
                sb.Append("\t\t\trec.graphics.drawRect(0, 0, 10, 10);\r\n");
                sb.Append("\t\t\trec.graphics.endFill();\r\n");
                sb.Append("\t\t\trec.alpha = 0.6;\r\n");
                sb.Append("\t\t\tsymbal = new Sprite();\r\n");
                sb.Append("\t\t\tsymbal.graphics.clear();\r\n");
                sb.Append("\t\t\tsymbal.graphics.lineStyle(2,0x000000,1);\r\n");
                sb.Append("\t\t\tsymbal.graphics.moveTo(0, 5);\r\n");
                sb.Append("\t\t\tsymbal.graphics.lineTo(5, 10);\r\n");
                sb.Append("\t\t\tsymbal.graphics.lineTo(10,0);\r\n");
                sb.Append("\t\t\tsymbal.visible = false;\r\n");
                sb.Append("\t\t\tthis.addChild(rec);\r\n");
                sb.Append("\t\t\tthis.addChild(symbal);\r\n");
                // The last argument registers these listeners with weak references.
                sb.Append("\t\t\trec.addEventListener(MouseEvent.MOUSE_OVER, mouseOver, false, 0, true);\r\n");
                sb.Append("\t\t\trec.addEventListener(MouseEvent.MOUSE_OUT, mouseOut, false, 0, true);\r\n");
                sb.Append("\t\t\tthis.addEventListener(MouseEvent.CLICK, mouseClick, false, 0, true);\r\n");
                sb.Append("\t\t}\r\n");
                sb.Append("\t\tprivate function mouseOver(evt:MouseEvent):Void {\r\n");
                sb.Append("\t\t\t\trec.alpha = 1;\r\n");
                sb.Append("\t\t\t}\r\n");
                sb.Append("\t\tprivate function mouseOut(evt:MouseEvent):Void {\r\n");
                sb.Append("\t\t\t\trec.alpha = 0.6;\r\n");
                sb.Append("\t\t\t}\r\n");
                sb.Append("\t\tprivate function mouseClick(evt:MouseEvent):Void {\r\n");
                sb.Append("\t\t\t\tselected = !selected;\r\n");
                sb.Append("\t\t\t\tsymbal.visible = selected;\r\n");
                sb.Append("\t\t\t\t}\r\n");
                sb.Append("\t}\r\n");

                // One empty Bitmap subclass per page. The names must match the Pic{i} classes in
                // samhaxe.xml and the resolveClass loop in initPage, so both loops run over the
                // same pageCount.
                for (int i = 0; i < pageCount; i++)
                {
                    sb.Append("class Pic" + i.ToString() + " extends flash.display.Bitmap {\r\n");
                    sb.Append("   public function new() {\r\n");
                    sb.Append("      super();\r\n");
                    sb.Append("   }\r\n");
                    sb.Append("}\r\n");
                }

                // Empty Bitmap subclasses for the six fixed images. Each name must match a class
                // attribute in samhaxe.xml.
                sb.Append("class FirstPng extends flash.display.Bitmap {\r\n");
                sb.Append("   public function new() {\r\n");
                sb.Append("      super();\r\n");
                sb.Append("   }\r\n");
                sb.Append("}\r\n");

                sb.Append("class GotoPng extends flash.display.Bitmap {\r\n");
                sb.Append("   public function new() {\r\n");
                sb.Append("      super();\r\n");
                sb.Append("   }\r\n");
                sb.Append("}\r\n");

                sb.Append("class LastPng extends flash.display.Bitmap {\r\n");
                sb.Append("   public function new() {\r\n");
                sb.Append("      super();\r\n");
                sb.Append("   }\r\n");
                sb.Append("}\r\n");

                sb.Append("class LogoPng extends flash.display.Bitmap {\r\n");
                sb.Append("   public function new() {\r\n");
                sb.Append("      super();\r\n");
                sb.Append("   }\r\n");
                sb.Append("}\r\n");

                sb.Append("class NextPng extends flash.display.Bitmap {\r\n");
                sb.Append("   public function new() {\r\n");
                sb.Append("      super();\r\n");
                sb.Append("   }\r\n");
                sb.Append("}\r\n");

                sb.Append("class PrePng extends flash.display.Bitmap {\r\n");
                sb.Append("   public function new() {\r\n");
                sb.Append("      super();\r\n");
                sb.Append("   }\r\n");
                sb.Append("}\r\n");

                string pathName;


                pathName = Path.Combine(toolsFolder,"Main.hx");
                // Overwrites Main.hx with StreamWriter's default UTF-8 encoding, which keeps the
                // Chinese labels in the source intact.
                using (StreamWriter sw = new StreamWriter(pathName, false))
                {
                    sw.Write(sb.ToString());
                    
                }
            }
            catch (Exception e)
            {
                // Errors here are shown, along with the image path used for sizing, and end the
                // export, so the two tools never run on a 0x0 stage or an earlier Main.hx.
                MessageBox.Show(e.ToString());
                MessageBox.Show(filename);
                throw;
            }

        }

        /// <summary>
        /// 创建执行jpeg内容转swf的脚本文件
        /// </summary>
        /// <returns>返回脚本文件的路径包文件名</returns>
        private string createBatFile(string saveFileName)
        {

            // The script starts with the drive prefix, the first two characters of toolsFolder
            // such as "C:", then changes into the folder and runs the same haxe command line. This
            // version writes c:\temp.swf.
            StringBuilder sb = new StringBuilder(toolsFolder.Substring(0, 2) + "\r\n");
            sb.Append("cd '" + toolsFolder + "'\r\n");
            sb.Append("haxe -main Main.hx -swf-header " + swfWidth.ToString() + ":" + swfHeight.ToString() + ":30:FFFFFF  -swf-lib lib.swf -swf9 c:\\temp.swf");
            string pathName;

            pathName = toolsFolder + "work.bat";
            using (StreamWriter sw = new StreamWriter(pathName, false))
            {
                sw.Write(sb.ToString());
                
            }
            // The returned path is wrapped in single quotes.
            return "'" + toolsFolder + "work.bat'";
        }

        /// <summary>
        /// 创建sam框架转换SWF的环境
        /// </summary>
        private void InitSamHaxeConfig()
        {
            // Lists the six tool modules and points their path at tools\modules under the
            // application folder. The path is escaped because it sits inside a single-quoted
            // attribute.
            string xml = string.Format("<?xml version='1.0'?>" +
                "<samhaxe> " +
                    "<modules path='{0}'>" +
                        "<module name='Binary' uri='http://mindless-labs.com/samhaxe/modules/Binary'/>"+
                        "<module name='Compose' uri='http://mindless-labs.com/samhaxe/modules/Compose'/>"+
                        "<module name='Font' uri='http://mindless-labs.com/samhaxe/modules/Font'/>"+
                        "<module name='Image' uri='http://mindless-labs.com/samhaxe/modules/Image'/>"+
                        "<module name='Sound' uri='http://mindless-labs.com/samhaxe/modules/Sound'/>"+
                        "<module name='Swf' uri='http://mindless-labs.com/samhaxe/modules/Swf'/>"+
                    "</modules>"+
                "</samhaxe>", SecurityElement.Escape(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tools\\modules")));
            // Rewritten on every export with Encoding.Default, next to samhaxe.xml in the folder
            // samhaxe.exe runs from.
            File.WriteAllText(Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "tools\\samhaxe.conf.xml"), xml, Encoding.Default);
        }
    }
}
