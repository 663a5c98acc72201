using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;

namespace GarteLix
{
    /// <summary>
    /// TemplateSelectionWindow.xaml 的交互逻辑
    /// </summary>
    public partial class TemplateSelectionWindow : Window
    {
        /// <summary>
        /// Without configs the combo box stays empty, and no owner is set.
        /// </summary>
        public TemplateSelectionWindow()
        {
            InitializeComponent();

        }

        /// <summary>
        /// Initializes a new instance of the <see cref="TemplateSelectionWindow"/> class.
        /// </summary>
        /// <param name="reportConfigs">The report configs.</param>
        public TemplateSelectionWindow(List<IxlaLix.ReportSystem.Common.ReportConfig> reportConfigs,string schemaRef = null)
        {
            InitializeComponent();
            this.Owner = Application.Current.MainWindow;
            // A null list leaves the combo box empty and skips preselection.
            if (reportConfigs == null)
                return;
            // Only configs with Visible == true are offered.
            CbxReports.ItemsSource = (from r in reportConfigs where r.Visible == true select r).ToList();
            if (!String.IsNullOrEmpty(schemaRef) && reportConfigs != null)
                CbxReports.SelectedItem = reportConfigs.FirstOrDefault(c => c.SchemaRef == schemaRef);
        }

        /// <summary>
        /// 取消按钮点击后的操作
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void BtnCancel_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = false;
            this.Close();
        }

        /// <summary>
        /// Handles the Click event of the BtnOk control.
        /// </summary>
        /// <param name="sender">The source of the event.</param>
        /// <param name="e">The <see cref="System.Windows.RoutedEventArgs"/> instance containing the event data.</param>
        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // Setting DialogResult makes ShowDialog return true. Read SelectedItem afterwards to
            // get the choice.
            this.DialogResult = true;
            this.Close();
        }

        /// <summary>
        /// Gets the selected item.用户最终选择的结果
        /// </summary>
        /// <value>The selected item.</value>
        public IxlaLix.ReportSystem.Common.ReportConfig SelectedItem
        {
            get
            {
                 // Null when nothing is selected.
                 return  CbxReports.SelectedItem as IxlaLix.ReportSystem.Common.ReportConfig;

            }
        }
    }
}
