/*
 * Hosts a WPF comparison panel inside a Windows Forms user control through an ElementHost docked
 * to fill it. ShowDiffs passes the XBRL differences, the Word document and the CCFactMapping list
 * straight to the panel. It then updates the panel's layout.
 */
using System.Drawing;
using System.Collections.Generic;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using IxlaLix.ReportSystem.Common;
using ZalleLor;
using NetOffice.WordApi;
using Application = NetOffice.WordApi.Application;
using _Document = NetOffice.WordApi._Document;
using XBRLKernel.XbrlComparer;
using Window = System.Windows.Window;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class ComparePanelHolder : UserControl
    {
        private ComparePanel ctrl;
        private System.ComponentModel.IContainer components = null;

        public ComparePanelHolder()
        {
            this.InitializeComponent();
            this.ctrl = new ComparePanel();
            var host = new ElementHost
                           {
                               Child = ctrl,
                           };
            this.Controls.Add(host);
            host.Dock = DockStyle.Fill;
        }

        /// <summary>
        /// UpdateLayout makes the WPF panel measure and arrange itself at once, so the new
        /// differences are laid out before this call returns.
        /// </summary>
        public void ShowDiffs(XbrlDifferences diffs,Document wordDoc,List<CCFactMapping> ccIdFactMappings)
        {
            if (ctrl != null)
            {
                ctrl.ShowDiffs(diffs, wordDoc, ccIdFactMappings);
                ctrl.UpdateLayout();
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
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
