/*
 * Manages one comparison task pane per Word window, and compares the open document with another
 * chosen .docx by exporting both as XBRL instances. Register must run first, because building a
 * pane reads the stored add-in and pane type. Two static dictionaries hold the pane for each
 * window and a remembered visible flag for each document. Update and IsShowingTaskPane read and
 * change them under syncObj, and the pane's visibility event writes back to the flag. Compare
 * picks a file, exports it in a hidden second Word instance, exports the open document, diffs the
 * two and hands the result to the pane's content control.
 */
using IxlaLix.ReportSystem.Common;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Tools;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using XBRLKernel;
using static XBRLKernel.XbrlComparer;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class CompareDocFunc
    {
        #region 定义属性和变量

        /// <summary>
        /// Lock taken by Update and IsShowingTaskPane around their reads and writes of the two
        /// dictionaries.
        /// </summary>
        private static object syncObj = new object();
        /// <summary>
        /// Keys are the window each pane reports after creation, and lookups compare them with ==
        /// against a document's ActiveWindow.
        /// </summary>
        private static Dictionary<Window, CustomTaskPane> taskPanes =
            new Dictionary<Window, CustomTaskPane>();
        /// <summary>
        /// Keys are proxies from WordHelper.DuplicateDocProxy, not the caller's reference, and
        /// every lookup is a linear == scan.
        /// </summary>
        private static Dictionary<Document, bool> taskPaneVisibleDic =
            new Dictionary<Document, bool>();
        private static WordAddinBase wordAddin;
        private static NetOffice.WordApi.Application wordApp;
        private static Type taskpaneType;

        #endregion


        /// <summary>
        /// Must run before any pane is built, since ConstructTaskPane reads wordAddin and
        /// taskpaneType.
        /// </summary>
        public static void Register(WordAddinBase addin, Type paneType)
        {
            wordAddin = addin;
            wordApp = addin.MyApplication.Application;
            taskpaneType = paneType;
        }

        /// <summary>
        /// Disposes only the stored application proxy; panes and both dictionaries stay as they
        /// are.
        /// </summary>
        public static void Unregister()
        {
            if (wordApp != null)
            {
                wordApp.Dispose();
            }
        }

        /// <summary>
        /// The flag is recorded first because UpdateDoc hides the pane when no dictionary entry
        /// matches the document.
        /// </summary>
        public static void Update(Document wordDoc, bool visible)
        {
            lock (syncObj)
            {
                UpdateDic(wordDoc, visible);
                UpdateDoc(wordDoc, visible);
            }
        }

        /// <summary>
        /// 获取某个文档的对比窗口是否显示
        /// </summary>
        public static bool IsShowingTaskPane(Document wordDoc)
        {
            lock (syncObj)
            {
                // Each == comparison sits in its own try, so a key whose document can no longer be
                // compared is skipped rather than ending the scan.
                foreach (var kp in taskPaneVisibleDic)
                {
                    try
                    {
                        if (kp.Key == wordDoc)
                        {
                            return kp.Value;
                        }
                    }
                    catch { }
                }
                // A document seen for the first time is stored as hidden, so later calls find an
                // entry.
                var newDoc = WordHelper.DuplicateDocProxy(wordDoc);
                taskPaneVisibleDic.Add(
                    newDoc,
                    false);

                return false;
            }
        }
        /// <summary>
        /// 记录某个文档的对比窗口是否显示
        /// </summary>
        private static void UpdateDic(Document wordDoc, bool visible)
        {
            bool existed = false;
            foreach (var kp in taskPaneVisibleDic)
            {
                try
                {
                    if (kp.Key == wordDoc)
                    {
                        // The loop breaks right after this assignment, so the enumerator is not
                        // advanced after the dictionary changes.
                        taskPaneVisibleDic[kp.Key] = visible;
                        existed = true;
                        break;
                    }
                }
                catch { }
            }
            // If nothing matched, including when every comparison threw, a fresh proxy is added
            // with the requested flag.
            if (!existed)
            {
                var newDoc = WordHelper.DuplicateDocProxy(
                    wordDoc);
                taskPaneVisibleDic.Add(
                    newDoc,
                    visible);
            }
        }

        private static void UpdateDoc(Document wordDoc, bool visible)
        {
            Document currentDoc = null;
            try
            {
                // currentDoc stays null when no key equals wordDoc or the search throws.
                currentDoc = taskPaneVisibleDic.Keys.FirstOrDefault(
                    k => k == wordDoc);
            }
            catch
            {
            }
            // The pane is fetched or created even for an unknown document, so the hide below has a
            // pane to act on.
            var taskPane = GetTaskPane(wordDoc);
            if (currentDoc == null)
            {
                taskPane.Visible = false;
                return;
            }


            // Visible is written only when it differs from the requested state.
            if (taskPane.Visible == visible)
            {
                return;
            }
            taskPane.Visible = visible;
        }

        private static CustomTaskPane GetTaskPane(Document wordDoc)
        {
            foreach (var kp in taskPanes)
            {
                try
                {
                    // Matching uses the document's current ActiveWindow, so which pane comes back
                    // depends on which of its windows is active.
                    if (kp.Key == wordDoc.ActiveWindow)
                    {
                        return kp.Value;
                    }
                }
                catch { }
            }
            // With no match, a new pane is built and stored under the window it reports.
            var pane = ConstructTaskPane();
            taskPanes.Add(
                pane.Window as Window,
                pane);
            return pane;
        }

        private static CustomTaskPane ConstructTaskPane()
        {
            // The pane info is made hidden, docked right with no dock restriction and given the
            // add-in as its argument before the factory builds the real pane.
            var taskPaneInfo = wordAddin.MyTaskPanes.Add(
                taskpaneType,
                "留抵退税项目-申报附表数据与XBRL校验差异");
            taskPaneInfo.Visible = false;
            taskPaneInfo.DockPosition = NetOffice.OfficeApi.Enums.MsoCTPDockPosition.msoCTPDockPositionRight;
            taskPaneInfo.Arguments = new object[] { wordAddin };
            taskPaneInfo.DockPositionRestrict = NetOffice.OfficeApi.Enums.MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNone;
            var taskPane = wordAddin.MyTaskPaneFactory
                .CreateCTP(taskPaneInfo.Type.FullName, "留抵退税项目-申报附表数据与XBRL校验差异")
                as CustomTaskPane;


            taskPane.Width = 400;
            // The built pane is attached to its info before AssignEvents and IsLoaded are set, and
            // then the handler is hooked so that each visibility change reaches
            // taskPaneVisibleDic.
            taskPaneInfo.Pane = taskPane;
            taskPaneInfo.AssignEvents();
            taskPaneInfo.IsLoaded = true;
            taskPane.VisibleStateChangeEvent += TaskPane_VisibleStateChangeEvent;

            return taskPaneInfo.Pane;
        }

        private static void TaskPane_VisibleStateChangeEvent(_CustomTaskPane CustomTaskPaneInst)
        {
            foreach (var kp in taskPanes)
            {
                // Only the stored entry whose pane raised the event is handled; the loop stops
                // after it either way.
                if (kp.Value == CustomTaskPaneInst)
                {
                    var win = CustomTaskPaneInst.Window;
                    // A null Window means the pane no longer has a window, so it is deleted and
                    // its entry dropped.
                    if (win == null)
                    {
                        // 对比窗口被删掉时，从dic里面删掉记录
                        kp.Value.Delete();
                        taskPanes.Remove(kp.Key);
                        // Returning right after Remove keeps the foreach from moving on over a
                        // changed dictionary.
                        return;
                    }

                    try
                    {
                        // The flag of the window's document takes the pane's current Visible and
                        // the ribbon is refreshed, so hiding the pane through Word itself shows up
                        // in IsShowingTaskPane.
                        var doc = kp.Key.Document;
                        foreach (var p2 in taskPaneVisibleDic)
                        {
                            if (p2.Key == doc)
                            {
                                taskPaneVisibleDic[p2.Key] = CustomTaskPaneInst.Visible;
                                break;
                            }
                        }
                        wordAddin.UpdateRibbon(doc);
                    }
                    catch
                    {
                        // If the window's document cannot be read or the update fails, the pane is
                        // deleted and forgotten.
                        kp.Value.Delete();
                        taskPanes.Remove(kp.Key);
                    }
                    break;
                }
            }
        }

        public static void Compare(Document wordDoc)
        {
            var sourceFileName = SelectTargetDoc();
            if (string.IsNullOrEmpty(sourceFileName))
            {
                // A cancelled dialog ends the comparison without any message.
                return;
            }

            // The using block disposes the Application proxy taken from the document.
            using (var app = wordDoc.Application)
            {
                try
                {
                    // Screen updating and the wait cursor are restored in finally, even on the
                    // early return or on an exception.
                    app.ScreenUpdating = false;
                    app.System.Cursor = WdCursorType.wdCursorWait;
                    var docCtx = DocumentContext.GetContext(wordDoc);
                    // Passing the open document's report code makes the export throw if the chosen
                    // file is of another report type, and the catch below shows that message.
                    var sourceXbrl = ExportTargetXbrl(
                        sourceFileName,
                        docCtx.ReportConfig.Code);
                    if (sourceXbrl == null)
                    {
                        MessageBox.Show(
                            "导出文件XBRL时出现错误，停止比较。");
                        return;
                    }

                    // Filled during export of the open document and passed to the pane together
                    // with the differences.
                    var ccFactMappings = new List<CCFactMapping>();
                    var targetXbrl = XbrlUtils.ExportXbrlInstance(
                        wordDoc,
                        true,
                        ccFactMappings);
                    // The open document's instance is the first argument and the chosen file's the
                    // second.
                    var diffs = XbrlComparer.Compare(
                        targetXbrl,
                        sourceXbrl);
                    ShowDiffs(diffs, wordDoc, ccFactMappings);
                }
                catch (Exception e)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(e);
                    MessageBox.Show(e.Message);
                }
                finally
                {
                    app.ScreenUpdating = true;
                    app.System.Cursor = WdCursorType.wdCursorNormal;
                }
            }
        }


        private static string SelectTargetDoc()
        {
            var ofd = new OpenFileDialog();
            ofd.AddExtension = true;
            ofd.DefaultExt = ".docx";
            ofd.CheckFileExists = true;
            ofd.Title = "请选择要对比的Word文档";
            ofd.Filter = "word文档(*.docx)|*.docx";
            // The dialog reopens after each warning until a file not held by another program is
            // picked; Cancel returns null.
            while (ofd.ShowDialog() == DialogResult.OK)
            {
                var filename = ofd.FileName;
                if (File.Exists(filename) &&
                    WinAPI.IsFileOpened(filename))
                {
                    MessageBox.Show(
                        "所选文件被其他程序打开，请关闭此文件后重新选择。",
                        "提示",
                        MessageBoxButtons.OK,
                        MessageBoxIcon.Warning);
                    continue;
                }
                else
                {
                    return ofd.FileName;
                }
            }

            return null;
        }

        private static XbrlInstance ExportTargetXbrl(
            string docFile, 
            string reportCode)
        {
            var tempFileName = Path.GetTempFileName();
            NetOffice.WordApi.Application wordApp = null;
            var COMAddinsToReconnect = new List<COMAddIn>();
            try
            {
                // The chosen file is opened in a separate hidden Word instance with alerts
                // switched off.
                wordApp = new NetOffice.WordApi.Application();
                wordApp.Visible = false;
                wordApp.DisplayAlerts = WdAlertLevel.wdAlertsNone;
                foreach (var fea in wordApp.COMAddIns)
                {
                    // Add-ins with either of these two ProgIds that are connected there are
                    // disconnected and listed so finally can reconnect them.
                    if (fea.ProgId == "IxlaLix.ReportSystem.WordAddin" ||
                        fea.ProgId == "IxlaLix.ReportSystem.WordAddin.Zxgk")
                    {
                        try
                        {
                            if (fea.Connect)
                            {
                                fea.Connect = false;
                                COMAddinsToReconnect.Add(fea);
                            }
                        }
                        catch (Exception e)
                        {
                            MessageBox.Show(e.Message);
                        }
                    }
                }
                var doc = wordApp.Documents.Open(docFile);
                var ctx = DocumentContext.GetContext(doc);
                // The code check runs only when the opened document has a report config; a
                // document without one is exported unchecked.
                if (ctx.ReportConfig != null)
                {
                    if (ctx.ReportConfig.Code != reportCode)
                    {
                        throw new Exception("所选文档与当前报送文档类型不一致，请重新选择。");
                    }
                }
                // This export passes false and no mapping list, unlike the export of the open
                // document.
                var retObj = XbrlUtils.ExportXbrlInstance(doc,
                    false, null);
                // Closed without saving, before the instance is quit in finally.
                doc.Close(false);
                return retObj;
            }
            catch (Exception e)
            {
                throw e;
            }
            finally
            {
                // Add-ins are reconnected before Quit without saving; each reconnect failure is
                // ignored and other cleanup errors are only logged.
                if (wordApp != null)
                {
                    try
                    {
                        foreach (var fea in COMAddinsToReconnect)
                        {
                            try
                            {
                                fea.Connect = true;
                            }
                            catch { }
                        }

                        wordApp.Quit(false);
                        wordApp.Dispose();
                    }
                    catch (Exception e)
                    {
                        LogHelperLocator.LogHelper.LogErrMsg(e);
                    }
                }
            }
        }


        private static void ShowDiffs(
            XbrlDifferences diffs, 
            Document wordDoc,
            List<CCFactMapping> ccIdFactMappings)
        {
            // Update shows the pane and records it as visible before the diffs are handed over.
            Update(wordDoc, true);
            var taskPane = GetTaskPane(wordDoc);
            // The content control is called through dynamic, so a failure inside it or a missing
            // ShowDiffs member is caught and ignored.
            dynamic cc = taskPane.ContentControl;
            try
            {
                cc.ShowDiffs(diffs, wordDoc, ccIdFactMappings);
            }
            catch
            {
            }
        }
    }
}
