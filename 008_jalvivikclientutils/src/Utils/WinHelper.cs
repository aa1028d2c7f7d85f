using System;
using System.Runtime.InteropServices;

namespace jalvivik.client.Utils
{
    /// <summary>
    /// 查找已运行的窗口并向其发送消息
    /// </summary>
    public static class WinHelper
    {
        public const int WM_USER = 0x0400;

        /// <summary>
        /// 通知已运行的实例显示主窗口（WM_USER 之后的私有消息）
        /// </summary>
        public const int WM_SHOWFIRSTINSTANCE = WM_USER + 1;

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
