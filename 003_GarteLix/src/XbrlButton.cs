using System;
using System.Windows.Controls;

namespace GarteLix
{
    /// <summary>
    /// XBRL页面上的功能按钮：单击时触发 OnClick（无参数的处理程序）。
    /// </summary>
    public class XbrlButton : Button
    {
        public XbrlButton()
        {
            Click += delegate { OnClick?.Invoke(); };
        }

        /// <summary>
        /// Hides the inherited OnClick method and is raised on every Click, with no arguments.
        /// </summary>
        public new event Action OnClick;
    }
}
