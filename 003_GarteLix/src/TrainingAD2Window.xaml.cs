/*
 * Shows a banner window owned by the main window. Once it has loaded, it gathers the radio buttons
 * in buttonPanel and, if there are at least two, checks the next one every five seconds. Moving
 * the pointer onto a button checks it at once. A tick does nothing while the pointer is over the
 * checked button. The buy button opens a shop page and reports any launch error in a message box.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Threading;
using System.Diagnostics;

namespace GarteLix
{
    /// <summary>
    /// TrainingAD2Window.xaml 的交互逻辑
    /// </summary>
    public partial class TrainingAD2Window : ExtWindow
    {
        private List<RadioButton> radioButtons;

        private DispatcherTimer timer;

        public TrainingAD2Window()
        {
            InitializeComponent();
            Owner = Application.Current.MainWindow;
            this.Loaded += Banner_Loaded;
        }

        private void Banner_Loaded(object sender, RoutedEventArgs e)
        {
            // Only RadioButton children are kept, in panel order, and that order is the rotation
            // order.
            radioButtons = new List<RadioButton>();
            foreach (var v in buttonPanel.Children)
            {
                var r = v as RadioButton;
                if (r != null)
                {
                    radioButtons.Add(r);
                }
            }

            // With zero or one radio button no timer is created, so nothing rotates.
            if (radioButtons.Count > 1)
            {
                timer = new DispatcherTimer();
                timer.Interval = new TimeSpan(0, 0, 5);
                timer.Tick += Timer_Tick;
                timer.Start();
            }

        }


        private void Timer_Tick(object sender, EventArgs e)
        {

            // Starting at 0 means that if nothing is checked, the step below checks index 1. With
            // three buttons and index 2 checked, select becomes 3 and wraps to 0.
            int select = 0;

            for (int i = 0; i < radioButtons.Count; i++)
            {
                if (radioButtons[i].IsChecked == true)
                {
                    if (radioButtons[i].IsMouseOver)
                    {
                        // -1 marks that the pointer is over the checked button, so this tick
                        // leaves the selection alone.
                        select = -1;
                        break;
                    }

                    select = i;
                    break;
                }
            }

            if (select != -1)
            {
                select++;

                if (select == radioButtons.Count)
                {
                    select = 0;
                }
                radioButtons[select].IsChecked = true;
            }

        }

        private void RadioButton_MouseEnter(object sender, MouseEventArgs e)
        {
            RadioButton radioButton = sender as RadioButton;
            // Checking on hover is what lets the user take over from the timer.
            radioButton.IsChecked = true;
        }

        private void BtnBuy_Click(object sender, RoutedEventArgs e)
        {
            string ud = "http://shop.example/index.htm";

            try
            {
                Process.Start(ud);
            }
            catch (Exception ex)
            {
                // A failed launch shows only the exception message.
                MessageBox.Show(ex.Message);
            }

        }

    }
}
