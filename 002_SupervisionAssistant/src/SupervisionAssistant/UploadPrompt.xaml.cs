/*
 * Shows a modal confirmation dialog owned by the main window that asks whether to upload.
 * ShowPrompt returns true only when OK is pressed. If the auto-upload box is checked, OK also
 * stores AUTO_UPLOAD = "true" in the key-value repository before closing, and any failure in that
 * write is ignored.
 */
using PRILATOClientMiniAppShell.Common;
using System;
using System.Windows;
using System.Windows.Controls;
using PRILATO.Common.Utils;
using PRILATO.Common.DBHelper;
using PRILATO.Common.DBRepositories;
using System.Runtime.CompilerServices;

namespace SupervisionAssistant
{
	/// <summary>
	/// UploadPrompt.xaml 的交互逻辑
	/// </summary>
	public partial class UploadPrompt : GarteLix.ExtWindow
	{
		[MethodImpl(MethodImplOptions.NoInlining)]
		public UploadPrompt()
		{
			this.InitializeComponent();
			// Requires Application.Current.MainWindow to exist when the prompt is built.
			base.Owner = Application.Current.MainWindow;
			base.Topmost = true;
			base.ShowInTaskbar = false;
			this.Loaded += new RoutedEventHandler(this.UploadPrompt_Loaded);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void UploadPrompt_Loaded(object sender, RoutedEventArgs e)
		{
			IntPtr handle = ((System.Windows.Interop.HwndSource)System.Windows.PresentationSource.FromVisual(this)).Handle;
			// Sets and then clears the native topmost state through WinAPI once the window handle
			// exists after loading.
			WinAPI.SetTopmost(handle);
			WinAPI.SetNoTopmost(handle);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void BtnOK_Click(object sender, RoutedEventArgs e)
		{
			// Only a checked box writes the setting. An unchecked box never writes "false", so an
			// earlier "true" stays in place.
			if(this.ChbxAutoUpload.IsChecked.GetValueOrDefault() == true && this.ChbxAutoUpload.IsChecked.HasValue)
			{
				try
				{
					KeyValueRepository keyValueRepository = new KeyValueRepository();
					keyValueRepository.SetValue(KeyValueKeys.AUTO_UPLOAD, "true");
				}
				catch
				{
				}
			}
			this.DialogResult = true;
			this.Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		private void BtnCancel_Click(object sender, RoutedEventArgs e)
		{
			this.DialogResult = false;
			this.Close();
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static bool ShowPrompt()
		{
			UploadPrompt uploadPrompt = new UploadPrompt();
			bool? dialogResult = uploadPrompt.ShowDialog();
			// Closing the window without a button leaves DialogResult null, which also counts as
			// false.
			return dialogResult.GetValueOrDefault() == true && dialogResult.HasValue;
		}
	}
}
