/*
 * Hosts the WPF comments panel inside a Windows Forms user control through an ElementHost that
 * fills the control, and forwards show, add and release requests to the panel. After showing or
 * adding comments it calls UpdateLayout on the panel so the changes are laid out at once.
 */
using System.ComponentModel;
using System.Runtime.CompilerServices;
using System.Windows.Forms;

namespace ZalleLor
{
    public class CommentsPanelHolder : UserControl
    {
        CommentsPanel ctrl;
        private System.ComponentModel.IContainer components;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public CommentsPanelHolder()
        {
            components = null;
            InitializeComponent();
            ctrl = new CommentsPanel();
            // ElementHost is the bridge that lets a WPF element live inside a Windows Forms
            // control tree.
            var host = new System.Windows.Forms.Integration.ElementHost
            {
                Child = ctrl
            };
            this.Controls.Add(host);
            // Docking to Fill makes the hosted panel resize together with this control.
            host.Dock = DockStyle.Fill;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void ShowComments(NetOffice.WordApi.Document wordDoc)
        {
            if (ctrl != null)
            {
                ctrl.ShowComments(wordDoc);
                ctrl.UpdateLayout();
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void AddNewComment()
        {
            if (ctrl != null)
            {
                ctrl.AddNewComment();
                ctrl.UpdateLayout();
                // After a comment is added, keyboard focus goes to this control's own window so
                // the user can start typing in the panel.
                PRILATO.Common.Utils.WinAPI.SetFocus(this.Handle);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Release()
        {
            ctrl.Release();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            // The component container is disposed only on explicit disposal, not during
            // finalization.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = AutoScaleMode.Font;
        }
    }
}
