/*
 * Code-behind for a WPF dialog that builds a financial indicator workbook from the Word document's
 * XBRL data. The user may pick a previous year's report and, with the Flag checkbox, an existing
 * workbook to refill. Starting the calculation copies the formula file into a folder under the
 * user's Documents folder, runs FinancialIndicatorCalculator over that copy with the current and
 * optional previous XBRL instances, and opens the result. In refill mode the picked workbook is
 * first moved aside to a timestamped backup, the formula file takes its place, and UpdataExcel
 * copies the cells behind matching defined names from the backup into the new file. NewOldValue
 * holds one such pair of references.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;
using XBRLKernel;
using Word = NetOffice.WordApi;
using DocumentFormat.OpenXml.Spreadsheet;
using DocumentFormat.OpenXml;
using DocumentFormat.OpenXml.Packaging;
using IxlaLix.ReportSystem.Common;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// DlgFinancialIndicatorCal.xaml 的交互逻辑
    /// </summary>
    public partial class DlgFinancialIndicatorCal : Window
    {
        /// <summary>
        /// Document whose XBRL data is exported; left null when the parameterless constructor is
        /// used.
        /// </summary>
        Word.Document wordDoc;

        /// <summary>
        /// Filled by UpdataExcel with one pair per defined name found in both workbooks; it is not
        /// cleared between calls.
        /// </summary>
        List<NewOldValue> newOldValueList = new List<NewOldValue>();

        public DlgFinancialIndicatorCal()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Chains to the parameterless constructor so the XAML controls exist before the document
        /// is stored.
        /// </summary>
        public DlgFinancialIndicatorCal(Word.Document wordDoc)
            : this()
        {
            this.wordDoc = wordDoc;
        }

        /// <summary>
        /// The chosen path is only read when the calculation starts, and is ignored if the file no
        /// longer exists then.
        /// </summary>
        private void BtnSelectLastYearReport_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "财务指标表格(*.xml,*.xlsx)|*.xml;*.xlsx";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                TbxLastYearReport.Text = openFileDialog.FileName;
            }
        }
    
        /// <summary>
        /// Both branches find the formula file under the program's CXBRL folder, export the current
        /// XBRL instance from the document and, if a previous report path exists, load it; a load
        /// failure shows its message and returns before any file is written.
        /// </summary>
        private void BtnStartCal_Click(object sender, RoutedEventArgs e)
        {
            if ((bool)Flag.IsChecked)
            {
                #region 是否填补空格
                // Refill mode needs the target workbook path before anything else runs.
                if (string.IsNullOrEmpty(FlagFile.Text))
                {
                    System.Windows.MessageBox.Show("请选择需要填补数据的财务指标表！");
                    return;
                }
                try
                {
                    string filePath = Path.Combine(ApplicationHelper.GetProgramLocation(), "CXBRL", "财务指标与公式.xml");
                    if (File.Exists(filePath) == false)
                    {
                        System.Windows.MessageBox.Show("计算公式文件未找到！");
                        return;
                    }
                    var context = IxlaLix.ReportSystem.WordAddinCommon.DocumentContext.GetContext(wordDoc);
                    XbrlInfo xbrlInfo = new XbrlInfo(wordDoc);
                    XbrlInstance currentXbrlInstance = XbrlUtils.ExportXbrlInstance(wordDoc, false, null);
                    XbrlInstance lastXbrlInstance = null;
                    if (string.IsNullOrEmpty(TbxLastYearReport.Text) == false && File.Exists(TbxLastYearReport.Text))
                    {
                        try
                        {
                            lastXbrlInstance = new XbrlInstance(TbxLastYearReport.Text);
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show(ex.Message);
                            return;
                        }
                    }
                    // Output folder under the Personal (Documents) folder, created on first use.
                    string DesktopPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "//电子招标工具临时表格";
                    if (!Directory.Exists(DesktopPath))
                    {
                        Directory.CreateDirectory(DesktopPath);
                    }
                    // The backup name is the picked file's name plus a fixed suffix and a
                    // yyyyMMddHHmmss timestamp, so runs at least one second apart get different
                    // names.
                    string newpath = Path.Combine(DesktopPath, Path.GetFileNameWithoutExtension(FlagFile.Text) + "-补充数据" + DateTime.Now.ToString("yyyyMMddHHmmss") + ".xlsx");
                    // Order matters: the user's workbook is copied to the backup and deleted, then
                    // the formula file is copied to the freed path, because File.Copy throws when
                    // the target exists; the result keeps the name the user chose while the old
                    // data stays in the backup.
                    File.Copy(FlagFile.Text, newpath);
                    File.Delete(FlagFile.Text);
                    string copyFilePath = FlagFile.Text;
                    File.Copy(filePath, copyFilePath);
                    // The calculator writes fresh values into the new file first; UpdataExcel then
                    // overwrites the named cells with the backup's values.
                    FinancialIndicatorCalculator calc = new FinancialIndicatorCalculator(copyFilePath, xbrlInfo.ReportYear, currentXbrlInstance, lastXbrlInstance);
                    calc.Calculate();
                    UpdataExcel(newpath, copyFilePath);
                    // Opens the result with the shell's default handler for its extension.
                    Process.Start(copyFilePath);
                    Close();
                }
                catch(Exception ex)
                {
                    // Any failure, including a workbook still open elsewhere, is logged and
                    // reported with the same single message.
                    IxlaLix.ReportSystem.WordAddinCommon.LogHelperLocator.LogHelper.LogErrMsg(ex);
                    System.Windows.MessageBox.Show("计算公式文件存储失败，请关闭已打开表格！");
                }

                #endregion
            }
            else
            {
                #region 是否填补空格
                try
                {
                    string filePath = Path.Combine(ApplicationHelper.GetProgramLocation(), "CXBRL", "财务指标与公式.xml");
                    if (File.Exists(filePath) == false)
                    {
                        System.Windows.MessageBox.Show("计算公式文件未找到！");
                        return;
                    }
                    var context = IxlaLix.ReportSystem.WordAddinCommon.DocumentContext.GetContext(wordDoc);
                    string tempPath = Path.GetTempFileName();
                    XbrlInfo xbrlInfo = new XbrlInfo(wordDoc);
                    XbrlInstance currentXbrlInstance = XbrlUtils.ExportXbrlInstance(wordDoc, false, null);
                    XbrlInstance lastXbrlInstance = null;
                    if (string.IsNullOrEmpty(TbxLastYearReport.Text) == false && File.Exists(TbxLastYearReport.Text))
                    {
                        try
                        {
                            lastXbrlInstance = new XbrlInstance(TbxLastYearReport.Text);
                        }
                        catch (Exception ex)
                        {
                            System.Windows.MessageBox.Show(ex.Message);
                            return;
                        }
                    }
                    string DesktopPath = Environment.GetFolderPath(System.Environment.SpecialFolder.Personal) + "//电子招标工具临时表格";
                    if (!Directory.Exists(DesktopPath))
                    {
                        Directory.CreateDirectory(DesktopPath);
                    }
                    // A new GUID in the name gives each run its own output file, so File.Copy does
                    // not meet an existing target.
                    string newpath = DesktopPath + "\\财务指标分析" + Guid.NewGuid().ToString() + ".xlsx";
                    File.Copy(filePath, newpath);
                    FinancialIndicatorCalculator calc = new FinancialIndicatorCalculator(newpath, xbrlInfo.ReportYear, currentXbrlInstance, lastXbrlInstance);
                    calc.Calculate();
                    Process.Start(newpath);
                    Close();
                }
                catch (Exception ex)
                {
                    IxlaLix.ReportSystem.WordAddinCommon.LogHelperLocator.LogHelper.LogErrMsg(ex);
                    System.Windows.MessageBox.Show("计算公式文件存储失败，请关闭已打开表格！");
                }
                #endregion
            }


        }


        /// <summary>
        /// Works in two phases: the Open XML SDK reads both workbooks' defined names and pairs the
        /// references of names equal after trimming; then Excel automation opens both files and,
        /// for each pair, copies the old range's Value into the new range. The streams are opened
        /// with FileShare.None and disposed before Excel opens the same files.
        /// </summary>
        private void UpdataExcel(string oldFIle, string newFile)
        {
            using (System.IO.FileStream oldFS = new System.IO.FileStream(oldFIle, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None))
            using (System.IO.FileStream newFS = new System.IO.FileStream(newFile, System.IO.FileMode.Open, System.IO.FileAccess.ReadWrite, System.IO.FileShare.None))
            {
                SpreadsheetDocument spreadSheetOld = SpreadsheetDocument.Open(oldFS, true);
                SpreadsheetDocument spreadSheetNew = SpreadsheetDocument.Open(newFS, true);
                DefinedNames oldNames = spreadSheetOld.WorkbookPart.Workbook.DefinedNames;
                DefinedNames newNames = spreadSheetNew.WorkbookPart.Workbook.DefinedNames;
                // Each new name is paired with the first old name of the same trimmed name; a name
                // present in only one workbook produces no pair.
                foreach (var x in newNames)
                {
                    DefinedName newName = x as DefinedName;
                    foreach (var y in oldNames)
                    {
                        DefinedName oldName = y as DefinedName;
                        if (newName.Name.ToString().Trim().Equals(oldName.Name.ToString().Trim()))
                        {
                            NewOldValue nov = new NewOldValue();
                            string newValue = newName.Text;
                            string oldValue = oldName.Text;
                            nov.NewValue = newValue;
                            nov.OldValue = oldValue;
                            newOldValueList.Add(nov);
                            break;
                        }
                    }
                }
            }
            #region 公式更改,因为公式对应值会改变,造成错误
            NetOffice.ExcelApi.Application eApp = new NetOffice.ExcelApi.Application();
            object unused = Type.Missing;
            NetOffice.ExcelApi.Workbook wbNew = null;
            NetOffice.ExcelApi.Workbook wbOld = null;
            try
            {
                wbNew = eApp.Workbooks.Open(newFile, unused, unused, unused, unused, unused, unused, unused, unused, unused, unused, unused, unused, unused, unused);
                wbOld = eApp.Workbooks.Open(oldFIle, unused, unused, unused, unused, unused, unused, unused, unused, unused, unused, unused, unused, unused, unused);
                foreach (NewOldValue item in newOldValueList)
                {
                    // Each pair is copied on its own, so a bad sheet or reference is only logged
                    // and the other pairs still run.
                    try
                    {
                        // A defined name's text is a reference such as Sheet1!$B$3: the part
                        // before '!' picks the sheet, and the part after, with dollar signs
                        // removed, gives B3 for Range.
                        NetOffice.ExcelApi.Worksheet newsheet = wbNew.Sheets[item.NewValue.Split('!')[0]] as NetOffice.ExcelApi.Worksheet;
                        NetOffice.ExcelApi.Worksheet oldsheet = wbOld.Sheets[item.OldValue.Split('!')[0]] as NetOffice.ExcelApi.Worksheet;
                        newsheet.Range(item.NewValue.Split('!')[1].Replace("$", "")).Value = oldsheet.Range(item.OldValue.Split('!')[1].Replace("$", "")).Value;
                    }
                    catch (Exception ex)
                    {
                        LogHelperLocator.LogHelper.LogErrMsg(ex);
                    }
                }
            }
            catch (Exception ex)
            {
                // Failures while opening either workbook are logged and rethrown to the caller's
                // handler after the finally block shuts Excel down.
                LogHelperLocator.LogHelper.LogErrMsg(ex);
                throw;
            }
            finally
            {
                // Both workbooks are closed with changes saved, Excel is quit, and a forced
                // collection with a finalizer wait runs to release the remaining COM references.
                if (wbNew != null)
                {
                    wbNew.Close(true, unused, unused);
                    wbNew = null;
                }
                if (wbOld != null)
                {
                    wbOld.Close(true, unused, unused);
                    wbOld = null;
                }
                if (eApp != null)
                {
                    eApp.Quit();
                    eApp = null;
                }
                System.GC.Collect();
                System.GC.WaitForPendingFinalizers();
            }
            #endregion  
        }
        /// <summary>
        /// Shows the target-file box and its picker only while refill mode is checked.
        /// </summary>
        private void Flag_Click(object sender, RoutedEventArgs e)
        {
            if ((bool)Flag.IsChecked)
            {
                FlagFile.Visibility = System.Windows.Visibility.Visible;
                FlagSelect.Visibility = System.Windows.Visibility.Visible;
            }
            else
            {
                FlagFile.Visibility = System.Windows.Visibility.Collapsed;
                FlagSelect.Visibility = System.Windows.Visibility.Collapsed;
            }
        }
        /// <summary>
        /// Only .xlsx is offered here because UpdataExcel opens this file as a spreadsheet package.
        /// </summary>
        private void FlagSelect_Click(object sender, RoutedEventArgs e)
        {
            OpenFileDialog openFileDialog = new OpenFileDialog();
            openFileDialog.Filter = "财务指标表格(*.xlsx)|*.xlsx;";
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FlagFile.Text = openFileDialog.FileName;
            }
        }
    }
    /// <summary>
    /// Holds the reference text of one defined name in the new workbook and of the same name in the
    /// old one, both in sheet!cell form as UpdataExcel splits them.
    /// </summary>
    public class NewOldValue
    {
        /// <summary>
        /// 新值
        /// </summary>
        private string _NewValue;

        public string NewValue
        {
            get { return _NewValue; }
            set { _NewValue = value; }
        }
        /// <summary>
        /// 旧值
        /// </summary>
        private string _OldValue;

        public string OldValue
        {
            get { return _OldValue; }
            set { _OldValue = value; }
        }
    }
}
