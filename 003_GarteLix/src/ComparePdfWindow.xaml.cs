/*
 * Hosts a PDF comparison view backed by a view model bound as DataContext, grows the window when
 * its scroll area appears with differences, and routes mouse wheel input from anywhere in the
 * window to that scroll area.
 */
using System;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace GarteLix
{
	/// <summary>
	/// ComparePdfWindow.xaml 的交互逻辑
	/// </summary>
	public partial class ComparePdfWindow : ExtWindow
	{
		ComparePdfWindowViewModel viewModel = null;

		public ComparePdfWindow()
		{
			InitializeComponent();

			this.Owner = Application.Current.MainWindow;
			viewModel = new ComparePdfWindowViewModel(this);
			this.DataContext = viewModel;

			this.PreviewMouseWheel += OnPreviewMouseWheel;
		}

		private void Scrollviewer_IsVisibleChanged(object sender, DependencyPropertyChangedEventArgs e)
		{
			if (viewModel.DiffCount == 0)
			{
				return;
			}

			var height = SystemParameters.WorkArea.Height - 20;
			// With a 1040-pixel work area the cap is min(600, 1020) = 600; the window only grows,
			// never shrinks.
			var maxHeight = Math.Min(600, height);
			if (scrollviewer.IsVisible && (this.Height < maxHeight))
			{
				this.Height = maxHeight;
			}

		}

		void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
		{
			var viewer = scrollviewer;
			if (null == viewer)
			{
				return;
			}

			// A wheel delta of 120 scrolls 60 units, clamped between 0 and ScrollableHeight.
			var delta = Math.Abs(e.Delta/2);
			double offset = 0;
			if (e.Delta > 0)
			{
				offset = Math.Max(0, viewer.VerticalOffset - delta);
			}
			else
			{
				offset = Math.Min(viewer.ScrollableHeight,viewer.VerticalOffset + delta);
			}
			// At either end the event stays unhandled, so other handlers still receive it.
			if (offset != viewer.VerticalOffset)
			{
				viewer.ScrollToVerticalOffset(offset);
				e.Handled = true;
			}
		}


		void BtnCancel_Click(object sender, System.Windows.RoutedEventArgs e)
		{
			this.Close();
		}
	}
}
