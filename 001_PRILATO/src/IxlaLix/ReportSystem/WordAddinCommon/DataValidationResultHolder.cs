/*
 * Places the WPF DataVerificationResult element inside a WinForms Control, so it can be shown as a
 * COM-visible Word custom pane holding validation results.
 */
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using System;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
	/// <summary>
	/// 校验结果对话框承载控件
	/// </summary>
	[CustomPane(Title = "校验结果")]
	[Guid("B9E473DD-64CB-4AD7-94E5-9139A237AB72")]
	[ComVisible(true)]
	public class DataValidationResultHolder : Control
	{
		/// <summary>
		/// WPF 功能面板控件
		/// </summary>
		public DataVerificationResult WpfControl { get; private set; }

		/// <summary>
		/// 构造函数
		/// </summary>
		public DataValidationResultHolder()
			: base()
		{
			// The hosted element is kept so callers can reach the WPF content through this
			// control.
			this.WpfControl = WpfCtrlHostHelper.HostWpfElement<DataVerificationResult>(this);
		}
	}
}
