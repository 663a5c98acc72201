using System;
using System.Runtime.InteropServices;

namespace PRILATO.Common.Utils
{
    /// <summary>
    /// Window and file calls of the Windows API that the PRILATO add-ins and programs use.
    /// </summary>
    public static class WinAPI
    {
        public const int WM_COPYDATA = 0x004A;

        /// <summary>The data of a WM_COPYDATA message: here a text in lpData.</summary>
        [StructLayout(LayoutKind.Sequential)]
        public struct COPYDATASTRUCT
        {
            public IntPtr dwData;
            public int cbData;
            [MarshalAs(UnmanagedType.LPStr)]
            public string lpData;
        }

        [DllImport("user32.dll", CharSet = CharSet.Auto)]
        public static extern IntPtr FindWindowEx(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll", CharSet = CharSet.Unicode)]
        public static extern IntPtr FindWindowExW(IntPtr hwndParent, IntPtr hwndChildAfter, string lpszClass, string lpszWindow);

        [DllImport("user32.dll")]
        public static extern IntPtr GetForegroundWindow();

        [DllImport("user32.dll")]
        public static extern bool SetForegroundWindow(IntPtr hWnd);

        [DllImport("user32.dll")]
        public static extern IntPtr SetFocus(IntPtr hWnd);

        // The window and file helpers are the IxlaLix library's.
        public static string GetWindowTitle(IntPtr hWnd) => IxlaLix.ReportSystem.Common.WinAPI.GetWindowTitle(hWnd);

        public static bool SetTopmost(IntPtr hWnd) => IxlaLix.ReportSystem.Common.WinAPI.SetTopmost(hWnd);

        public static bool SetNoTopmost(IntPtr hWnd) => IxlaLix.ReportSystem.Common.WinAPI.SetNoTopmost(hWnd);

        /// <summary>
        /// True when another program holds the file open so that it cannot be opened exclusively;
        /// false for a free or missing file.
        /// </summary>
        public static bool IsFileOpened(string filePath) => IxlaLix.ReportSystem.Common.WinAPI.IsFileOpened(filePath);
    }
}
