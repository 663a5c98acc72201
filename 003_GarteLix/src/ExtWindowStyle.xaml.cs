/*
 * Picks an OS-dependent style dictionary when constructed and supplies event handlers for a custom
 * window template. Each handler finds its Window through the sender's TemplatedParent and casts it
 * to Window. The handlers therefore work only on elements inside that window's template. On load,
 * the window gets size limits and its eight PART_ resize rectangles are either wired to a
 * WindowResizer or shrunk to nothing; every later size change applies the limits again. The other
 * handlers cover dragging, closing, minimizing, toggling maximize, and dragging a maximized window
 * back to normal size.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Shapes;

namespace GarteLix
{
    public partial class ExtWindowStyle : ResourceDictionary
    {

        public ExtWindowStyle()
        {
            this.InitializeComponent();
            //根据操作系统版本判断
            var version = Environment.OSVersion;
            Version ver = version.Version;
            ResourceDictionary rdnew = new ResourceDictionary();
            // A major version of 5 or lower selects the XP file: 5.1 takes this branch, while 6.1
            // takes the else branch.
            if (ver.Major <= 5)
            {
                rdnew.Source = new System.Uri("ExtWindowStyleXP.xaml", System.UriKind.Relative);
                //是否窗口默认不显示标题
                var object1 = this["DefaultWindowStyle"];
                // Only the first setter on DefaultWindowStyle whose TargetName is bdTitle gets the
                // value false, because the loop breaks after it; nothing changes if the key is
                // absent or is not a Style.
                if (this.Contains("DefaultWindowStyle") && object1 != null)
                {
                    Style s = this["DefaultWindowStyle"] as Style;
                    if (s != null)
                    {
                        foreach (var setterBase in s.Setters)
                        {
                            Setter setter = setterBase as Setter;
                            if (setter != null && setter.TargetName == "bdTitle")
                            {
                                setter.Value = false;
                                break;
                            }
                        }
                    }
                }
            }
            else
            {
                rdnew.Source = new System.Uri("ExtWindowStyleOther.xaml", System.UriKind.Relative);
            }
            // WPF searches merged dictionaries after a dictionary's own entries, so keys defined
            // directly here win over same-named keys in the merged file.
            this.MergedDictionaries.Add(rdnew);
        }

        // 窗口移动  
        void MoveWindow(object sender, MouseButtonEventArgs e)
        {
            var window = (Window)((FrameworkElement)sender).TemplatedParent;
            // Double clicks are ignored here, so a double click does not start a drag; DragMove
            // runs only while the button is still pressed.
            if (e.ClickCount == 2)
                return;
            else if (e.ButtonState == MouseButtonState.Pressed)
                window.DragMove();
        }

        // 关闭窗口  
        void CloseWindow(object sender, RoutedEventArgs e)
        {
            var window = (Window)((FrameworkElement)sender).TemplatedParent;
            // Any exception from Close is swallowed, so the window simply stays open when closing
            // fails.
            try
            {
                window.Close();
            }
            catch (Exception)
            {
            }
        }

        // 最小化窗口  
        void MinimizeWindow(object sender, RoutedEventArgs e)
        {
            var window = (Window)((FrameworkElement)sender).TemplatedParent;
            window.WindowState = WindowState.Minimized;
        }

        // 最大化窗口  
        void MaximizeWindow(object sender, RoutedEventArgs e)
        {
            var window = (Window)((FrameworkElement)sender).TemplatedParent;
            if (window.WindowState == WindowState.Maximized)
                window.WindowState = WindowState.Normal;
            else
            {
                window.Focus();
                window.WindowState = WindowState.Maximized;
            }
        }
        /// <summary>
        /// Size changes reapply the maximum width and height, which follow the current work area.
        /// </summary>
        void OnWindowSizeChanged(object sender, SizeChangedEventArgs e)
        {
            var window = (Window)((FrameworkElement)sender).TemplatedParent;
            UpdateWindowConstraints(window);
        }

        void OnWindowLoaded(object sender, RoutedEventArgs e)
        {
            var window = (Window)((FrameworkElement)sender).TemplatedParent;
            // Set max width and height of the window to match border width
            UpdateWindowConstraints(window);

            // Add resizing support to the window only if the ResizeMode is set to CanResizeWithGrip. 
            if (window.ResizeMode == System.Windows.ResizeMode.CanResizeWithGrip)
            {
                // The resizer is given the window once, then each named template rectangle for its
                // edge or corner; the else branch instead sets edge rectangles to zero thickness
                // and corner rectangles to zero width and height.
                WindowResizer resizer = new WindowResizer(window);
                resizer.addResizerRight((Rectangle)window.Template.FindName("PART_Right_Resizer_Rect", window));
                resizer.addResizerLeft((Rectangle)window.Template.FindName("PART_Left_Resizer_Rect", window));
                resizer.addResizerUp((Rectangle)window.Template.FindName("PART_Top_Resizer_Rect", window));
                resizer.addResizerDown((Rectangle)window.Template.FindName("PART_Bottom_Resizer_Rect", window));
                resizer.addResizerLeftUp((Rectangle)window.Template.FindName("PART_Left_Up_Resizer_Rect", window));
                resizer.addResizerRightUp((Rectangle)window.Template.FindName("PART_Right_Up_Resizer_Rect", window));
                resizer.addResizerLeftDown((Rectangle)window.Template.FindName("PART_Left_Down_Resizer_Rect", window));
                resizer.addResizerRightDown((Rectangle)window.Template.FindName("PART_Right_Down_Resizer_Rect", window));
            }
            // otherwise fix the width and height of the resizing borders
            else
            {
                ((Rectangle)window.Template.FindName("PART_Right_Resizer_Rect", window)).Width = 0;
                ((Rectangle)window.Template.FindName("PART_Left_Resizer_Rect", window)).Width = 0;
                ((Rectangle)window.Template.FindName("PART_Top_Resizer_Rect", window)).Height = 0;
                ((Rectangle)window.Template.FindName("PART_Bottom_Resizer_Rect", window)).Height = 0;

                ((Rectangle)window.Template.FindName("PART_Left_Up_Resizer_Rect", window)).Width = 0;
                ((Rectangle)window.Template.FindName("PART_Right_Up_Resizer_Rect", window)).Width = 0;
                ((Rectangle)window.Template.FindName("PART_Left_Down_Resizer_Rect", window)).Width = 0;
                ((Rectangle)window.Template.FindName("PART_Right_Down_Resizer_Rect", window)).Width = 0;

                ((Rectangle)window.Template.FindName("PART_Left_Up_Resizer_Rect", window)).Height = 0;
                ((Rectangle)window.Template.FindName("PART_Right_Up_Resizer_Rect", window)).Height = 0;
                ((Rectangle)window.Template.FindName("PART_Left_Down_Resizer_Rect", window)).Height = 0;
                ((Rectangle)window.Template.FindName("PART_Right_Down_Resizer_Rect", window)).Height = 0;
            }
        }

        void OnBorderMouseMove(object sender, MouseEventArgs e)
        {
            var window = (Window)((FrameworkElement)sender).TemplatedParent;
            // Only a left-button drag on a maximized window is handled here; other moves over the
            // border are ignored.
            if (window != null && e.LeftButton == MouseButtonState.Pressed
                && window.WindowState == WindowState.Maximized)
            {
                //Find the original size and mouse position
                Size original_size = new Size(window.ActualWidth, window.ActualHeight);
                // RestoreBounds gives the size the window takes when it leaves the maximized
                // state, and the horizontal offset is scaled to that size.
                Size original_restore_size = window.RestoreBounds.Size;

                var original_pos = e.GetPosition(window);
                double original_left_prop = original_pos.X;
                double original_top_prop = e.GetPosition(window).Y;

                //Calculate the new position      
                double new_left_prop = (original_left_prop) / original_size.Width * original_restore_size.Width;
                double new_top_prop = original_top_prop;

                //Then restore the window and drag it so that we are now in the restored window
                window.WindowState = System.Windows.WindowState.Normal;
                // For example, a cursor at X=960 on a 1920-wide maximized window with a restore
                // width of 1000 gives new_left_prop 500, so Left becomes 460. The cursor then
                // stays at the middle of the restored window. Top becomes 0 because the vertical
                // offset is kept unchanged.
                window.Left = original_left_prop - new_left_prop;
                window.Top = original_top_prop - new_top_prop;
                window.DragMove();
            }
        }


        /// <summary>
        /// Allows two border widths beyond the work area, one per side: a 1040-high work area with
        /// a border width of 5 gives MaxHeight 1050. FindResource throws if WindowBorderWidth
        /// cannot be reached from the window, and the unboxing cast needs a GridLength value.
        /// </summary>
        private void UpdateWindowConstraints(Window window)
        {
            if (window != null)
            {
                // obtain the window border width from the Xaml resource
                GridLength borderWidth = (GridLength)window.FindResource("WindowBorderWidth");

                window.MaxHeight = SystemParameters.WorkArea.Height + (borderWidth.Value * 2);
                window.MaxWidth = SystemParameters.WorkArea.Width + (borderWidth.Value * 2);
            }
        }
    }
}
