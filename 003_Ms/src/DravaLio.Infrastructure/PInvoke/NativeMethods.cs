/*
 * P/Invoke declarations for opening a file or device, enumerating top-level windows, reading a
 * window's class name, sending data with SendMessage and moving or reordering a window.
 */
using System;
using System.Runtime.InteropServices;
using System.Text;
using Microsoft.Win32.SafeHandles;

namespace DravaLio.Infrastructure.PInvoke
{
    /// <summary>
    /// Windows API
    /// </summary>
    public static class NativeMethods
    {
        /// <summary>
        /// Returning false from the callback stops EnumWindows; the delegate must stay referenced
        /// until the call returns.
        /// </summary>
        public delegate bool EnumWindowsProc(IntPtr hWnd, IntPtr lParam);

        /// <summary>
        /// On failure the returned handle is invalid and the error code can be read with
        /// Marshal.GetLastWin32Error because SetLastError is on.
        /// </summary>
        [DllImport("kernel32.dll", SetLastError = true, CharSet = CharSet.Unicode)]
        public static extern SafeFileHandle CreateFile(string lpFileName, uint dwDesiredAccess, uint dwShareMode,
            IntPtr lpSecurityAttributes, uint dwCreationDisposition, uint dwFlagsAndAttributes, IntPtr hTemplateFile);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool EnumWindows(EnumWindowsProc lpEnumFunc, IntPtr lParam);

        /// <summary>
        /// nMaxCount is the buffer size in characters including the terminator; the return value is
        /// the copied length, or 0 on failure.
        /// </summary>
        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern int GetClassNameW(IntPtr hWnd, StringBuilder lpClassName, int nMaxCount);

        /// <summary>
        /// Blocks until the target window has handled the message, so the struct passed by
        /// reference stays valid for the whole call.
        /// </summary>
        [DllImport("user32.dll")]
        public static extern IntPtr SendMessage(IntPtr hWnd, int msg, int wParam, ref COPYDATASTRUCT lParam);

        [DllImport("user32.dll")]
        [return: MarshalAs(UnmanagedType.Bool)]
        public static extern bool SetWindowPos(IntPtr hWnd, IntPtr hWndInsertAfter, int x, int y, int cx, int cy,
            uint uFlags);
    }
}
