/*
 * Exposes the WPF DocumentMappingPanel to Office as a COM-visible Windows Forms control, declared
 * through CustomPane as a left-docked task pane titled 文档结构.
 */
using static PRILATO.Common.WordAddin.DocumentMap;
using NetOffice.OfficeApi.Enums;
using System;
using System.Windows;
using System.Windows.Controls;
using System.Runtime.InteropServices;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using Microsoft.Win32;

namespace GarteLix.Addin
{
    [CustomPane(Title = "文档结构", DockPosition = MsoCTPDockPosition.msoCTPDockPositionLeft)]
    [Guid("49CCF642-4CAB-4D94-8139-83F804386F52")]
    [ComVisible(true)]
    public class DocumentMappingPanelHolder : System.Windows.Forms.Control
    {
        public DocumentMappingPanel WpfControl { get; private set; }

        public DocumentMappingPanelHolder()
        {
            // The panel is created here, so WpfControl is set as soon as the holder exists.
            WpfControl = PRILATO.Common.Utils.WpfCtrlHostHelper.HostWpfElement<DocumentMappingPanel>(this);
        }
    }
}
