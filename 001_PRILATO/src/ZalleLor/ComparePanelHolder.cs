/*
 * Hosts the WPF comparison panel inside a Windows Forms user control so that Forms-based
 * containers can show it. The constructor wraps the panel in an ElementHost that fills the
 * control, and ShowDiffs passes the comparison result, Word document and content-control mappings
 * through to the panel.
 */
using IxlaLix.ReportSystem.WordAddinCommon;
using NetOffice.WordApi;
using System.Collections.Generic;
using System.ComponentModel;
using System.Windows.Forms.Integration;
using XBRLKernel.XbrlComparer;

namespace ZalleLor
{
    public class ComparePanelHolder : System.Windows.Forms.UserControl
    {
        private ComparePanel ctrl;
        private IContainer components;

        public ComparePanelHolder()
        {
            this.components = null;
            InitializeComponent();
            this.ctrl = new ComparePanel();
            var elementHost = new ElementHost()
            {
                Child = this.ctrl
            };
            this.Controls.Add(elementHost);
            elementHost.Dock = System.Windows.Forms.DockStyle.Fill;
        }

        public void ShowDiffs(XbrlDifferences diffs, Document wordDoc, List<CCFactMapping> ccIdFactMappings)
        {
            if (this.ctrl != null)
            {
                this.ctrl.ShowDiffs(diffs, wordDoc, ccIdFactMappings);
                // Forces an immediate layout pass so the panel shows the new rows before it is
                // next drawn.
                this.ctrl.UpdateLayout();
            }
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing && components != null)
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private void InitializeComponent()
        {
            this.components = new Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
