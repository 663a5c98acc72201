/*
 * Watches a native window's messages and raises WindowDestroy with the handle once WM_NCDESTROY
 * arrives; WordDoc is carried so subscribers can read it from the sender.
 */
using System;
using System.Windows.Forms;

namespace PRILATO.Common.WordAddin
{
    class NativeWindowWrapper : NativeWindow
    {
        public NetOffice.WordApi.Document WordDoc;

        public event Action<NativeWindowWrapper, IntPtr> WindowDestroy;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void WndProc(ref Message m)
        {
            // Default processing runs before the destroy check, so subscribers are notified after
            // the base has handled the message.
            base.WndProc(ref m);
            // Message codes not defined in WindowsMessages are skipped before the cast.
            if (Enum.IsDefined(typeof(WindowsMessages), m.Msg) == true)
            {
                var message = (WindowsMessages)m.Msg;
                switch (message)
                {
                    case WindowsMessages.WM_NCDESTROY:
						OnWindowDestroy(m.HWnd);
						break;
                    default:
                        break;
                }
            }
        }

        //Event Methods
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected void OnWindowDestroy(IntPtr hwnd)
        {
			// Copying to a local keeps the null check and invoke on the same delegate if
			// subscribers change between them.
			Action<NativeWindowWrapper, IntPtr> handler = WindowDestroy;
			if (handler != null)
			{
				handler.Invoke(this, hwnd);
			}
		}
    }
}
