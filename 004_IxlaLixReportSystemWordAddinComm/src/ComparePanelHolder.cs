/*
 * Hosts the WPF ComparePanel inside a WinForms UserControl and passes comparison results on to it.
 * An ElementHost that fills the whole control carries the panel, and ShowDiffs hands the diffs,
 * Word document and content-control mappings to the panel and then forces a layout pass.
 */
using System.Collections.Generic;
using System.Windows.Forms;
using static XBRLKernel.XbrlComparer;
using System.Windows.Forms.Integration;
using NetOffice.WordApi;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public partial class ComparePanelHolder : UserControl
    {
        private ComparePanel ctrl;


        public ComparePanelHolder()
        {
            InitializeComponent();
            ctrl = new ComparePanel();

            ElementHost host = new ElementHost() { Child = ctrl };

            this.Controls.Add(host);
            host.Dock = DockStyle.Fill;
        }

        public void ShowDiffs(XbrlDifferences diffs, Document wordDoc, List<CCFactMapping> ccIdFactMappings)
        {
            if (ctrl != null)
            {
                ctrl.ShowDiffs(diffs, wordDoc, ccIdFactMappings);
                ctrl.UpdateLayout();
            }
        }

    }
}
