using System.Windows.Forms;

namespace PRILATO.Common.WordAddin
{
    /// <summary>Message boxes of the Word add-ins, owned by Word's active window when there is one.</summary>
    public static class MessageBoxHelper
    {
        public static DialogResult Show(string text)
        {
            return Show(text, string.Empty, MessageBoxButtons.OK, MessageBoxIcon.None);
        }

        public static DialogResult Show(string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
        {
            var app = WordAddinBase.Instance?.Application;
            // When Word has an active window, the box is owned by it and stays above it. Otherwise
            // it is shown with no owner.
            var hwnd = app != null ? WordHelper.GetActiveWordHwnd(app) : System.IntPtr.Zero;
            if (hwnd != System.IntPtr.Zero)
                return MessageBox.Show(new WindowWrapper(hwnd), text, caption, buttons, icon);
            return MessageBox.Show(text, caption, buttons, icon);
        }
    }
}
