/*
 * Hosts a WPF comments panel inside a Windows Forms user control through an ElementHost that fills
 * it, and passes show, add and release calls on to that panel. After showing or adding, the
 * panel's layout is updated right away so the WPF content reflects the change.
 */
using System.Drawing;
using System.Windows.Forms;
using System.Windows.Forms.Integration;
using IxlaLix.ReportSystem.Common;
using NetOffice.WordApi;
using Application = NetOffice.WordApi.Application;
using _Document = NetOffice.WordApi._Document;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class CommentsPanelHolder :UserControl
    {
        private CommentsPanel ctrl;
        private System.ComponentModel.IContainer components = null;

        public CommentsPanelHolder()
        {
            this.InitializeComponent();
            this.ctrl = new CommentsPanel();
            var host = new ElementHost
                           {
                               Child = ctrl,
                           };
            this.Controls.Add(host);
            // Docking to fill makes the hosted panel resize along with this holder.
            host.Dock = DockStyle.Fill;
        }

        public void ShowComments(Document wordDoc)
        {
            if (ctrl != null)
            {
                ctrl.ShowComments(wordDoc);
                ctrl.UpdateLayout();
            }
        }

        public void AddNewComment()
        {
            if (ctrl != null)
            {
                ctrl.AddNewComment();
                ctrl.UpdateLayout();
                // After the new comment is added, keyboard focus is set back to this control's own
                // window handle.
                WinAPI.SetFocus(this.Handle);
            }
        }

        public void Release()
        {
            ctrl.Release();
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
