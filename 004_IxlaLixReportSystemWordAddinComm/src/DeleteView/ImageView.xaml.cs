/*
 * Shows an image in a window bound to an ImageViewModel built from the string passed to the
 * constructor. Handlers close the window on a left mouse press or the Escape key, and switch the
 * label's foreground between red and white as the mouse enters and leaves.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;

namespace IxlaLix.ReportSystem.WordAddinCommon.DeleteView
{
    /// <summary>
    /// ImageView.xaml 的交互逻辑
    /// </summary>
    public partial class ImageView : Window
    {
        private string imgStr = "";

        private ImageViewModel viewModel;

        public ImageView(string img)
        {
            InitializeComponent();

            // The handler is attached to the window, so Escape closes it wherever focus sits
            // inside, unless a child marks the key event handled first.
            this.KeyDown += new KeyEventHandler(label_KeyDown);

            this.imgStr = img;
            this.viewModel = new ImageViewModel(img);
            // The DataContext is set only after the view model exists, so bindings to ImgStr
            // resolve against the string given here.
            this.DataContext = this.viewModel;
        }

        private void label_MouseLeftButtonDown(object sender, System.Windows.Input.MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void label_KeyDown(object sender, KeyEventArgs e)
        {
            if(e.Key == Key.Escape)
            {
                this.Close();
            }

        }

        private void label_MouseEnter(object sender, MouseEventArgs e)
        {
            this.label.Foreground = Brushes.Red;
        }

        private void label_MouseLeave(object sender, MouseEventArgs e)
        {
            this.label.Foreground = Brushes.White;
        }

    }
}
