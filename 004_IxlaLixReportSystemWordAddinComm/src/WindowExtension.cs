/*
 * Makes the active Word window the owner of a WPF window, so the dialog stays above Word.
 */
using System;
using System.Windows;
using System.Windows.Interop;
using NetOffice.WordApi;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public static class WindowExtension
    {
        public static void SetOwner(this System.Windows.Window win, NetOffice.WordApi.Application app)
        {


            var handle = WordHelper.GetActiveWordHwnd(app);
            // With no window handle found, the owner is left unset.
            if (handle != IntPtr.Zero)
            {
           
                    WindowInteropHelper ih = new WindowInteropHelper(win);
                    ih.Owner = handle;
              
            }
        }
    }
}
