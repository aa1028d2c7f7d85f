/*
 * Exposes the user32 calls and a private message number, used to find an already running window
 * and post it a message without waiting.
 */
using System;
using System.Runtime.InteropServices;

namespace jalvivik.client.Utils
{
    /// <summary>
    /// 查找已运行的窗口并向其发送消息
    /// </summary>
    public static class WinHelper
    {
        public const int WM_APP = 0x8000;

        /// <summary>
        /// 通知已运行的实例显示主窗口（WM_APP 之后的私有消息；Mono 自用 WM_USER 之后的几个消息）
        /// </summary>
        public const int WM_SHOWFIRSTINSTANCE = WM_APP + 1;

        /// <summary>
        /// Returns IntPtr.Zero when no window matches.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindow(string lpClassName, string lpWindowName);

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern bool PostMessage(IntPtr hWnd, int msg, IntPtr wParam, IntPtr lParam);
    }
}
