/*
 * Hosts the WPF DeleteView inside a WinForms UserControl so it can be shown as a Word task pane.
 * The add-in names this type through DelesPanelType. The constructor builds the WPF control and
 * places it in a docked ElementHost. ShowDeles then hands a DeteleViewInfo and the Word document
 * to that control and forces a layout pass.
 */
using System.Windows.Forms;
using System.Windows;
using System.ComponentModel;

namespace IxlaLix.ReportSystem.WordAddinCommon.DeleteView
{
    /// <summary>
    /// 用来呈现deleteview的TaskPane
    /// </summary>
    public class DeleteViewHolder : UserControl
    {
        /// <summary>
        /// 功能控件(WPF控件)
        /// </summary>
        DeleteView ctrl;

        /// <summary>
        /// 设计器组件容器
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// 构造函数
        /// </summary>
        public DeleteViewHolder()
            : base()
        {
            // Sets up the designer container before the hosted control is added.
            InitializeComponent();
            ctrl = new DeleteView();
            // ElementHost is the bridge that lets a WPF element live in a WinForms control tree.
            // Filling the dock keeps the view the size of the pane.
            this.Controls.Add(new System.Windows.Forms.Integration.ElementHost()
            {
                Child = ctrl,
                Dock = DockStyle.Fill
            });
        }

        /// <summary>
        /// 向控件添加显示所需要的方法
        /// </summary>
        /// <param name="info"></param>
        /// <param name="wordDoc"></param>
        public void ShowDeles(DeteleViewInfo info, NetOffice.WordApi.Document wordDoc)
        {
            // ctrl is already typed as DeleteView, so the casts below always yield the same
            // object. UpdateLayout makes the newly passed data render at once.
            if (ctrl != null)
            {
                (ctrl as DeleteView).ShowDeles(info, wordDoc);
                (ctrl as DeleteView).UpdateLayout();
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing)
        {
            // Only the managed container is released here, and only when called through Dispose
            // rather than a finalizer.
            if (disposing && (components != null))
            {
                components.Dispose();
            }
            // The base Dispose disposes the child ElementHost along with the rest of the control.
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 初始化
        /// </summary>
        private void InitializeComponent()
        {
            components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion
    }
}
