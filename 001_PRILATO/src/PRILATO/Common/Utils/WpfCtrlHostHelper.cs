using System.Windows.Forms;
using System.Windows.Forms.Integration;

namespace PRILATO.Common.Utils
{
    /// <summary>Hosts a WPF element in a WinForms control (the control a custom task pane shows).</summary>
    public static class WpfCtrlHostHelper
    {
        /// <summary>Creates the element, fills the host with it and returns it.</summary>
        public static T HostWpfElement<T>(Control host) where T : System.Windows.UIElement, new()
        {
            var element = new T();
            host.Controls.Add(new ElementHost { Dock = DockStyle.Fill, Child = element });
            return element;
        }
    }
}
