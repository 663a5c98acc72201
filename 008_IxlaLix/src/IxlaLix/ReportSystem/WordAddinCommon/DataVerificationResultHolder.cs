// ------------------------------------------------------------------------------
//   数据校验结果呈现 Task Pane
// ------------------------------------------------------------------------------

using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Drawing;
using System.Windows.Forms;

namespace IxlaLix.ReportSystem.WordAddinCommon {
    /// <summary>
    /// 数据校验结果呈现 Task Pane
    /// </summary>
    public class DataVerificationResultHolder : UserControl, IDataVerificationResultTaskPane {
        /// <summary>
        /// 用来实现功能的控件(WPF)
        /// </summary>
        private DataVerificationResult ctrl = null;

        /// <summary>
        /// 设计器组件容器
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// 构造函数 
        /// </summary>
        public DataVerificationResultHolder() {
            // Creates the designer container first, which Dispose releases later if it is
            // non-null.
            InitializeComponent();
            ctrl = new DataVerificationResult();
            // A WinForms UserControl cannot hold a WPF element directly, so the WPF control is
            // wrapped in an ElementHost. DockStyle.Fill makes it resize with the task pane.
            this.Controls.Add(new System.Windows.Forms.Integration.ElementHost() {
                Child = ctrl,
                Dock = DockStyle.Fill
            });
        }

        /// <summary>
        /// 向控件添加显示所需要的数据。
        /// </summary>
        /// <param name="instance"></param>
        /// <param name="validationResult"></param>
        /// <param name="wordDoc"></param>
        public void SetData(XBRLKernel.XbrlInstance instance,
            ValidationResult validationResult,
            NetOffice.WordApi.Document wordDoc) {
            // 将数据绑定到WPF上.
            if (ctrl != null) {
                // The instance, validation result and Word document are passed through unchanged.
                // The holder keeps no copy of them.
                ctrl.SetData(instance, validationResult, wordDoc);
                // Forces WPF to measure and arrange at once, so the new results show without
                // waiting for the next layout pass.
                ctrl.UpdateLayout();
            }
        }

        /// <summary>
        /// 释放本次数据校验相关的数据信息。
        /// </summary>
        public void Release() {
            // Delegates to the WPF control, which owns the data given by SetData. There is no null
            // check here, unlike SetData.
            this.ctrl.Release();
        }

        /// <summary>
        ///  释放资源
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing) {
            // disposing is false on the finalizer path, where managed objects such as the
            // component container must not be touched.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            // The base call also disposes child controls, which includes the ElementHost added in
            // the constructor.
            base.Dispose(disposing);
        }

        #region Windows 窗体设计器生成的代码

        /// <summary>
        /// 初始化组件
        /// </summary>
        private void InitializeComponent() {
            this.components = new System.ComponentModel.Container();
            this.AutoScaleMode = System.Windows.Forms.AutoScaleMode.Font;
        }

        #endregion
    }
}
