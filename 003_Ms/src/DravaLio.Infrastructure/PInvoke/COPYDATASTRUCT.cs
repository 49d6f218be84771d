/*
 * Sequential layout matches the Win32 COPYDATASTRUCT; lpData is marshalled as UTF-8, so cbData
 * should be its byte length.
 */
using System;
using System.Runtime.InteropServices;

namespace DravaLio.Infrastructure.PInvoke
{
    /// <summary>
    /// WM_COPYDATA的数据,lpData按UTF-8传送
    /// </summary>
    [StructLayout(LayoutKind.Sequential)]
    public struct COPYDATASTRUCT
    {
        public IntPtr dwData;
        public int cbData;
        [MarshalAs(UnmanagedType.LPUTF8Str)]
        public string lpData;
    }
}
