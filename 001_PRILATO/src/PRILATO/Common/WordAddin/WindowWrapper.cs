/*
 * Wraps a raw window handle as IWin32Window, so WinForms calls that expect an owner can take a
 * Word window handle.
 */
using System;
using System.Windows;
using System.Windows.Forms;

namespace PRILATO.Common.WordAddin
{
    public class WindowWrapper : IWin32Window
    {
        public IntPtr Handle { get; private set; }

        public WindowWrapper(IntPtr hwnd)
        {
            this.Handle = hwnd;
        }
    }
}
