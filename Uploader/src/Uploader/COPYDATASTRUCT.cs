/*
 * Mirrors the Win32 COPYDATASTRUCT layout, so that Program.SendOrder can pass one string through
 * SendMessage.
 */
using System;
using System.Runtime.InteropServices;

namespace Uploader
{
    /// <summary>
    /// WM_COPYDATA 携带的数据，lpData 为订单号或 "close"。
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        [MarshalAs(UnmanagedType.LPStr)]
        public string lpData;
    }
}
