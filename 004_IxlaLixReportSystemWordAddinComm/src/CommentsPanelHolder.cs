/*
 * Wraps the WPF CommentsPanel in a Windows Forms user control so it can be placed in a WinForms
 * host. The constructor creates the panel inside an ElementHost docked to fill the control.
 * ShowComments, AddNewComment and Release are passed on to the panel, with a layout pass after the
 * first two. AddNewComment then also sets Win32 focus to this control's own window handle.
 */
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;
using IxlaLix.ReportSystem.Common;
using System.Windows.Forms.Integration;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class CommentsPanelHolder : UserControl
    {
        CommentsPanel ctrl;
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public CommentsPanelHolder()
        {
            this.InitializeComponent();

            // The panel is created once here and kept for the control's lifetime; later calls
            // reuse it rather than building a new one.
            ctrl = new CommentsPanel();
            ElementHost host = new ElementHost();
            host.Child = ctrl;
            this.Controls.Add(host);
            host.Dock = System.Windows.Forms.DockStyle.Fill;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void ShowComments(NetOffice.WordApi.Document wordDoc)
        {
            if(ctrl != null)
            {
                ctrl.ShowComments(wordDoc);
                // The layout pass runs after the panel has swapped in the new document proxy and
                // view model.
                ctrl.UpdateLayout();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void AddNewComment()
        {
            if (ctrl != null)
            {
                ctrl.AddNewComment();
                ctrl.UpdateLayout();
                //只在用户“添加批注”的时候才会出发该处代码，才能去自己截断窗口焦点。
                WinAPI.SetFocus(this.Handle);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public void Release()
        {
            // Release only passes the call on to the panel; the WinForms control itself is still
            // disposed separately through Dispose.
            ctrl.Release();
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        protected override void Dispose(bool disposing)
        {
            // Only the designer components container is freed here; the ElementHost sits in
            // Controls and is disposed along with them by base.Dispose.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            base.Dispose(disposing);
        }

        private System.ComponentModel.IContainer components = null;
        /// <summary>
        /// Designer-style setup that creates the components container released in Dispose and
        /// scales the control by font.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private void InitializeComponent()
        {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }
    }
}
