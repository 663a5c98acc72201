/*
 * A COM-visible Windows Forms control, marked as a custom pane, that hosts a WPF
 * ValidationResultPanel so the panel can be shown inside a Forms container.
 */
using System;
using System.Windows.Forms;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;

namespace GarteLix.Addin.Controls
{
    [CustomPane(Title = "校验结果")]
    [System.Runtime.InteropServices.Guid("34FABDC7-5318-41F9-B924-957F1076B554")]
    [System.Runtime.InteropServices.ComVisible(true)]
    public class ValidationResultHolder : Control
    {
        public ValidationResultPanel WpfControl { get; private set; }

        public ValidationResultHolder()
        {
            // The panel is created in the constructor, so it exists as soon as the control does.
            WpfControl = WpfCtrlHostHelper.HostWpfElement<ValidationResultPanel>(this);
        }
    }
}
