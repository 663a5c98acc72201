/*
 * A WPF view model lets the user pick a visible regular report, an optional report-type item and a
 * .docx data document, then checks them and opens the report's Word template in a started Word
 * instance. Choosing a report refills the list of report-type items through the SelectedReport
 * setter. StartParse checks, in order, the selections, the file path, the file lock, the template
 * name and file, and the document's custom XML parts through CheckCleanDoc. It then sets VBOM
 * access, starts Word, records process ids and stores AppParas through ApplicationHelper. The
 * window given to the constructor owns every message box and is closed once the template document
 * is added and Word has a window.
 */
using System;
using System.Collections.Generic;
using System.Linq;

using IxlaLix.ReportSystem.Common;
using IxlaLix.ReportSystem.WordAddinCommon;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using System.IO;

namespace GarteLix
{
    /// <summary>
    /// 处理Word文档ViewModel
    /// </summary>
    public class ParseCleanDocViewModel : GalaSoft.MvvmLight.ViewModelBase
    {
        /// <summary>
        /// The owner window for all message boxes here, and the window StartParse closes after the
        /// template opens.
        /// </summary>
        private ParseCleanDoc view;
        /// <summary>
        /// 构造
        /// </summary>
        /// <param name="view"></param>
        public ParseCleanDocViewModel(ParseCleanDoc view)
        {
            this.view = view;

            // Init runs during construction, so the report list and both commands are already set
            // when the constructor returns.
            Init();
        }

        private void Init()
        {
            //获取常规报表中“显示”属性为true的报表
            AllReportConfigs = Configuration.GetAllRegularReportConfigs().Where(c => c.Visible).ToList();

            // Both commands take no parameter and have no can-execute check, so they can always
            // run and all validation happens inside StartParse.
            StartParseCommand = new RelayCommand(StartParse);
            SelectCleanDocFilePathCommand = new RelayCommand(SelectCleanDocFilePath);
        }

        private string cleanDocFilePath;
        public string CleanDocFilePath
        {
            get { return cleanDocFilePath; }
            set
            {
                // An equal value returns early so bindings get no extra change notice; an empty
                // path is still stored and is rejected later by StartParse.
                if (cleanDocFilePath == value)
                    return;

                cleanDocFilePath = value;

                this.RaisePropertyChanged(() => this.CleanDocFilePath);
            }
        }

        private List<ReportConfig> allReportConfigs;
        public List<ReportConfig> AllReportConfigs
        {
            get
            {
                return this.allReportConfigs;
            }
            set
            {
                // Unlike the other setters, this one raises a change notice even when the same
                // list is assigned again.
                this.allReportConfigs = value;
                this.RaisePropertyChanged(() => this.AllReportConfigs);
            }
        }

        private ReportConfig selectedReport;
        public ReportConfig SelectedReport
        {
            get { return selectedReport; }
            set
            {
                if (selectedReport == value)
                    return;

                selectedReport = value;
                this.RaisePropertyChanged(() => this.SelectedReport);

                // Picking a report refills FinacialStatements from its condition named 报表类型. For
                // example, a report with no Conditions, or with conditions but none by that name,
                // yields null, which lets StartParse skip the report-type check.
                if (selectedReport != null && selectedReport.Conditions != null)
                {
                    // If several conditions share the name, FirstOrDefault takes the first one.
                    IxlaLix.ReportSystem.Common.Condition c = selectedReport.Conditions.FirstOrDefault(c1 => c1.Name == "报表类型");
                    if (c != null)
                        FinacialStatements = c.Items;
                    else
                        FinacialStatements = null;
                }
                else
                    FinacialStatements = null;
            }
        }

        private List<ConditionItem> finacialStatements;
        public List<ConditionItem> FinacialStatements
        {
            get
            {
                return this.finacialStatements;
            }
            set
            {
                // Null here means the chosen report offers no report-type choice.
                this.finacialStatements = value;
                this.RaisePropertyChanged(() => this.FinacialStatements);
            }
        }

        private ConditionItem selectedFinacialStatement;
        public ConditionItem SelectedFinacialStatement
        {
            get { return selectedFinacialStatement; }
            set
            {
                if (selectedFinacialStatement == value)
                    return;

                // Its Value becomes AppParas.FinacialStatement when StartParse runs.
                selectedFinacialStatement = value;

                this.RaisePropertyChanged(() => this.SelectedFinacialStatement);
            }
        }

        public RelayCommand SelectCleanDocFilePathCommand { get; private set; }

        public RelayCommand StartParseCommand { get; private set; }

        #region command function

        private void SelectCleanDocFilePath()
        {
            System.Windows.Forms.OpenFileDialog openFileDialog = new System.Windows.Forms.OpenFileDialog();
            // The filter limits the dialog to .docx files, the format CheckCleanDoc opens as an
            // Open XML package.
            openFileDialog.Filter = "Word (*.docx) | *.docx";
            // Cancelling the dialog leaves the previous path unchanged.
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                CleanDocFilePath = openFileDialog.FileName;
            }
        }

        private void StartParse()
        {
            // The checks run in this order, and each failure shows one message and stops, so only
            // the first missing input is reported.
            if (SelectedReport == null)
            {
                MessageBox.Show(view, "请选择待解析的报表");
                return;
            }

            // A report-type choice is required only when the selected report offers at least one
            // item; with a null or empty FinacialStatements, a null choice passes.
            if (FinacialStatements != null && FinacialStatements.Count > 0
                && SelectedFinacialStatement == null)
            {
                MessageBox.Show(view, "请选择报表类型");
                return;
            }
            else if (string.IsNullOrEmpty(CleanDocFilePath))
            {
                MessageBox.Show(view, "请选择待解析数据的安全文档");
                return;
            }
            else if (!System.IO.File.Exists(CleanDocFilePath))
            {
                MessageBox.Show(view, "数据文档“源文档”不存在");
                return;
            }
            // When WinAPI.IsFileOpened returns true, the document is rejected before the template
            // check and CheckCleanDoc.
            if (WinAPI.IsFileOpened(CleanDocFilePath))
            {
                MessageBox.Show(view, $"文档“{CleanDocFilePath}”正在被其他应用程序占用，请关闭应用程序后再重试");
                return;
            }

            // This stays null when no report-type item is chosen, so AppParas carries null.
            String finacialStatement = null;
            if (SelectedFinacialStatement != null)
                finacialStatement = SelectedFinacialStatement.Value;


            // AppParas is built here but stored through ApplicationHelper.SetAppParas only after
            // Word starts, so any earlier return leaves it unstored.
            AppParas appParas = new AppParas() { OpType = OperationType.OnlyParseCleanDoc, FinacialStatement= finacialStatement, SubFilePath = CleanDocFilePath };
            string templateFile = SelectedReport.WordTemplateFileName;
            // A report with no template name is logged by its code, and the user sees the generic
            // start-failure message.
            if (string.IsNullOrEmpty(templateFile))
            {
                if (App.LogHelper != null)
                    App.LogHelper.LogWarnMsg("报表“{0}”对应的Word模板文件名为空", SelectedReport.Code);
                MessageBox.Show(view, "启动数据文档失败，数据文档中可能包含了内部数据或配置信息，请重新获取数据文档");
                return;
            }
            // The template path is the application base directory, then the
            // Const.Dir_WordTemplates folder, then templateFile.
            string wordTemplateFile = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, Const.Dir_WordTemplates, templateFile);
            if (!System.IO.File.Exists(wordTemplateFile))
            {
                if (App.LogHelper != null)
                    App.LogHelper.LogWarnMsg("报表“{0}”对应的Word模板文件“{1}“不存在", SelectedReport.Code, wordTemplateFile);
                MessageBox.Show(view, "启动数据文档失败，数据文档中可能包含了内部数据或配置信息，请重新获取数据文档");
                return;
            }
            // CheckCleanDoc shows its own message, so a false result only needs to return.
            if (!CheckCleanDoc(CleanDocFilePath))
            {
                return;
            }

            WinHelper.SetWordAccessVBOM();

            NetOffice.WordApi.Application wordApp = null;
            try
            {
                // A thrown exception and a null result are handled separately, but both log an
                // error and show the same message.
                wordApp = WordHelper.StartupWord(true);
            }
            catch (Exception ex)
            {
                if (App.LogHelper != null)
                    App.LogHelper.LogErrMsg(ex, "启动Wps Writer失败");
                MessageBox.Show(view, "启动数据文档失败，数据文档中可能包含了内部数据或配置信息，请重新获取数据文档", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }
            if (wordApp == null)
            {
                if (App.LogHelper != null)
                    App.LogHelper.LogErrMsg($"启动Wps Writer程序失败");
                MessageBox.Show(view, "启动数据文档失败，数据文档中可能包含了内部数据或配置信息，请重新获取数据文档", "提示", MessageBoxButton.OK, MessageBoxImage.Asterisk);
                return;
            }

            wordApp.Visible = true;
            //记录启动的Word Writer进程，防止关闭WPS云WPS Writer进程
            appParas.WordAppProcessIds = new List<int>();
            // The ids of all processes named wpswriter at this moment, taken after startup, are
            // stored in AppParas; the comment above gives the reason.
            System.Diagnostics.Process[] processes = System.Diagnostics.Process.GetProcessesByName("wpswriter");
            foreach (System.Diagnostics.Process process in processes)
            {
                appParas.WordAppProcessIds.Add(process.Id);
            }            

            ApplicationHelper.SetAppParas(appParas);

            // Maximising the Word window may throw; that failure is ignored so the document is
            // still added.
            try
            {
                wordApp.WindowState = NetOffice.WordApi.Enums.WdWindowState.wdWindowStateMaximize;
            }
            catch { }
            // The main window of this application is minimised before the template is added.
            Application.Current.MainWindow.WindowState = WindowState.Minimized;


            try
            {
                // Documents.Add creates a new document based on the template file rather than
                // opening the template file itself.
                wordApp.Documents.Add(wordTemplateFile);
                // The view is closed only when Word has at least one window; otherwise it stays
                // open and no message is shown.
                if (wordApp.Windows.Count >= 1)
                {
                    // The using block disposes the NetOffice window wrapper after activation.
                    using (NetOffice.WordApi.Window window = wordApp.ActiveWindow)
                    {
                        if (window != null)
                            window.Activate();
                    }

                    //关闭报表选择窗口
                    view.Close();
                }
            }
            catch (Exception ex)
            {
                // Failures while adding the document are logged at debug level only, with no
                // message to the user, and the view stays open.
                if (App.LogHelper != null)
                    App.LogHelper.LogDebugMsg(ex, "打开数据文档 - Exception");
            }
        }

        /// <summary>
        /// Reads the .docx as an Open XML package and returns true only when its custom XML allows
        /// parsing. An XbrlInfo part, if present, must have ReportCode ZCFZB or ZCFZB_ZS, and an
        /// XbrlMapping part, if present, must have no mappings. A document with neither part
        /// passes, and any exception shows the generic message and returns false.
        /// </summary>
        private bool CheckCleanDoc(string file)
        {
            XbrlInfo xbrlInfo = null;
            XbrlMapping xbrlMapping = null;
            string xbrlInfoXml = null;
            string xbrlMappingXml = null;
            // FileShare.ReadWrite lets the open succeed while another handle has write access;
            // read access matches Open(fs, false).
            using (System.IO.FileStream fs = new System.IO.FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                try
                {
                    DocumentFormat.OpenXml.Packaging.WordprocessingDocument wordprocessingDocument = DocumentFormat.OpenXml.Packaging.WordprocessingDocument.Open(fs, false);
                    List<DocumentFormat.OpenXml.Packaging.CustomXmlPart> xmlParts = wordprocessingDocument.MainDocumentPart.CustomXmlParts.ToList();
                    foreach (DocumentFormat.OpenXml.Packaging.CustomXmlPart part in xmlParts)
                    {
                        // Parts without a properties part have no schema references to check and
                        // are skipped.
                        if (part.CustomXmlPropertiesPart == null)
                            continue;
                        foreach (DocumentFormat.OpenXml.OpenXmlElement schReference in part.CustomXmlPropertiesPart.DataStoreItem.SchemaReferences)
                        {
                            if (!schReference.HasAttributes)
                                continue;
                            foreach (DocumentFormat.OpenXml.OpenXmlAttribute attr in schReference.GetAttributes())
                            {
                                // Only the uri attribute is compared with each class's
                                // SchemNamespace; if several parts match the same namespace, the
                                // last one read wins.
                                if (attr.LocalName == "uri")
                                {
                                    if (attr.Value == XbrlMapping.SchemNamespace)
                                    {
                                        System.IO.StreamReader sr1 = new System.IO.StreamReader(part.GetStream(), true);
                                        xbrlMappingXml = sr1.ReadToEnd();
                                    }
                                    else if (attr.Value == XbrlInfo.SchemNamespace)
                                    {
                                        System.IO.StreamReader sr1 = new System.IO.StreamReader(part.GetStream(), true);
                                        xbrlInfoXml = sr1.ReadToEnd();
                                    }
                                }
                            }
                        }
                    }
                    // Empty or absent XML leaves the object null, which skips that part's check
                    // below.
                    if (!string.IsNullOrEmpty(xbrlInfoXml))
                        xbrlInfo = new XbrlInfo(xbrlInfoXml);
                    if (!string.IsNullOrEmpty(xbrlMappingXml))
                        xbrlMapping = new XbrlMapping(xbrlMappingXml);

                    // For example, ReportCode ZCFZB passes, while any other code shows a message
                    // and returns false.
                    if (xbrlInfo != null && (xbrlInfo.ReportCode != "ZCFZB" && xbrlInfo.ReportCode != "ZCFZB_ZS"))
                    {
                        MessageBox.Show(view, "启动数据文档失败，数据源文件不是资产负债表数据文件，请打开对应报表的数据源文件后再重试");
                        return false;
                    }
                    // Even a single mapping entry rejects the document.
                    if (xbrlMapping != null && xbrlMapping.Mappings.Count > 0)
                    {
                        MessageBox.Show(view, "启动数据文档失败，数据源文件包含了映射关系，不能使用上传到国家税务总局的文档！请启用“非全息文档”查看数据文档");
                        return false;
                    }
                    return true;
                }
                catch (Exception)
                {
                    MessageBox.Show(view, "启动数据文档失败，数据文档中可能包含了内部数据或配置信息，请重新获取数据文档");
                }
            }
            // This is reached only when the catch above ran.
            return false;
        }

        #endregion
    }
}
