/*
 * A dialog that computes financial indicators for the Word document it is given and opens the
 * resulting spreadsheet. The constructor keeps the document, and the button handlers collect two
 * optional paths: a prior-year XBRL/XML report and an existing XLSX to update. On start, the
 * current year's XBRL instance is exported from the document and handed, with the optional inputs,
 * to FinancialIndicatorCalculator. The calculator returns the path of the workbook it wrote, which
 * is then opened.
 */
using PRILATO.Common.Utils;
using static PRILATO.Common.Utils.Logger;
using IxlaLix.ReportSystem.WordAddinCommon;
using Microsoft.Win32;
using System;
using System.IO;
using System.Windows;

namespace ZalleLor
{
    /// <summary>
    /// DlgFinancialIndicatorCal.xaml 的交互逻辑
    /// </summary>
    public partial class DlgFinancialIndicatorCal : Window
    {
        private NetOffice.WordApi.Document wordDoc;
        public DlgFinancialIndicatorCal()
        {
            InitializeComponent();
        }
        /// <summary>
        /// Chains to the parameterless constructor so InitializeComponent has created TxtPrompt
        /// before the prompt text may be replaced for report code "2000".
        /// </summary>
        public DlgFinancialIndicatorCal(NetOffice.WordApi.Document wordDoc):this()
        {
            this.wordDoc = wordDoc;
            XbrlInfo xbrlInfo = XbrlInfoHelper.GetXbrlInfo(wordDoc);
            if (xbrlInfo.ReportCode == "2000")
                TxtPrompt.Text = "此文档生成的财务指标分析为第一年度财务指标分析，如果需要生成上下年度财务指标分析报表，相应文件请参照模板进行填报指标数据。";
        }
        private void BtnSelectLastYearReport_Click(object sender, RoutedEventArgs e)
        {
            // Accepts either .xbrl or .xml; the chosen path is only stored in the text box and is
            // parsed when the calculation starts.
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            string exts = "XBRL文件(*.xbrl)|*.xbrl|XML文件(*.xml)|*.xml";
            ofd.Filter = exts;
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                TbxLastYearReport.Text = ofd.FileName;
            }
        }
        private void BtnStartCal_Click(object sender, RoutedEventArgs e)
        {
            bool updateToExistingXlsx = false;
            // IsChecked is a nullable bool, so an indeterminate check box counts as unchecked
            // here.
            if (ChbxUpdateToExistingXlsx.IsChecked == true)
                updateToExistingXlsx = true;

            if(updateToExistingXlsx && String.IsNullOrEmpty(TbxExistingXlsx.Text))
            {
                MessageBox.Show("请选择要更新更新数据的财务分析指标 XSLX 文件！");
                return;
            }

            // Checked only after the empty-path test, so WinAPI.IsFileOpened never receives an
            // empty path.
            if(updateToExistingXlsx && WinAPI.IsFileOpened(TbxExistingXlsx.Text))
            {
                MessageBox.Show("XSLX 文件已打开，请先关闭该文件！");
                return;
            }


            try
            {
                #region 解析本年度xbrl
                XbrlInfo xbrlInfo = XbrlInfoHelper.GetXbrlInfo(wordDoc);


                XBRLKernel.XbrlInstance currentYearXbrl = null;
                DocumentContext docContext = DocumentContext.GetContext(wordDoc);
                // Report documents export XBRL directly, while other documents go through their
                // DocumentInfo mapping; both branches yield the same XbrlInstance type.
                if (docContext.IsReport)
                    currentYearXbrl = XbrlUtils.ExportXbrlInstance(wordDoc, false, null);
                else
                {
                    GarteLix.Addin.DocumentInfo docInfo = GarteLix.Addin.DocumentInfo.Get(wordDoc);
                    currentYearXbrl = GarteLix.Addin.RibbonHandlers.ExportReport.Export(wordDoc, docInfo.Mapping, false, false, false, null, null);
                }
                #endregion

                #region 解析上年度xbrl


                XBRLKernel.XbrlInstance lastYearXbrl = null;

                // The prior-year report is optional: an empty or nonexistent path silently leaves
                // lastYearXbrl null instead of raising an error.
                if (!String.IsNullOrEmpty(TbxLastYearReport.Text) && File.Exists(TbxLastYearReport.Text))
                {
                    try
                    {
                        // A parse failure is only shown to the user and the dialog stays open;
                        // unlike the outer catch, nothing is logged.
                        lastYearXbrl = new XBRLKernel.XbrlInstance(TbxLastYearReport.Text);
                    }
                    catch (Exception ex)
                    {
                        MessageBox.Show(ex.Message);
                        return;
                    }
                }
                #endregion

                string xlsxForUpdate = null;
                // Stays null unless the update box is checked, even if TbxExistingXlsx still holds
                // a path from an earlier selection.
                if (updateToExistingXlsx)
                    xlsxForUpdate = TbxExistingXlsx.Text;

                FinancialIndicatorCalculator calculator = new FinancialIndicatorCalculator(xbrlInfo.ReportCode, xbrlInfo.ReportYear, currentYearXbrl, xlsxForUpdate, lastYearXbrl);
                var xlsxFile = calculator.Calculate();



                // Passes the returned workbook path to Process.Start to open it.
                System.Diagnostics.Process.Start(xlsxFile);

                // Reached only on success; any exception above leaves the dialog open so the user
                // can retry.
                Close();
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
                MessageBox.Show(string.Format("计算出现异常：{0}", ex.Message));
            }
        }

        /// <summary>
        /// Shows the path box and its select button only while updating an existing XLSX is
        /// requested.
        /// </summary>
        private void ChbxUpdateToExistingXlsx_Click(object sender, RoutedEventArgs e)
        {
            if (ChbxUpdateToExistingXlsx.IsChecked == true)
            {
                TbxExistingXlsx.Visibility = Visibility.Visible;
                FlagSelect.Visibility = Visibility.Visible;
            }
            else
            {
                TbxExistingXlsx.Visibility = Visibility.Collapsed;
                FlagSelect.Visibility = Visibility.Collapsed;
            }
        }

        private void SelectExistingXlsx_Click(object sender, RoutedEventArgs e)
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Filter = "XLSX文件(*.xlsx)|*.xlsx";
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                TbxExistingXlsx.Text = ofd.FileName;
            }
        }
    }
}
