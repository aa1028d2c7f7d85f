/*
 * Runs the uploader as a single instance. The first launch shows the main window. Any later launch
 * forwards its first argument to the running instance by WM_COPYDATA and then exits. The target
 * window handle is read as a number from handler.txt in the startup folder.
 */
using System;
using System.IO;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;
using System.Windows.Forms;

namespace Uploader
{
    static class Program
    {
        const int WM_COPYDATA = 0x4A;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        static extern IntPtr SendMessage(IntPtr hWnd, int Msg, IntPtr wParam, ref COPYDATASTRUCT lParam);

        /// <summary>
        /// 应用程序的主入口点。只运行一个上传程序；再次启动时把订单号交给已运行的窗口后退出。
        /// 首次启动带来的订单号由启动扫描处理（它取出所有未完成的订单项）。
        /// </summary>
        [STAThread]
        static void Main(string[] args)
        {
            bool createdNew;
            // The mutex stays owned for the whole using block around Application.Run. Later
            // launches therefore see createdNew as false until that window loop ends.
            using (Mutex mutex = new Mutex(true, "jalvivik.Uploader", out createdNew))
            {
                if (!createdNew)
                {
                    if (args.Length > 0)
                    {
                        SendOrder(args[0]);
                    }
                    return;
                }

                Application.EnableVisualStyles();
                Application.SetCompatibleTextRenderingDefault(false);
                Application.Run(new mainform());
            }
        }

        /// <summary>
        /// 通过 WM_COPYDATA 把订单号（或 "close"）发给 handler.txt 中记录的窗口句柄。
        /// </summary>
        static void SendOrder(string orderId)
        {
            string handler = File.ReadAllText(Path.Combine(Application.StartupPath, "handler.txt"));

            COPYDATASTRUCT cds = new COPYDATASTRUCT();
            cds.dwData = IntPtr.Zero;
            cds.lpData = orderId;
            // lpData is marshalled as an ANSI string, so cbData counts default-code-page bytes
            // plus the terminating null; "12345" gives 6.
            cds.cbData = Encoding.Default.GetBytes(orderId).Length + 1;
            SendMessage(new IntPtr(long.Parse(handler.Trim())), WM_COPYDATA, IntPtr.Zero, ref cds);
        }
    }
}
