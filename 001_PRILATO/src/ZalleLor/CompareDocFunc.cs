/*
 * Compares the open Word report with another report file the user picks, and shows the differences
 * in a custom task pane kept for each Word window. Register must run first so that wordAddin and
 * wordApp are set. Compare opens the target in a hidden second Word instance, exports both
 * documents to XBRL instances, compares them with XbrlComparer and passes the result to the pane's
 * content control. Pane visibility is remembered per document in taskPaneVisibleDic, and panes are
 * cached per window in taskPanes. Update, IsShowingTaskPane and the pane's visibility event keep
 * these two maps in step.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRILATO.Common.WordAddin;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using NetOffice.OfficeApi;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Logger;
using NetOffice.OfficeApi.Tools;
using System.Windows.Forms;
using System.IO;
using XBRLKernel.XbrlComparer;
using System.Runtime.CompilerServices;
using IxlaLix.ReportSystem.WordAddinCommon;
using XBRLKernel;
using NetOffice.OfficeApi.Enums;
using Application = NetOffice.WordApi.Application;

namespace ZalleLor
{
    public class CompareDocFunc
    {
        /// <summary>
        /// Update and IsShowingTaskPane take this lock; the private helpers and the visibility
        /// event handler run without it.
        /// </summary>
        private static object syncObj = new object();

        /// <summary>
        /// Maps each Word window to the pane created for it. Lookups compare keys with == in a
        /// loop, and an entry is removed when its pane is closed or its window can no longer be
        /// read.
        /// </summary>
        private static Dictionary<Window, CustomTaskPane> taskPanes =
            new Dictionary<Window, CustomTaskPane>();
        //因代理问题，不能作为键值
        private static Dictionary<Document, bool> taskPaneVisibleDic =
            new Dictionary<Document, bool>();
        private static WordAddinBase wordAddin;
        private static Application wordApp;
        private static Type taskpaneType;

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Register(WordAddinBase addin)
        {
            // Must run before any pane is built, because ConstructTaskPane reads wordAddin.
            wordAddin = addin;
            wordApp = addin.Application;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Unregister()
        {
            // Only the application proxy kept by Register is released; cached panes and document
            // keys stay in the maps.
            if (wordApp != null)
                wordApp.Dispose();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Update(Document wordDoc, bool visible)
        {
            lock (syncObj)
            {
                // The remembered state is written first, because UpdateDoc looks the document up
                // in taskPaneVisibleDic and hides the pane when no entry matches.
                UpdateDic(wordDoc, visible);
                UpdateDoc(wordDoc, visible);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static bool IsShowingTaskPane(Document wordDoc)
        {
            lock (syncObj)
            {
                // Keys are compared one by one with ==. A comparison that throws is skipped and
                // the scan goes on.
                foreach (var item in taskPaneVisibleDic)
                {
                    try
                    {
                        if (item.Key == wordDoc)
                        {
                            return (bool)item.Value;
                        }
                    }
                    catch { }
                }

                //以前该文档没有显示过， 添加进去
                var key = WordHelper.DuplicateDocProxy(wordDoc);
                // A document seen for the first time is stored as not showing, so later calls find
                // its entry in the loop and return its value.
                taskPaneVisibleDic.Add(key, false);
                return false;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateDic(Document wordDoc, bool visible)
        {
            // bFind records whether an existing entry took the new value. The loop breaks right
            // after the write, so enumeration does not continue over a dictionary that was just
            // changed.
            bool bFind = false;
            foreach (var item in taskPaneVisibleDic)
            {
                try
                {
                    if (item.Key == wordDoc)
                    {
                        taskPaneVisibleDic[item.Key] = visible;
                        bFind = true;
                        break;
                    }
                }
                catch { }
            }

            if (!bFind)
            {
                // An unmatched document gets a new entry keyed by the proxy from
                // WordHelper.DuplicateDocProxy rather than the caller's proxy.
                var key = WordHelper.DuplicateDocProxy(wordDoc);
                taskPaneVisibleDic.Add(key, visible);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void UpdateDoc(Document wordDoc, bool visible)
        {
            Document activeDoc = null;
            try
            {
                // If this search throws, activeDoc stays null and the document is treated as not
                // found.
                activeDoc = taskPaneVisibleDic.Keys.FirstOrDefault(k => k == wordDoc);
            }
            catch { }

            // The pane is fetched or created before the check, so even the hide path acts on the
            // pane of the document's active window.
            CustomTaskPane taskPane = GetTaskPane(wordDoc);
            if (activeDoc == null)
            {
                taskPane.Visible = false;
                return;
            }

            // The write is skipped when the pane is already in the wanted state.
            if (taskPane.Visible == visible)
                return;

            taskPane.Visible = visible;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static CustomTaskPane GetTaskPane(Document wordDoc)
        {
            // A cached pane is matched by the document's active window, so a document shown in a
            // window with no pane gets a new one.
            foreach (var item in taskPanes)
            {
                try
                {
                    if (item.Key == wordDoc.ActiveWindow)
                        return item.Value;
                }
                catch { }
            }

            // With no match, a new pane is built and cached under the window it reports.
            CustomTaskPane retCTP = ConstructTaskPane();
            taskPanes.Add(retCTP.Window as Window, retCTP);
            return retCTP;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static CustomTaskPane ConstructTaskPane()
        {
            TaskPaneInfo taskinfo = wordAddin.TaskPanes.Add(taskpaneType, Resources.taskpaneTitle);
            //设置Visible属性无用， 原因不明。 需赋值false， 仅为客户端生效
            taskinfo.Visible = false;
            taskinfo.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            taskinfo.Arguments = new object[] { wordAddin };
            taskinfo.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNone;

            // The pane is created by full type name through TaskPaneFactory and given a fixed
            // width of 400. It is then attached to taskinfo and marked loaded after its events are
            // assigned.
            CustomTaskPane ctp = wordAddin.TaskPaneFactory.CreateCTP(taskinfo.Type.FullName, Resources.taskpaneTitle) as CustomTaskPane;
            ctp.Width = 400;
            taskinfo.Pane = ctp;
            taskinfo.AssignEvents();
            taskinfo.IsLoaded = true;
            // Every pane built here reports visibility changes to
            // TaskPane_VisibleStateChangeEvent.
            ctp.VisibleStateChangeEvent += TaskPane_VisibleStateChangeEvent;

            return taskinfo.Pane;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void TaskPane_VisibleStateChangeEvent(_CustomTaskPane CustomTaskPaneInst)
        {
            // The proxy passed in by the event is disposed when the handler ends, whichever path
            // it leaves by.
            using (CustomTaskPaneInst)
            {
                foreach (var item in taskPanes)
                {
                    //根据有没有window， 找出匹配window的。 window == null时仅表示该任务面板已关闭
                    //不知什么原因， 在任务面板关闭时，其dock属性不能被设置。
                    //所以为关闭的任务面板创建对象时不能把dock设置为none。
                    //否则会导致异常弹出任务面板， 因为创建时默认把Visible设置为true
                    //建议一旦关闭， 就delete
                    if (item.Value == CustomTaskPaneInst)
                    {
                        var win = CustomTaskPaneInst.Window;
                        // A null window means the pane was closed. The pane is deleted and dropped
                        // from the cache, and the handler returns at once because taskPanes
                        // changed under the foreach.
                        if (win == null)
                        {
                            item.Value.Delete();
                            taskPanes.Remove(item.Key);
                            return;
                        }
                        try
                        {
                            //修改该doc对应的taskpane visible
                            Document activeDoc = item.Key.Document;
                            // The pane's new Visible value is copied to the entry for the window's
                            // document, so IsShowingTaskPane also reflects a pane the user opened
                            // or closed by hand.
                            foreach (var subitem in taskPaneVisibleDic)
                            {
                                if (subitem.Key == activeDoc)
                                {
                                    taskPaneVisibleDic[subitem.Key] = CustomTaskPaneInst.Visible;
                                    break;
                                }
                            }

                            // Invalidates the ribbon so its controls are redrawn after the state
                            // change.
                            wordAddin.RibbonUI.Invalidate();
                            //跳出循环
                            break;
                        }
                        catch
                        {
                            //异常情况处理
                            item.Value.Delete();
                            // If reading the document or its visibility fails, the pane is deleted
                            // and removed from the cache in the same way as a closed one.
                            taskPanes.Remove(item.Key);
                            break;
                        }
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Compare(Document wordDoc)
        {
            // A cancelled dialog yields null, and nothing else happens.
            string docFile = SelectTargetDoc();
            if (string.IsNullOrEmpty(docFile))
                return;

            // This local wordApp hides the static field and is disposed when the method leaves.
            using (Application wordApp = wordDoc.Application)
            {
                try
                {
                    // Screen updating stays off and the wait cursor stays on for the whole
                    // comparison. The finally block restores both, even on an error or the early
                    // return below.
                    wordApp.ScreenUpdating = false;
                    wordApp.System.Cursor = WdCursorType.wdCursorWait;

                    DocumentContext context = DocumentContext.GetContext(wordDoc);
                    // The target's report config code must match the current report's code, or the
                    // export throws.
                    XbrlInstance targetInstance = ExportTargetXbrl(docFile, context.ReportConfig.Code);
                    if (targetInstance == null)
                    {
                        MessageBox.Show("打开目标文档出错");
                        return;
                    }

                    List<CCFactMapping> ccIdFactMappings = new List<CCFactMapping>();
                    // The current document is exported with true and ccIdFactMappings, which the
                    // pane later uses to link differences to content controls. The target export
                    // passes false and null instead.
                    XbrlInstance currentInstance = XbrlUtils0.ExportXbrlInstance(wordDoc, true, ccIdFactMappings);

                    // The current instance is compared against the target in that order. ShowDiffs
                    // first makes the pane visible, then hands it the result.
                    XbrlDifferences diffs = XbrlComparer.Compare(currentInstance, targetInstance);

                    ShowDiffs(diffs, wordDoc, ccIdFactMappings);

                }
                catch (Exception ex)
                {
                    // Any failure, including the type-mismatch exception from ExportTargetXbrl, is
                    // logged and shown in a message box.
                    LogHelper.LogErrMsg(ex);
                    MessageBox.Show(ex.Message);
                }
                finally
                {
                    wordApp.ScreenUpdating = true;
                    wordApp.System.Cursor = WdCursorType.wdCursorNormal;
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string SelectTargetDoc()
        {
            // The dialog accepts .doc and .docx files, adds .doc when no extension is typed, and
            // requires the file to exist.
            OpenFileDialog diag = new OpenFileDialog();
            diag.AddExtension = true;
            diag.DefaultExt = ".doc";
            diag.CheckFileExists = true;
            diag.Title = "请选择待比对报表";
            diag.Filter = "报表文件(*.doc;*.docx)|*.doc;*.docx";
            // Loops until the user cancels or picks a file that is not already open. Picking an
            // open file shows a warning and reopens the dialog.
            while (true)
            {
                if (diag.ShowDialog() == DialogResult.OK)
                {
                    string targetDoc = diag.FileName;
                    if (File.Exists(targetDoc) && WinAPI.IsFileOpened(targetDoc))
                    {
                        MessageBox.Show("待打开（比对目标）报表正处于打开状态，请关闭后重试。", "提示",
                           MessageBoxButtons.OK, MessageBoxIcon.Warning);
                    }
                    else
                        return targetDoc;
                }
                else
                    return null;
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static XbrlInstance ExportTargetXbrl(string docFile, string reportCode)
        {
            string tempFile = Path.GetTempFileName();
            Application targetWordApp = null;
            List<COMAddIn> enabledAddIns = new List<COMAddIn>();
            try
            {
                // The target is opened in a new Word instance, hidden and with alerts off, apart
                // from the application running the add-in.
                targetWordApp = new Application();
                targetWordApp.Visible = false;
                targetWordApp.DisplayAlerts = WdAlertLevel.wdAlertsNone;
                //取消多余加载项
                foreach (COMAddIn addin in targetWordApp.COMAddIns)
                {
                    // Connected add-ins with either of these two ProgIds are disconnected in the
                    // new instance and recorded in enabledAddIns so that finally can reconnect
                    // them. A failure to disconnect one is shown, and the loop goes on.
                    if (addin.ProgId == "P4PWordAddin.WordAddin" ||
                        addin.ProgId == "DorvaVel_ReportAddin.ThisAddIn")
                    {
                        try
                        {
                            if (addin.Connect)
                            {
                                addin.Connect = false;
                                //因为addin中Connect设为false后COM对象就被自动Dispose了
                                //所以这里需要提前记录状态，以便于finally中恢复
                                enabledAddIns.Add(addin);
                            }
                        }
                        catch (Exception ex)
                        {
                            MessageBox.Show(ex.Message);
                        }
                    }
                }

                var targetWordDoc = targetWordApp.Documents.Open(docFile);
                var targetContext = DocumentContext.GetContext(targetWordDoc);
                // A target with no ReportConfig passes this check. A target whose Code differs
                // from reportCode aborts the comparison.
                if (targetContext.ReportConfig != null &&
                    targetContext.ReportConfig.Code != reportCode)
                {
                    throw new Exception("待打开（比对目标）报表类型和被比对报表类型不相同");
                }
                XbrlInstance targetWordInstance = XbrlUtils0.ExportXbrlInstance(targetWordDoc, false, null);

                // The target document is closed without saving once its instance has been
                // exported.
                targetWordDoc.Close(false);
                return targetWordInstance;
            }
            catch (Exception ex)
            {
                throw ex;
            }
            finally
            {
                //恢复加载项
                if (targetWordApp != null)
                {
                    // Add-ins are reconnected before the instance quits without saving. Each
                    // reconnect failure is ignored, and any other cleanup failure is only logged.
                    try
                    {
                        foreach (var enabledAddin in enabledAddIns)
                        {
                            try
                            {
                                enabledAddin.Connect = true;
                            }
                            catch { }
                        }
                        targetWordApp.Quit(false);
                        targetWordApp.Dispose();
                    }
                    catch (Exception ex)
                    {
                        LogHelper.LogErrMsg(ex);
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void ShowDiffs(XbrlDifferences diffs, Document wordDoc, List<CCFactMapping> ccIdFactMappings)
        {
            // Marks the document's pane as shown and displays it before the results are passed on.
            Update(wordDoc, true);
            CustomTaskPane cp = GetTaskPane(wordDoc);

            // The content control is called dynamically, and ComparePanel provides a matching
            // ShowDiffs. Any error from this call is swallowed.
            dynamic panel = cp.ContentControl;
            try
            {
                panel.ShowDiffs(diffs, wordDoc, ccIdFactMappings);
            }
            catch
            {
            }
        }
    }
}
