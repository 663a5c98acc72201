/*
 * Exports a Word document to an XBRL instance, validates it, and shows the outcome in a task pane
 * for each window or in a message box. Register must run first, because it stores the add-in, the
 * Word application and the pane type in static fields that GetTaskPane and
 * ConstructVerifyDataControls later read. ExportAndValidate builds the instance, runs Validate,
 * prunes summation errors against the document's mapping table and then adds the repeated-item
 * check, and ShowValidationResult consumes its output. The static taskPanes list holds one pane
 * per Word window and is shared by every document. CheckVersion and SetVersion read and write a
 * template-version comment placed before an XBRL file's root element.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using NetOffice.OfficeApi.Tools;
using System.Windows.Forms;
using IxlaLix.ReportSystem.WordAddinCommon;

namespace IxlaLix.ReportSystem.WordAddinCommon {
    /// <summary>
    /// Word XBRL导出验证函数
    /// </summary>
    public class XbrlValidationFunc {

        /// <summary>
        /// Panes are found by comparing each pane's window with the document's active window; only
        /// GetTaskPane adds entries, and nothing in this class removes them.
        /// </summary>
        private static List<CustomTaskPane> taskPanes = new List<CustomTaskPane>();
        private static WordAddinBase wordAddin = null;
        private static NetOffice.WordApi.Application wordApp = null;
        private static Type taskpaneType = null;

        /// <summary>
        /// 注册应用程序上下文
        /// </summary>
        /// <param name="addin">加载项基类</param>
        /// <param name="paneType">自定义任务窗格用户控件的类型</param>
        public static void Register(WordAddinBase addin, Type paneType) {
            wordAddin = addin;
            wordApp = addin.MyApplication.Application;
            taskpaneType = paneType;
        }

        /// <summary>
        /// 注销应用程序上下文
        /// </summary>
        public static void Unregister() {
            // The Word application proxy captured by Register is disposed only while it is still
            // live, so a second call does nothing.
            if (wordApp != null && !wordApp.IsDisposed && !wordApp.IsCurrentlyDisposing) {
                wordApp.Dispose(true);
            }
        }

        /// <summary>
        ///  执行XBRL导出/验证
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="xbrlInstance"></param>
        /// <param name="validationResult"></param>
        public static void ExportAndValidate(NetOffice.WordApi.Document wordDoc, out XBRLKernel.XbrlInstance xbrlInstance, out ValidationResult validationResult) {
            // Both COM proxies are disposed on exit; the wait cursor, status text and disabled
            // ScreenUpdating are set first so Word shows a busy state and skips redraws during the
            // run.
            using (NetOffice.WordApi.Application app = wordDoc.Application) {
                using (NetOffice.WordApi.System system = wordDoc.Application.System) {
                    system.Cursor = WdCursorType.wdCursorWait;
                    app.StatusBar = "正在创建XBRL实例文档...";
                    app.ScreenUpdating = false;
                    try {
                        // The export runs before any check; if it or a later step throws, neither
                        // out value reaches the caller, and the finally block still restores the
                        // screen and cursor.
                        xbrlInstance = XbrlUtils.ExportXbrlInstance(wordDoc, true, null);

                        // 按自定义验证规则验证XBRL实例文档
                        XbrlCheck xbrlCheck = new XbrlCheck(wordDoc);
                        validationResult = Validate(xbrlInstance, xbrlCheck);

                        // 根据Mapping表过滤
                        FilterValidationResult(validationResult, new XbrlMapping(wordDoc));

                        // 重复项检查
                        validationResult.RepeatItems = GetRepeatCCItems(wordDoc);

                        app.StatusBar = "XBRL实例文档生成、校验完成！";
                    }
                    catch (Exception ex) {
                        throw ex;
                    }
                    finally {
                        // Restored in finally so a failed export does not leave Word with redraws
                        // off and a wait cursor; the status bar text is not reset here.
                        app.ScreenUpdating = true;
                        system.Cursor = WdCursorType.wdCursorNormal;
                    }
                }
            }
        }

        /// <summary>
        /// Every error that is not a summation error is kept; a summation error is removed when
        /// ProcessSummationErrorModel returns false, and that call also strips unmapped
        /// contributing items from the errors it keeps.
        /// </summary>
        private static void FilterValidationResult(ValidationResult validationResult, XbrlMapping xbrlMapping) {
            if (validationResult.AllErrors != null) {
                validationResult.AllErrors.RemoveAll(err => err is XBRLKernel.SummationError && !ProcessSummationErrorModel(err as XBRLKernel.SummationError, xbrlMapping));
            }
        }

        /// <summary>
        /// Returns true only if the summed concept with its context is in the mapping table and at
        /// least one contributing item is too. Example: a mapped total with items A, B and C, of
        /// which only B is mapped, leaves ContItems as [B] and returns true; with none mapped, the
        /// list is emptied and false is returned.
        /// </summary>
        private static bool ProcessSummationErrorModel(XBRLKernel.SummationError sumErr, XbrlMapping xbrlMapping) {
            if (!xbrlMapping.ItemMappings.Any(m => m.EleName == sumErr.SumConcept.Name && m.ContextId == sumErr.ContextRefName)) {
                return false;
            }

            // Unmapped items are gathered first and removed in a second loop, so the foreach over
            // ContItems never sees its own collection change.
            List<XBRLKernel.ContItem> tobeRemove = new List<XBRLKernel.ContItem>();
            foreach (XBRLKernel.ContItem ci in sumErr.ContItems) {
                if (!xbrlMapping.ItemMappings.Any(m => m.EleName == ci.Concept.Name && m.ContextId == ci.ContextRefName)) {
                    tobeRemove.Add(ci);
                }
            }
            foreach (XBRLKernel.ContItem rt in tobeRemove) {
                sumErr.ContItems.Remove(rt);
            }

            if (sumErr.ContItems.Count == 0) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 执行自动校验
        /// </summary>
        /// <param name="xbrlInstance"></param>
        /// <param name="xbrlCheck"></param>
        /// <returns></returns>
        private static ValidationResult Validate(XBRLKernel.XbrlInstance xbrlInstance, XbrlCheck xbrlCheck) {
            // The XBRL 2.1 calculation check, the extended checks built from the document's
            // XbrlCheck and the assertion check all run on the same instance, each filling one
            // list.
            ValidationResult validationResult = new ValidationResult();

            // XBRL 2.1规范验算
            validationResult.AllErrors = XBRLKernel.XbrlInstanceValidation.VerifyAll(xbrlInstance);

            // 扩展检查
            validationResult.AllExtErrors = ExtXbrlValidation.VerifyAllExt(xbrlInstance, xbrlCheck);

            // 自定义维度验算
            validationResult.AllAssertionResults = XBRLKernel.XbrlInstanceValidation.VerifyAssertions(xbrlInstance);

            // 非vip暂不检查 勾稽关系
            if (!UserVipTypeHelper.IsCurrentUserVip()) {
                // The removal happens after VerifyAllExt, so the checks still run; only their
                // EquationError entries are dropped, and other extended errors remain.
                validationResult.AllExtErrors.RemoveAll(err => err is EquationError);
            }

            return validationResult;
        }

        /// <summary>
        /// 根据校验结果弹出验证结果面板或提示信息
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="xbrlInstance"></param>
        /// <param name="validationResult"></param>
        /// <param name="taskpaneType"></param>
        /// <param name="wordHwnd"></param>
        /// <param name="showMessageBox">校验通过时，是否显示提示信息：true表示显示提示信息</param>
        public static void ShowValidationResult(Document wordDoc, XBRLKernel.XbrlInstance xbrlInstance, ValidationResult validationResult, Type taskpaneType, IntPtr wordHwnd, bool showMessageBox) {
            // A perfect result hides the pane on the document's active window, if there is one;
            // any other result fills and shows a pane, creating it when needed.
            if (validationResult.IsPerfect) {
                // 检查通过
                if (showMessageBox) {
                    WindowWrapper window = null;
                    // A zero handle leaves no Word window to own the box, so the overload without
                    // an owner is used instead.
                    if (wordHwnd != IntPtr.Zero) {
                        window = new WindowWrapper(wordHwnd);
                    }
                    if (window != null) {
                        MessageBox.Show(window, "校验通过！");
                    }
                    else {
                        MessageBox.Show("校验通过！");
                    }
                }
                // An exception from a pane whose window is gone is swallowed so the search goes
                // on; the method returns after hiding the first matching pane.
                foreach (CustomTaskPane pane in taskPanes) {
                    try {
                        using (Window taskPaneWindow = pane.Window as Window) {
                            if (taskPaneWindow == wordDoc.ActiveWindow) {
                                pane.Visible = false;
                                return;
                            }
                        }
                    }
                    catch {
                    }
                }
            }
            else {
                // 没通过  显示不通过列表
                CustomTaskPane pane = GetTaskPane(wordDoc);
                // A user control that does not implement IDataVerificationResultTaskPane cannot
                // take the data, so the pane is hidden instead.
                IDataVerificationResultTaskPane paneControl = pane.ContentControl as IDataVerificationResultTaskPane;
                if (paneControl != null) {
                    paneControl.SetData(xbrlInstance, validationResult, wordDoc);
                    // The width is set to 400 on every show, replacing the 600 set when the pane
                    // was created.
                    pane.Width = 400;
                    pane.Visible = true;
                }
                else {
                    pane.Visible = false;
                }
            }
        }

        /// <summary>
        /// Reports each mapped element that is bound to several content controls whose visible
        /// texts disagree, as one "element_context" string. It builds a lookup from mapping to
        /// control, lists controls hidden by rule options or suites, and lists controls inside rule
        /// groups. It then compares the first visible control's text with each later visible one.
        /// </summary>
        private static List<string> GetRepeatCCItems(Document wordDoc) {
            List<string> repeatItems = new List<string>();

            XbrlMapping map = new XbrlMapping(wordDoc);
            // Only keys with two or more mappings become candidates, since a single mapping cannot
            // disagree with itself.
            Dictionary<string, List<ItemMapping>> itemMappings = map.GetItemMappingDictionary(true);
            Dictionary<string, List<ItemMapping>> repeatMappingDic = new Dictionary<string, List<ItemMapping>>();
            foreach (KeyValuePair<string, List<ItemMapping>> pair in itemMappings) {
                if (pair.Value.Count > 1) {
                    repeatMappingDic.Add(pair.Key, pair.Value);
                }
            }

            Dictionary<Mapping, ContentControl> mappingDic = new Dictionary<Mapping, ContentControl>();
            foreach (ContentControl cc in WordHelper.GetAllContentControls(wordDoc)) {
                string cCID = null;
                // Reading ID can throw on some controls; such a control is skipped rather than
                // ending the scan.
                try {
                    cCID = cc.ID;
                }
                catch {

                }

                if (cCID != null) {
                    Mapping mapping = map.FindMappingByCC(cCID);
                    if (mapping != null) {
                        mappingDic.Add(mapping, cc);
                    }
                }
            }

            List<string> hiddenCCs = new List<string>();
            // If reading the rules fails, hiddenCCs keeps whatever was gathered so far and the
            // check goes on with it.
            try {
                XbrlRule rule = new XbrlRule(wordDoc);
                foreach (RulerOption option in rule.RulerOptions) {
                    // A Visible value of 0 marks an option as hidden, and then its own control and
                    // every unit control are left out of the comparison.
                    if (option.Visible == 0) {
                        hiddenCCs.Add(option.CC);
                        foreach (var unit in option.Units) {
                            hiddenCCs.Add(unit.CC);
                        }
                    }
                }
                foreach (RulerSuit suit in rule.RulerSuits) {
                    if (suit.Visible == 0) {
                        hiddenCCs.Add(suit.CC);
                    }
                }
            }
            catch {

            }

            List<string> wholeGroupCCs = new List<string>();
            try {
                Dictionary<string, ContentControl> contentControlDic = WordHelper.GetAllContentControlsDic(wordDoc);
                XbrlRule rule = new XbrlRule(wordDoc);
                foreach (RulerGroup group in rule.RulerGroups) {
                    wholeGroupCCs.Add(group.CC);
                    // Every control nested in the group's range is recorded too, so a repeated
                    // element anywhere inside a group is skipped below.
                    ContentControl cc = contentControlDic[group.CC];
                    using (Range range = cc.Range) {
                        foreach (ContentControl temp in range.ContentControls) {
                            wholeGroupCCs.Add(temp.ID);
                        }
                    }
                }
            }
            catch {

            }

            foreach (KeyValuePair<string, List<ItemMapping>> pair in repeatMappingDic) {
                List<ItemMapping> repeatMapping = pair.Value;
                try {
                    ContentControl cc;

                    // The first mapping stands for the whole set of repeats; if its control is
                    // missing from the document, the set is logged and skipped.
                    if (!mappingDic.TryGetValue(repeatMapping[0], out cc)) {
                        LogHelperLocator.LogHelper.LogErrMsg("导出后的Mapping表中的内容控件在Word文档中丢失【CCID:{0}", repeatMapping[0].CCid);
                        continue;
                    }
                    // Elements whose first control is a rule group or sits inside one are not
                    // compared.
                    if (wholeGroupCCs.FindAll(ccid => ccid == cc.ID).Count > 0) {
                        continue;
                    }

                    if (cc.Type == WdContentControlType.wdContentControlRichText) {
                        // 富文本型不用检测
                        continue;
                    }

                    string beginText = null;
                    if (!string.IsNullOrWhiteSpace(repeatMapping[0].TupleId)) {
                        // 在元组里的不用检测
                        continue;
                    }

                    // tempIndex follows the first control that is not hidden: while the leading
                    // controls are hidden, i and tempIndex move on together, so the first visible
                    // control supplies beginText and each later one is compared with it.
                    int tempIndex = 0;
                    for (int i = 0; i < repeatMapping.Count; i++) {
                        if (i == tempIndex) {
                            if (hiddenCCs.FindAll(ccid => ccid == mappingDic[repeatMapping[i]].ID).Count > 0) {
                                // 隐藏控件禁止检测
                                ++tempIndex;
                                continue;
                            }
                            if (mappingDic[repeatMapping[i]].Range.Font.Hidden != 0) {
                                ++tempIndex;
                                continue;
                            }
                            // Placeholder text, or text that is blank once every "x" is removed,
                            // counts as no value and is stored as null. Example: "xx" gives null,
                            // while "12" gives "12".
                            if (mappingDic[repeatMapping[i]].ShowingPlaceholderText || string.IsNullOrWhiteSpace(mappingDic[repeatMapping[i]].Range.Text.Replace("x", ""))) {
                                beginText = null;
                            }
                            else {
                                beginText = mappingDic[repeatMapping[i]].Range.Text;
                            }
                        }
                        else {
                            if (hiddenCCs.FindAll(ccid => ccid == mappingDic[repeatMapping[i]].ID).Count > 0) {
                                continue;
                            }
                            if (mappingDic[repeatMapping[i]].Range.Font.Hidden != 0) {
                                continue;
                            }
                            // When the first value is filled, any later text that differs exactly,
                            // with no trimming, marks the element. Example: "100" followed by "100
                            // " is reported.
                            if (beginText != null) {
                                if (beginText != mappingDic[repeatMapping[i]].Range.Text) {
                                    repeatItems.Add(repeatMapping[0].EleName + "_" + repeatMapping[0].ContextId);
                                    // One report per element is enough, so the loop stops at the
                                    // first mismatch.
                                    break;
                                }
                            }
                            else if (!mappingDic[repeatMapping[i]].ShowingPlaceholderText && !string.IsNullOrWhiteSpace(mappingDic[repeatMapping[i]].Range.Text.Replace("x", ""))) {
                                // An empty first value followed by a filled one is reported too;
                                // two empty values are not.
                                repeatItems.Add(repeatMapping[0].EleName + "_" + repeatMapping[0].ContextId);
                                break;
                            }
                        }
                    }
                }
                catch (Exception e) {
                    // An error on one element is logged with its key, and the scan moves on to the
                    // next element.
                    LogHelperLocator.LogHelper.LogErrMsg(e, "重复项检查出错【ccid:" + pair.Key + "】");
                }
            }

            return repeatItems;
        }

        /// <summary>
        /// Reuses the cached pane whose window matches the document's active window, skipping panes
        /// whose Window throws; otherwise it builds a pane from the stored add-in and pane type and
        /// caches it.
        /// </summary>
        private static CustomTaskPane GetTaskPane(Document wordDoc) {
            foreach (CustomTaskPane pane in taskPanes) {
                try {
                    using (Window taskPaneWindow = pane.Window as Window) {
                        if (taskPaneWindow == wordDoc.ActiveWindow) {
                            return pane;
                        }
                    }
                }
                catch {
                }
            }

            CustomTaskPane curPane = ConstructVerifyDataControls(wordAddin, taskpaneType, wordDoc);
            taskPanes.Add(curPane);

            return curPane;
        }

        private static CustomTaskPane ConstructVerifyDataControls(WordAddinBase addin, Type taskpaneType, NetOffice.WordApi.Document wordDoc) {
            // The pane is registered hidden, 600 wide and docked on the right, and the add-in is
            // passed to it through Arguments.
            TaskPaneInfo taskPaneInfo = addin.MyTaskPanes.Add(taskpaneType, "TaskPane|XBRL校验");
            taskPaneInfo.Width = 600;
            taskPaneInfo.Visible = false;
            taskPaneInfo.DockPosition = MsoCTPDockPosition.msoCTPDockPositionRight;
            taskPaneInfo.Arguments = new object[] { addin };
            taskPaneInfo.DockPositionRestrict = MsoCTPDockPositionRestrict.msoCTPDockPositionRestrictNone;

            // The pane is created on the document's active window, which is the window GetTaskPane
            // later compares against to find it.
            CustomTaskPane taskPane = addin.MyTaskPaneFactory.CreateCTP(taskPaneInfo.Type.FullName, taskPaneInfo.Title, wordDoc.ActiveWindow) as CustomTaskPane;
            taskPaneInfo.Pane = taskPane;
            taskPaneInfo.AssignEvents();
            taskPaneInfo.IsLoaded = true;
            // This handler lets a hidden pane release its data and deletes panes whose window has
            // closed.
            taskPane.VisibleStateChangeEvent += new CustomTaskPane_VisibleStateChangeEventHandler(pane_VisibleStateChange);
            return taskPaneInfo.Pane;
        }

        /// <summary>
        /// Runs on every visibility change: hiding calls Release on the control, and a null Window,
        /// or an exception while reading it, means the window is gone, so the pane is deleted.
        /// </summary>
        private static void pane_VisibleStateChange(_CustomTaskPane CustomTaskPaneInst) {
            // The proxy passed in by the event is disposed when the handler ends.
            using (CustomTaskPaneInst) {
                if (!CustomTaskPaneInst.Visible) {
                    IDataVerificationResultTaskPane paneControl = CustomTaskPaneInst.ContentControl as IDataVerificationResultTaskPane;
                    if (paneControl != null) {
                        paneControl.Release();
                    }
                }
                try {
                    //窗体已经被关闭,则面板删除
                    if (CustomTaskPaneInst.Window == null) {
                        CustomTaskPaneInst.Delete();
                    }
                }
                catch {
                    CustomTaskPaneInst.Delete();
                }
            }
        }

        /// <summary>
        /// Checks the template version an XBRL file carries (the "template version: X" comment that
        /// XbrlUtils.AddCommentsToXbrlInstance writes) against the program's template version.
        /// Where isVersionOk is set, the file's type needs no version check.
        /// </summary>
        public static VersionValidationResult CheckVersion(string xbrlFile, bool isVersionOk) {
            // Outcomes in order: Invalid when the XML fails to parse, Newest when isVersionOk is
            // set, and NeedSetVersion when no top-level comment starts with the prefix; otherwise
            // the file and program versions are compared.
            var doc = new System.Xml.XmlDocument();
            try {
                doc.Load(xbrlFile);
            }
            catch (System.Xml.XmlException) {
                return VersionValidationResult.Invalid;
            }
            if (isVersionOk) {
                return VersionValidationResult.Newest;
            }
            // Only comments directly under the document node are searched, the first one whose
            // trimmed text starts with the prefix is used, and the prefix match is case-sensitive.
            var comment = doc.ChildNodes.OfType<System.Xml.XmlComment>().FirstOrDefault(c => c.Value.Trim().StartsWith(TemplateVersionPrefix));
            if (comment == null) {
                return VersionValidationResult.NeedSetVersion;
            }
            // Example: the comment " template version: 2.1.0 " trims to "template version: 2.1.0",
            // which yields "2.1.0".
            string fileVersion = comment.Value.Trim().Substring(TemplateVersionPrefix.Length).Trim();
            string programVersion = IxlaLix.ReportSystem.Common.Configuration.GetTemplateVersion();
            Version a, b;
            // Compares numerically when both strings parse as Version and by ordinal order
            // otherwise. Example: 1.10 against 1.9 compares 10 with 9 and gives HighVersion,
            // whereas ordinal order would put "1.10" first.
            int order = Version.TryParse(fileVersion, out a) && Version.TryParse(programVersion, out b) ? a.CompareTo(b) : string.CompareOrdinal(fileVersion, programVersion);
            return order < 0 ? VersionValidationResult.LowVersion : order > 0 ? VersionValidationResult.HighVersion : VersionValidationResult.Newest;
        }

        /// <summary>
        /// Writes the program's template version into an XBRL file that carries none.
        /// </summary>
        public static void SetVersion(string xbrlFile) {
            var doc = new System.Xml.XmlDocument();
            // Whitespace is kept so the saved file keeps its existing formatting and gains only
            // the new comment.
            doc.PreserveWhitespace = true;
            doc.Load(xbrlFile);
            // The comment goes just before the root element, which is where CheckVersion looks;
            // unlike CheckVersion, this method does not catch a load failure or check for an
            // existing comment.
            doc.InsertBefore(doc.CreateComment(TemplateVersionPrefix + " " + IxlaLix.ReportSystem.Common.Configuration.GetTemplateVersion()), doc.DocumentElement);
            doc.Save(xbrlFile);
        }

        /// <summary>
        /// Shared by CheckVersion and SetVersion; it ends in a colon, and SetVersion adds one space
        /// before the version.
        /// </summary>
        private const string TemplateVersionPrefix = "template version:";
    }
}
