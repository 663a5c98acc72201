/*
 * Attaches a WPF window to Word's active window as its Win32 owner, so the dialog stays with Word
 * instead of standing alone.
 */
using NetOffice.WordApi;
using System;
using System.Windows;
using System.Windows.Interop;
using Window = System.Windows.Window;
using Application = NetOffice.WordApi.Application;

namespace PRILATO.Common.WordAddin
{
    public static class WindowExtension
    {
        /// <summary>   
        /// 将WPF的窗体设置为指定窗体的子窗体，跟随其父窗体一起显示
        /// </summary>
        public static void SetOwner(this Window win, Application app)
        {
            IntPtr hwndMainWindow = WordHelper.GetActiveWordHwnd(app);
            // If Word yields no window handle, the window is left without an owner.
            if (hwndMainWindow != IntPtr.Zero)
            {
                WindowInteropHelper owner = new WindowInteropHelper(win);
                owner.Owner = hwndMainWindow;
            }
        }
    }
}
