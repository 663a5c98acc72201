/*
 * Rotates a strip of banner ads by moving the checked state through the radio buttons in
 * buttonPanel. After the control loads, a 5-second timer checks the next visible radio button and
 * wraps at the end. Resting the mouse on a radio button for 500 ms checks that button. Any ADGrid
 * child that implements IStop can pause the rotation through its Stopped flag. Both timers exist
 * only when buttonPanel holds more than one radio button.
 */
using IxlaLix.ReportSystem.Common;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Threading;

namespace GarteLix
{
    /// <summary>
    /// Implemented by banner content that wants rotation paused; Banner skips a tick while any
    /// collected IStop reports Stopped.
    /// </summary>
    public interface IStop
    {
        bool Stopped { get; }
    }


    /// <summary>
    /// Banner.xaml 的交互逻辑
    /// </summary>
    public partial class Banner : UserControl
    {
        private enum StopWhen
        {
            MouseOverOnAD = 0,
            MouseOverOnADButton = 1,
        }

        /// <summary>
        /// Filled from buttonPanel on Loaded, in panel order; that order is the rotation order.
        /// </summary>
        private List<RadioButton> radioButtons;
        private List<UIElement> uiEles;
        /// <summary>
        /// ADGrid children that implement IStop, polled on every rotation tick.
        /// </summary>
        private List<IStop> iStops;
        private DispatcherTimer timer;
        /// <summary>
        /// One-shot hover delay whose Tag carries the radio button to check when it fires.
        /// </summary>
        private DispatcherTimer mouseEnterTimer;

        public Banner()
        {
            InitializeComponent();
            this.Loaded += Banner_Loaded;
            this.DataContext = GlobalContext.Instance;
            uiEles = new List<UIElement>();
            iStops = new List<IStop>();
        }


        void Banner_Loaded(object sender, RoutedEventArgs e)
        {
            radioButtons = new List<RadioButton>();
            foreach (var _r in this.buttonPanel.Children)
            {
                var rButton = _r as RadioButton;
                if (rButton != null)
                {
                    radioButtons.Add(rButton);
                }
            }
            // With zero or one radio button there is nothing to rotate, so neither timer is
            // created and mouseEnterTimer stays null.
            if (radioButtons.Count > 1)
            {
                timer = new DispatcherTimer();
                timer.Interval = new TimeSpan(0, 0, 5);
                timer.Tick += Timer_Tick;
                timer.Start();

                //针对Segmenter的鼠标切换Banner的设置.
                mouseEnterTimer = new DispatcherTimer();
                mouseEnterTimer.Interval = new TimeSpan(0, 0, 0, 0, 500);
                mouseEnterTimer.Tick += MouseEnterTimer_Tick;
            }
            foreach (var _i in ADGrid.Children)
            {
                var uiEle = _i as UIElement;
                if (uiEle != null)
                {
                    uiEles.Add(uiEle);
                }
                var stop = _i as IStop;
                if (stop != null)
                {
                    iStops.Add(stop);
                }
            }
        }

        private void MouseEnterTimer_Tick(object sender, EventArgs e)
        {
            // Stopped first so the timer fires once per hover rather than repeatedly.
            mouseEnterTimer.Stop();
            var radioButton = mouseEnterTimer.Tag as RadioButton;
            if (radioButton != null)
            {
                radioButton.IsChecked = true;
            }
        }

        private void Timer_Tick(object sender, EventArgs e)
        {
            // If any ad reports Stopped, this tick is skipped entirely and rotation resumes on a
            // later tick.
            if (iStops.Any(c => c.Stopped))
                return;
            int index = 0;
            for (int i = 0; i < radioButtons.Count; i++)
            {
                if (radioButtons[i].IsChecked == true)
                {
                    // Hovering the checked button sets index to -1, which skips the advance so the
                    // current banner stays.
                    if (radioButtons[i].IsMouseOver)
                    {
                        index = -1;
                        break;
                    }
                    index = i;
                    break;
                }
            }

            if (index != -1)
            {
                // Steps forward, wrapping and skipping hidden buttons; e.g. with 3 buttons, index
                // 2 checked and button 0 collapsed, index goes 3→0 (hidden) →1. If none is
                // checked, index starts at 0 so button 1 is chosen first.
                do
                {
                    index++;
                    if (index == radioButtons.Count)
                        index = 0;
                    if (radioButtons[index].Visibility == Visibility.Visible)
                    {
                        break;
                    }
                } while (true);
                radioButtons[index].IsChecked = true;
            }

        }

        private void RadioButton_MouseEnter(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The hovered button is stored for MouseEnterTimer_Tick, which checks it 500 ms later
            // unless MouseLeave stops the timer first.
            mouseEnterTimer.Tag = sender;
            mouseEnterTimer.Start();
        }

        private void RadioButton_MouseLeave(object sender, System.Windows.Input.MouseEventArgs e)
        {
            // The null check covers the case where Loaded created no timers.
            if (mouseEnterTimer != null)
                mouseEnterTimer.Stop();
        }
    }
}
