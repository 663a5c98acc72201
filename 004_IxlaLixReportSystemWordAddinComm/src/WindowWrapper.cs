using System;
using NetOffice.WordApi;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Create a wrapper class that implements IWin32Window for an hwnd
    /// </summary>
    public class WindowWrapper : System.Windows.Forms.IWin32Window
    {
        /// <summary>
        /// Create a new instance of the WindowWrapper class.
        /// </summary>
        /// <param name="hwnd">The handle to store in the wrapper.</param>
        public WindowWrapper(IntPtr hwnd)
        {
            // The handle is kept as given, so a zero or closed window handle is passed through to
            // Windows Forms unchanged.
            Handle = hwnd;
        }
        /// <summary>
        /// Get the handle stored in the window wrapper.
        /// </summary>
        public IntPtr Handle
        {
            get;
            private set;
        }
    }

}
