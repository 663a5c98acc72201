/*
 * Code-behind for a page with XBRL import, validation and comparison actions. Import and
 * validation each pick one .xbrl file with a WinForms dialog, show a busy indicator, and run the
 * heavy work on a thread-pool task. OnTaskComplete then clears the indicator on the UI thread.
 * Validation first checks the version using the file name and CheckVersion. It then runs the
 * context, calculation-linkbase, invalid-item, configured-equation and unassigned-item checks on
 * the worker thread, and finally shows either a results window or a pass message.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;

namespace GarteLix
{
    /// <summary>
    /// XbrlPage.xaml 的交互逻辑
    /// </summary>
    public partial class XbrlPage : Page
    {
        public XbrlPage()
        {
            InitializeComponent();
        }

        private void BtnImportXbrl_OnClick()
        {
            // File.Exists returns false for the null path that a cancelled dialog yields, so
            // cancelling does nothing.
            var xbrlInstanceFileFullPath = SelectXbrlInstanceFileToImport();
            if (System.IO.File.Exists(xbrlInstanceFileFullPath))
            {
                busyIndicator.IsBusy = true;
                // OnTaskComplete clears the busy indicator. It is passed to ImportXbrl as its
                // callback and is also attached as the task's continuation.
                var task = Task.Factory.StartNew(() =>
                {
                    // ReSharper disable once AccessToModifiedClosure
                    XbrlImport.ImportXbrl(xbrlInstanceFileFullPath, OnTaskComplete);
                });

                task.ContinueWith(OnTaskComplete);
            }
        }

        private void OnTaskComplete(Task task)
        {
            OnTaskComplete();
        }

        private void OnTaskComplete()
        {
            // This is called from worker threads, so the busy flag is set through
            // Dispatcher.Invoke, which blocks until the UI thread has applied the change.
            Dispatcher.Invoke(new Action(() => { busyIndicator.IsBusy = false; }));
        }



        /// <summary>
        /// Only one existing .xbrl file can be chosen. Returns its full path on OK and null
        /// otherwise.
        /// </summary>
        private static string SelectXbrlInstanceFileToImport()
        {
            var openFileDialog = new System.Windows.Forms.OpenFileDialog();
            openFileDialog.Filter = "Xbrl文件 (*.xbrl)|*.xbrl";
            openFileDialog.Multiselect = false;
            openFileDialog.CheckFileExists = true;
            if (openFileDialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                return openFileDialog.FileName;
            return null;
        }

        private void BtnValidateXbrl_OnClick()
        {
            var xbrlInstanceFileFullPath = SelectXbrlInstanceFileToImport();

            if (string.IsNullOrWhiteSpace(xbrlInstanceFileFullPath))
                return;

            string xbrlType = "";
            var isVersionOk = true;

            try
            {
                // The type is the second underscore-separated part of the file name: for
                // X_616-A-1_rest.xbrl it is 616-A-1. A name with no underscore throws
                // IndexOutOfRangeException, which the catch turns into a message and a return.
                xbrlType = xbrlInstanceFileFullPath.Split('\\').Last().Split('_')[1];
               
                // Only the types 616-A-1 and 616-A-2 pass isVersionOk as true to CheckVersion.
                if (xbrlType == "616-A-1" || xbrlType == "616-A-2")
                {
                    isVersionOk = true;
                }
                else
                {
                    isVersionOk = false;
                }
            }
            catch
            {
                MessageBox.Show("未载入需验证的文件");
                return;
            }


            // Invalid, low or high versions stop here. NeedSetVersion asks the user, and on OK
            // writes a default version into the file with SetVersion; otherwise it stops.
            var versionValidationResult = IxlaLix.ReportSystem.WordAddinCommon.XbrlValidationFunc.CheckVersion(xbrlInstanceFileFullPath, isVersionOk);
            if (versionValidationResult == IxlaLix.ReportSystem.WordAddinCommon.VersionValidationResult.Invalid)
            {
                MessageBox.Show("Xbrl文件格式不正确！");
                return;
            }
            if (versionValidationResult == IxlaLix.ReportSystem.WordAddinCommon.VersionValidationResult.LowVersion ||
                versionValidationResult == IxlaLix.ReportSystem.WordAddinCommon.VersionValidationResult.HighVersion)
            {
                MessageBox.Show("导入对应版本的模板文件。", "模板版本不兼容");
                return;
            }
            if (versionValidationResult == IxlaLix.ReportSystem.WordAddinCommon.VersionValidationResult.NeedSetVersion)
            {
                if (MessageBox.Show("此模板没有版本信息，点“确定”将使用默认的版本。", "模板版本不兼容", MessageBoxButton.OKCancel) == MessageBoxResult.OK)
                {
                    IxlaLix.ReportSystem.WordAddinCommon.XbrlValidationFunc.SetVersion(xbrlInstanceFileFullPath);
                }
                else
                    return;
            }

            busyIndicator.IsBusy = true;
            // The type parsed above is passed on so that Validate can look up the matching
            // configuration.
            var task = Task.Factory.StartNew(() => Validate(xbrlInstanceFileFullPath, xbrlType));
            task.ContinueWith(OnTaskComplete);
        }

        private void Validate(string xbrlInstanceFileFullPath, string xbrlType)
        {
            // task_finished becomes true only when every check completes, and the finally block
            // reports results only in that case. The early return for a missing config and the
            // catch block each clear the busy indicator and show their own message.
            var task_finished = false;
            XBRLKernel.XbrlInstance xbrlInstance = null;
            List<XBRLKernel.SummationItems> sumItems = null;
            List<IxlaLix.ReportSystem.WordAddinCommon.UnassignedItem> unassignedItems = null;
            List<IxlaLix.ReportSystem.WordAddinCommon.Equation> equationErrorResult = new List<IxlaLix.ReportSystem.WordAddinCommon.Equation>();
            List<XBRLKernel.Item> invalidItems = null;
            List<string[]> illegalItems = null;
            try
            {
                xbrlInstance = new XBRLKernel.XbrlInstance(xbrlInstanceFileFullPath);

                illegalItems = xbrlInstance.VerifyContextLegal();

                sumItems = xbrlInstance.VerifyWithCalculationLinkbase(); //加总验证

                invalidItems = xbrlInstance.GetAllInvalidItems();

                // The configuration is chosen by file type and by the location of the taxonomy's
                // first root schema. A null result means no formula set matches, and validation
                // ends before any equation check.
                var config = IxlaLix.ReportSystem.Common.Configuration.GetConfig(xbrlType, xbrlInstance.Taxonomy.RootSchemas.FirstOrDefault().Location.Location);
                if (config == null)
                {
                    OnTaskComplete();
                    MessageBox.Show("当前不存在与文件匹配的计算公式。");
                    return;
                }

                var xc = new IxlaLix.ReportSystem.WordAddinCommon.XbrlCheck();

                // Looks for 特性数据.txt under the program's check-data directory, in a folder named
                // after the config's Word template without its extension. When the file is absent,
                // nothing is imported into xc.
                var configFilePath = System.IO.Path.Combine(IxlaLix.ReportSystem.Common.ApplicationHelper.GetProgramLocation(), Macro.DefaultCheckDataDirectory, System.IO.Path.GetFileNameWithoutExtension(config.WordTemplateFileName), "特性数据.txt");
                if (System.IO.File.Exists(configFilePath))
                {
                    var xbrlName = xbrlInstanceFileFullPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).Last();
                    // The year is the first four characters of the file name's third
                    // underscore-separated part. If these parse as Y, the placeholders DataYear,
                    // PreviousOneYear, PreviousTwoYear and PreviousThreeYear become Y, Y-1, Y-2
                    // and Y-3 before the text goes to a temp file for ImportFromFile.
                    var dataYear = Convert.ToInt32(xbrlName.Split('_')[2].Remove(4));
                    var dataStr = System.IO.File.ReadAllText(configFilePath).Replace("DataYear", dataYear.ToString()).Replace("PreviousOneYear", (dataYear - 1).ToString()).Replace("PreviousTwoYear", (dataYear - 2).ToString()).Replace("PreviousThreeYear", (dataYear - 3).ToString());
                    var tempPath = System.IO.Path.GetTempFileName();
                    System.IO.File.WriteAllText(tempPath, dataStr);
                    xc.ImportFromFile(tempPath, null);
                }

                // Equation checks run only for users whose VipType is not 无会员 and whose ExpireDate
                // has not passed; otherwise equationErrorResult stays empty.
                if (GlobalContext.Instance.UserInfo.VipType != IxlaLix.ReportSystem.Common.VipType.无会员 && GlobalContext.Instance.UserInfo.ExpireDate >= DateTime.Now)
                {

                    // One Equation is reused for every expression by swapping its Statement. An
                    // unequal, effective expression is recorded as a new Equation built from that
                    // element, and an expression that throws is skipped.
                    var e = new IxlaLix.ReportSystem.WordAddinCommon.Equation(xbrlInstance, "");
                    foreach (IxlaLix.ReportSystem.WordAddinCommon.Expression item in xc.Expressions)
                    {
                        e.Statement = item.Element;
                        try
                        {
                            var re = e.IsEqual();

                            if (!re)
                            {
                                if (e.IsEffective)
                                {
                                    var result = new IxlaLix.ReportSystem.WordAddinCommon.Equation(xbrlInstance, item.Element);
                                    equationErrorResult.Add(result);
                                }
                            }
                        }
                        catch { }
                    }
                }


                unassignedItems = IxlaLix.ReportSystem.WordAddinCommon.XbrlChecker.GetUnAssignedItem(xc, xbrlInstance);

                task_finished = true;
            }
            catch (Exception ex)
            {

                IxlaLix.ReportSystem.WordAddinCommon.LogHelperLocator.LogHelper.LogErrMsg(ex, "Validate ");
                OnTaskComplete();
                MessageBox.Show("出错啦，请重试。错误信息：" + ex.Message);
            }
            finally
            {
                if (task_finished)
                {
                    // The null-conditional comparisons treat a null list as empty, because null >
                    // 0 is false. Any non-empty list opens the results window; otherwise a pass
                    // message is shown.
                    if (sumItems?.Count > 0 || unassignedItems?.Count > 0 || invalidItems?.Count > 0 ||
                        equationErrorResult?.Count > 0 || illegalItems?.Count > 0)
                    {
                        try
                        {
                            Dispatcher.Invoke(new Action(() =>
                            {
                                // The results window is built on the UI thread. The busy indicator
                                // is cleared before ShowDialog, which blocks until the window
                                // closes.
                                var r = new DataVerificationResult();
                                try
                                {
                                    r.SetData(xbrlInstance, sumItems, unassignedItems, invalidItems,
                                        equationErrorResult, illegalItems,
                                        xbrlInstanceFileFullPath.Split(new[] { '\\' }, StringSplitOptions.RemoveEmptyEntries).Last());
                                    r.WindowStartupLocation = WindowStartupLocation.CenterScreen;
                                    busyIndicator.IsBusy = false;
                                    r.ShowDialog();//加载对应的界面
                                }
                                catch
                                {
                                    OnTaskComplete();
                                    MessageBox.Show("数据验证失败。");
                                }
                            }));
                        }
                        catch (Exception ex)
                        {
                            IxlaLix.ReportSystem.WordAddinCommon.LogHelperLocator.LogHelper.LogErrMsg(new Exception("数据验证失败。错误信息：" + ex));
                        }
                    }
                    else
                    {
                        OnTaskComplete();
                        MessageBox.Show("数据校验通过。");
                    }
                }
            }
        }

        private void BtnCompareXbrl_OnClick()
        {
            // This handler and the next only open a window modally: CompareXbrlWindow here and
            // ComparePdfWindow below.
            var compareXbrl = new CompareXbrlWindow();
            compareXbrl.ShowDialog();
        }

        private void BtnValidatePDF_OnClick()
        {
            var compareXbrl = new ComparePdfWindow();
            compareXbrl.ShowDialog();
        }
    }
}
