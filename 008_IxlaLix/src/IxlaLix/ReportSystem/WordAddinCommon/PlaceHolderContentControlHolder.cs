/*
 * Wraps the WPF PlaceHolderContentControl in a WinForms UserControl for use as a Word task pane,
 * and relays settings to it. Each string property and HostingWordDoc keeps its own copy in a field
 * and also pushes the value to the WPF control. Their getters therefore return what was last
 * assigned here, not anything read back from the control. XbrlInfo is write-only: it stores
 * nothing and copies either the report year or a date, depending on the report type.
 */
using System;
using System.Windows;
using System.Windows.Threading;
using System.Windows.Forms;
using System.ComponentModel;
using System.Drawing;
using IxlaLix.ReportSystem.Common;

namespace IxlaLix.ReportSystem.WordAddinCommon {
    /// <summary>
    /// 用来呈现占位符的TaskPane
    /// </summary>
    public class PlaceHolderContentControlHolder : System.Windows.Forms.UserControl {
        /// <summary>
        /// WPF控件
        /// </summary>
        private PlaceHolderContentControl ctrl = null;

        /// <summary>
        /// xbrl属性
        /// </summary>
        private string attribute;

        /// <summary>
        /// 占位符
        /// </summary>
        private string placeholder;

        /// <summary>
        /// 说明提示
        /// </summary>
        private string prompt;

        /// <summary>
        /// 内容控件的ID
        /// </summary>
        private string ccId;
        /// <summary>
        /// The Word document the content control belongs to. It is stored for the getter and
        /// forwarded to the WPF control.
        /// </summary>
        private NetOffice.WordApi.Document hostingDoc = null;

        /// <summary>
        /// 设计器组件容器
        /// </summary>
        private System.ComponentModel.IContainer components;

        /// <summary>
        /// 构造函数
        /// </summary>
        public PlaceHolderContentControlHolder() {
            // Creates the designer container that Dispose later releases.
            InitializeComponent();
            ctrl = new PlaceHolderContentControl();
            // The WPF control lives inside a docked ElementHost, because WinForms cannot hold WPF
            // elements directly.
            this.Controls.Add(new System.Windows.Forms.Integration.ElementHost() {
                Child = ctrl,
                Dock = DockStyle.Fill
            });
        }

        /// <summary>
        /// value is dereferenced without a check, so assigning null throws. For example, an ANNUAL
        /// report sets ctrl.Year from ReportYear and leaves Date as it was. A report type that is
        /// neither ANNUAL nor INTERIM changes nothing.
        /// </summary>
        public XbrlInfo XbrlInfo {
            set {
                if (value.ReportType == ReportType.ANNUAL) {
                    ctrl.Year = value.ReportYear;
                }
                // This is a separate if rather than else if, but a single ReportType value can
                // match only one of the two branches.
                if (value.ReportType == ReportType.INTERIM) {
                    ctrl.Date = value.GongGaoRiQi;
                }
            }
        }

        /// <summary>
        /// 属性
        /// </summary>
        public string Attribute {
            get {
                return attribute;
            }
            // The field is set before forwarding, so the getter returns the new value even if the
            // control is absent.
            set {
                attribute = value;
                if (ctrl != null) {
                    ctrl.Attribute = value;
                }

            }
        }

        /// <summary>
        /// 占位符
        /// </summary>
        public string Placeholder {
            get {
                return placeholder;
            }
            set {
                placeholder = value;
                if (ctrl != null) {
                    ctrl.Placeholder = value;
                }

            }
        }

        /// <summary>
        /// 说明提示
        /// </summary>
        public string Prompt {
            get {
                return prompt;
            }
            set {
                prompt = value;
                if (ctrl != null) {
                    ctrl.Prompt = value;
                }
            }
        }

        /// <summary>
        /// 内容控件ID
        /// </summary>
        public string ContentControlID {
            get {
                return ccId;
            }
            set {
                ccId = value;
                if (ctrl != null) {
                    ctrl.ContentControlID = value;
                }
            }
        }

        /// <summary>
        /// Follows the same store-then-forward pattern as the string properties, passing the Word
        /// document on to the WPF control.
        /// </summary>
        public NetOffice.WordApi.Document HostingWordDoc {
            get {
                return hostingDoc;
            }
            set {
                hostingDoc = value;
                if (ctrl != null) {
                    ctrl.HostingWordDoc = value;
                }
            }
        }

        /// <summary>
        /// 释放资源
        /// </summary>
        /// <param name="disposing"></param>
        protected override void Dispose(bool disposing) {
            // Releases the managed container only on an explicit Dispose. On the finalizer path,
            // disposing is false and the container is skipped.
            if (disposing && (components != null)) {
                components.Dispose();
            }
            // Disposing the base also disposes the child ElementHost that holds the WPF control.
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
