/*
 * Exports a Word document to an XBRL instance, validates it and shows the outcome in a task pane.
 * ExportAndValidate runs the steps in order with screen updating off: export the instance, run the
 * kernel and extended validations, drop summation errors whose concepts and contexts are not
 * mapped in the document, and attach the mapped items whose several controls disagree in value.
 * ShowValidationResult then either hides the result pane or fills it. A visibility handler
 * releases the pane's data when the pane is hidden, and deletes the pane once its window is gone.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using PRILATO.Common.Utils;
using PRILATO.Common.Utils.Helper;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using PRILATO.Common.WordAddin.Helper;
using XBRLKernel;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using Range = NetOffice.WordApi.Range;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class XbrlValidationFunc
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ExportAndValidate(Document wordDoc, out XbrlInstance xbrlInstance, out ValidationResult validationResult)
        {
            // The Application and System proxies are disposed when this block ends, after the
            // finally below has already restored screen updating and the cursor.
            using (var appDoc = wordDoc.Application)
            using (var system = wordDoc.Application.System)
            {
                system.Cursor = WdCursorType.wdCursorWait;
                appDoc.StatusBar = "正在导出数据，请稍候...";
                // Stays off through export and validation; the finally block turns it back on even
                // when a step throws.
                appDoc.ScreenUpdating = false;
                try
                {
                    // 先导出实例
                    xbrlInstance = XbrlUtils0.ExportXbrlInstance(wordDoc, true, null);

                    // Built from the same document and used by the extended validation inside
                    // Validate.
                    XbrlCheck xbrlCheck = new XbrlCheck(wordDoc);
                    validationResult = Validate(xbrlInstance, xbrlCheck);

                    // Must come after Validate, because it trims the SummationError entries that
                    // Validate produced.
                    FilterValidationResult(validationResult, new XbrlMapping(wordDoc));

                    // The repeat check reads the document's controls directly, not the exported
                    // instance.
                    validationResult.RepeatItems = GetRepeatCCItems(wordDoc);


                    appDoc.StatusBar = "数据导出完毕，用时：XX秒";
                }
                catch (Exception ex)
                {
                    throw ex;
                }
                finally
                {
                    appDoc.ScreenUpdating = true;
                    system.Cursor = WdCursorType.wdCursorNormal;
                }
            }
        }

        #region 校验处理函数

        /// <summary>
        /// 过滤校验结果
        /// </summary>
        /// <param name="validationResult"></param>
        /// <param name="xbrlMapping"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void FilterValidationResult(ValidationResult validationResult, XbrlMapping xbrlMapping)
        {
            // Only SummationError entries in AllErrors can be removed; every other error type, and
            // all of AllExtErrors, pass through unchanged.
            if (validationResult.AllErrors != null)
            {
                // ProcessSummationErrorModel runs once for each summation error and may shrink its
                // ContItems even when the error is kept.
                validationResult.AllErrors.RemoveAll(err => (err is SummationError) && !ProcessSummationErrorModel(err as SummationError, xbrlMapping));
            }
        }

        /// <summary>
        /// 处理相加相等错误错误
        /// </summary>
        /// <param name="sumErr"></param>
        /// <param name="xbrlMapping"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static bool ProcessSummationErrorModel(SummationError sumErr, XbrlMapping xbrlMapping)
        {
            // 验证【合并计算模式】中相加等式的检查方式
            // 在【合并计算模式】模式中，有些Context在文档里面是找不到对应的使用数据，
            // 但是化报错误比对中又会使用这些错误的Context进行比对，不希望这些"没有录入"的错误信息
            // 展示给用户看，所以干脆删除这些错误
            if (!xbrlMapping.ItemMappings.Any(m => m.EleName == sumErr.SumConcept.Name && m.ContextId == sumErr.ContextRefName))
                return false;

            // 先再此检查一遍
            List<ContItem> delItems = new List<ContItem>();
            // Example: an error on sum A in context C1 with items B and D, where A/C1 and B/C1 are
            // mapped but D/C1 is not, is kept with only B; if B were unmapped as well, the error
            // would be dropped.
            foreach (var ci in sumErr.ContItems)
            {
                if (!xbrlMapping.ItemMappings.Any(m => m.EleName == ci.Concept.Name && m.ContextId == ci.ContextRefName))
                    delItems.Add(ci);
            }

            // Removal happens in a second loop so that ContItems is not changed while the first
            // loop enumerates it.
            foreach (var ci in delItems)
            {
                sumErr.ContItems.Remove(ci);
            }

            // 如果相加等式没有项了，则返回 false
            if (sumErr.ContItems.Count == 0)
                return false;

            // True keeps the error in AllErrors; false makes FilterValidationResult remove it.
            return true;
        }


        /// <summary>
        /// 校验XBRL实例
        /// </summary>
        /// <param name="xbrlInstance"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static ValidationResult Validate(XbrlInstance xbrlInstance, XbrlCheck xbrlCheck)
        {
            ValidationResult validationResult = new ValidationResult();

            // Three separate result sets are collected: kernel errors, extended errors checked
            // against the document's XbrlCheck, and assertion results.
            validationResult.AllErrors = XbrlInstanceValidation.VerifyAll(xbrlInstance);
            validationResult.AllExtErrors = ExtXbrlValidation.VerifyAllExt(xbrlInstance, xbrlCheck);
            validationResult.AllAssertionResults = XbrlInstanceValidation.VerifyAssertions(xbrlInstance);

            // For users who are not VIP, EquationError entries are removed from the extended
            // errors before the results are returned.
            bool isVip = GarteLix.Addin.UserVipTypeHelper.IsCurrentUserVip();
            if (!isVip)
            {
                validationResult.AllExtErrors.RemoveAll(err => (err is EquationError));
            }
            return validationResult;
        }

        /// <summary>
        /// 显示校验结果
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="xbrlInstance"></param>
        /// <param name="validationResult"></param>
        /// <param name="showMessageBox"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ShowValidationResult(Document wordDoc, XbrlInstance xbrlInstance, ValidationResult validationResult, bool showMessageBox)
        {
            // IsPerfect picks between two paths; showMessageBox only matters on the success path.
            if (validationResult.IsPerfect)
            {
                if (showMessageBox)
                {
                    MessageBoxHelper.Show("恭喜您，数据校验通过！");
                }
                var pane = TaskPaneManager<DataValidationResultHolder>.GetTaskPane(wordDoc);
                // If an earlier failed validation attached pane_VisibleStateChange, hiding the
                // pane here triggers it.
                pane.Visible = false;
                return;
            }
            else
            {
                var pane = TaskPaneManager<DataValidationResultHolder>.GetTaskPane(wordDoc);
                pane.Visible = true;
                // When the pane is later hidden, this handler releases the WPF control's data and
                // may delete the pane.
                pane.VisibleStateChangeEvent += pane_VisibleStateChange;

                DataValidationResultHolder dataValidationResultHolder = pane.ContentControl as DataValidationResultHolder;
                dataValidationResultHolder.WpfControl.SetData(xbrlInstance, validationResult, wordDoc);
            }
        }

        /// <summary>
        /// 获取重复的内容控件
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static List<string> GetRepeatCCItems(Document wordDoc)
        {
            // Each entry is EleName_ContextId for a mapped item that several visible controls
            // carry with different text, or that is blank in one control and filled in another.
            List<string> repeatCCItems = new List<string>();

            var xbrlMapping = new XbrlMapping(wordDoc);

            var mappings = xbrlMapping.GetItemMappingDictionary(true);
            Dictionary<string, List<ItemMapping>> repeatCCDic = new Dictionary<string, List<ItemMapping>>();
            foreach (var item in mappings)
            {
                // A group with a single mapping cannot conflict, so only groups with two or more
                // mappings are kept.
                if (item.Value.Count <= 1)
                {
                    continue;
                }
                repeatCCDic.Add(item.Key, item.Value);
            }

            // Maps each Mapping to its control through the control ID; controls whose ID cannot be
            // read, or that have no mapping, are left out.
            Dictionary<Mapping, ContentControl> mappingDic = new Dictionary<Mapping, ContentControl>();
            foreach (ContentControl cc in WordHelper0.GetAllContentControls(wordDoc))
            {
                string ccid = null;
                try
                {
                    ccid = cc.ID;
                }
                catch
                {
                }
                if (ccid != null)
                {
                    Mapping m = xbrlMapping.FindMappingByCC(ccid);
                    if (m != null)
                    {
                        mappingDic.Add(m, cc);
                    }
                }
            }

            // Collects the IDs of controls to ignore: hidden rule options, their units, and hidden
            // suits. An exception while reading the rules stops the collection and keeps whatever
            // was added so far.
            List<string> hiddenItem = new List<string>();
            try
            {
                var rule = new XbrlRule(wordDoc);
                foreach (var option in rule.RulerOptions)
                {
                    if (option.Visible != RulerOptionVisible.Hidden)
                    {
                        continue;
                    }

                    hiddenItem.Add(option.CC);
                    foreach (var unit in option.Units)
                        hiddenItem.Add(unit.CC);
                }


                foreach (var suit in rule.RulerSuits)
                {
                    if (suit.Visible != RulerOptionVisible.Hidden)
                    {
                        continue;
                    }
                    hiddenItem.Add(suit.CC);
                }
            }
            catch
            {
            }


            // Collects the IDs of each rule group control and of every control inside its range,
            // since values there are skipped too; a failure leaves a partial list, as above.
            List<string> groupItem = new List<string>();
            try
            {
                var allContentControlDic = WordHelper0.GetAllContentControlsDic(wordDoc);
                var rule = new XbrlRule(wordDoc);
                var ruleGroups = rule.RulerGroups;
                foreach (var group in ruleGroups)
                {
                    groupItem.Add(group.CC);
                    using (var range = allContentControlDic[group.CC].Range)
                    {
                        foreach (ContentControl ccItem in range.ContentControls)
                        {
                            groupItem.Add(ccItem.ID);
                        }
                    }
                }
            }
            catch
            {
            }


            foreach (var item in repeatCCDic)
            {
                var repeatMapping = item.Value;

                try
                {
                    ContentControl cc;
                    // The group's first mapping must have a control; if it does not, the key is
                    // logged and skipped.
                    if (!mappingDic.TryGetValue(repeatMapping[0], out cc))
                    {
                        LogHelper.LogErrMsg("重复的项目取值XPath节点不存在【{0}】", repeatMapping[0].CCid);
                        continue;
                    }

                    // 如果是富文本的CC则跳过校验
                    if (cc.Type == WdContentControlType.wdContentControlRichText)
                    {
                        continue;

                    }

                    // 如果是复杂CC中，则跳过校检
                    if (groupItem.FindAll(ccid => (ccid == cc.ID)).Count > 0)
                    {
                        continue;
                    }

                    // 如果该元素属于元组元素，则跳过校验
                    if (!string.IsNullOrWhiteSpace(repeatMapping[0].TupleId))
                    {
                        continue;
                    }

                    // offset is the index of the mapping that can serve as the baseline. A hidden
                    // mapping moves offset forward, and the first visible one sets value, which is
                    // null when that control shows placeholder text or only whitespace and line
                    // breaks.
                    string value = null;
                    int offset = 0;
                    // Example: for mappings M0, M1 and M2 with M0 hidden, i=0 raises offset to 1,
                    // i=1 becomes the baseline with text 5, and at i=2 the text 6 differs, so the
                    // key is added. If M1 were blank instead, any filled later control would add
                    // the key.
                    for (int i = 0; i < repeatMapping.Count; i++)
                    {
                        if (i == offset)
                        {
                            if (hiddenItem.FindAll(ccid => (ccid == mappingDic[repeatMapping[i]].ID)).Count > 0)
                            {
                                offset++;
                            }
                            else
                            {
                                // Font.Hidden is non-zero both for hidden text and for a mixed
                                // result, so either one moves the baseline on.
                                if (mappingDic[repeatMapping[i]].Range.Font.Hidden != 0)
                                {
                                    offset++;
                                    continue;
                                }

                                if (mappingDic[repeatMapping[i]].ShowingPlaceholderText ||
                                  string.IsNullOrWhiteSpace(mappingDic[repeatMapping[i]].Range.Text.Replace("\r", ""))
                                  )
                                    value = null;
                                else
                                    value = mappingDic[repeatMapping[i]].Range.Text;
                            }
                        }
                        else
                        {
                            // Lookups for later mappings are not checked first; a missing one
                            // throws KeyNotFoundException, which the catch below logs, ending the
                            // check for this key.
                            if (hiddenItem.FindAll(ccid => (ccid == mappingDic[repeatMapping[i]].ID)).Count > 0)
                                continue;

                            if (mappingDic[repeatMapping[i]].Range.Font.Hidden != 0)
                                continue;

                            // A blank baseline conflicts with any later visible control that has
                            // real text.
                            if (value == null && !mappingDic[repeatMapping[i]].ShowingPlaceholderText && !string.IsNullOrWhiteSpace(mappingDic[repeatMapping[i]].Range.Text.Replace("\r", "")))
                            {
                                repeatCCItems.Add(repeatMapping[0].EleName + "_" + repeatMapping[0].ContextId);
                                break;
                            }

                            // Non-blank values are compared as raw text, line breaks included,
                            // whereas the blank test above ignores line breaks.
                            if (value != null && value != mappingDic[repeatMapping[i]].Range.Text)
                            {
                                repeatCCItems.Add(repeatMapping[0].EleName + "_" + repeatMapping[0].ContextId);
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    // A key that fails is logged and the loop moves on, so the remaining keys are
                    // still checked.
                    LogHelper.LogErrMsg(ex, "额外检查导出数据发生异常, Key 为：" + item.Key + " ...");
                }
            }
            return repeatCCItems;
        }

        /// <summary>
        /// 清理不可见
        /// </summary>
        /// <param name="CustomTaskPaneInst"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static void pane_VisibleStateChange(NetOffice.OfficeApi._CustomTaskPane CustomTaskPaneInst)
        {
            // Disposes the pane proxy passed in by the event once the handler finishes.
            using (CustomTaskPaneInst)
            {
                // Hiding the pane releases the data that SetData loaded into the WPF control;
                // showing it changes nothing here.
                if (!CustomTaskPaneInst.Visible)
                {
                    DataValidationResultHolder dataValidationResultHolder = CustomTaskPaneInst.ContentControl as DataValidationResultHolder;
                    if (dataValidationResultHolder != null)
                        dataValidationResultHolder.WpfControl.Release();
                }

                // Re-check the access to the pane window after the event has returned, if its null then the question that appears to ask the user if they
                // want you to save your metadata when closing the TaskPane window can't ever appear. (sometimes vs can stop us getting to
                //the ctp.Window value in time)
                try
                {
                    object win = CustomTaskPaneInst.Window;
                    if (win == null)
                    {
                        CustomTaskPaneInst.Delete();
                    }
                }
                catch 
                {
                    // A failure while reading Window is handled the same as a null window.
                    CustomTaskPaneInst.Delete();
                }
            }
        }

        #endregion
    }
}
