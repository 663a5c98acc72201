/*
 * Validates the active Word document as XBRL from a ribbon button. Documents that DocumentInfo
 * marks as reports go through ExportAndValidate: export to an XbrlInstance, run Validate, then
 * prune summation errors with FilterValidationResult. If the ValidationResult is then perfect, a
 * message box is shown; otherwise the results go to a per-document task pane. Other documents are
 * handed to XbrlValidationFunc from the common add-in library. The result pane's WPF control is
 * released whenever the pane is hidden.
 */
using PRILATO.Common.Utils;
using static PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using GarteLix.Addin.Controls;
using DocumentContext = IxlaLix.ReportSystem.WordAddinCommon.DocumentContext;
using XbrlValidationFunc = IxlaLix.ReportSystem.WordAddinCommon.XbrlValidationFunc;
using static GarteLix.Addin.RibbonHandlers.ExportReport;
using Newtonsoft.Json;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using XBRLKernel;
using Item = XBRLKernel.Item;
using Section = PRILATO.Common.XbrlMapping.Section;

namespace GarteLix.Addin.RibbonHandlers
{
    /// <summary>
    /// xbrl校验
    /// </summary>
    class XbrlValidation : RibbonHandlerBase
    {
        public override string[] RibbonIds
        {
            get
            {
                return new string[]
                {
                    "ribbonButtonXbrlValidation"
                };
            }
        }

        public override Bitmap GetImage(IRibbonControl control)
        {
            return ResourceHelper.TryGetImage("jyxp");
        }

        public override bool GetEnabled(IRibbonControl control)
        {
            // The button is enabled if either DocumentInfo or DocumentContext treats the document
            // as a report. DocumentInfo is checked first, and DocumentContext is consulted only
            // when it says no.
            using (var wordDoc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                if (wordDoc == null)
                    return false;

                var docInfo = DocumentInfo.Get(wordDoc);
                if (docInfo.IsReport)
                    return true;

                var context = DocumentContext.GetContext(wordDoc);
                return context.IsReport;
            }
        }

        public override void OnRibbonAction(IRibbonControl control, bool? pressed = null)
        {
            // Uses the active document rather than the control's hosting document; with none open
            // the click does nothing.
            var activeDoc = WordHelper.TryGetActiveWordDocument(WordAddinBase.Instance.Application);
            if (activeDoc != null)
            {
                var docInfo = DocumentInfo.Get(activeDoc);
                if (docInfo.IsReport)
                    ExportAndValidate(activeDoc);
                else
                {
                    XbrlInstance xbrlIns;
                    IxlaLix.ReportSystem.WordAddinCommon.ValidationResult result;
                    // Documents that DocumentInfo does not mark as reports are validated and
                    // displayed by the common library, owned by the active Word window handle.
                    XbrlValidationFunc.ExportAndValidate(activeDoc, out xbrlIns, out result);
                    XbrlValidationFunc.ShowValidationResult(activeDoc, xbrlIns, result, null, WordHelper.GetActiveWordHwnd(activeDoc.Application), true);
                }
            }
        }

        /// <summary>
        /// 导出XBRL并进行校验
        /// </summary>
        /// <param name="wordDoc"></param>
        public static void ExportAndValidate(Document wordDoc)
        {
            // The same mapping drives the export, the extended checks (mapping.XbrlCheck) and the
            // later filtering of summation errors.
            Mapping mapping = DocumentInfo.Get(wordDoc).Mapping;
            List<FactDocMappingInfo> factMap = new List<FactDocMappingInfo>();
            XbrlInstance xbrlInst = null;
            // The lock spans export, validation, filtering and the display of results, and is
            // released only after the pane or message box is shown.
            using (new WordAppLockScreen())
            {
                List<Item> invalidItems = new List<Item>();
                wordDoc.Application.StatusBar = "正在校验。。。。。。";
                // Each ProcessTimer logs the duration of its phase under the given label.
                using (var logTimer = new ProcessTimer(Logger.LogHelper, "XBRL校验（导出XBRL）", 0))
                {
                    // factMap and invalidItems start empty and are handed to Export. Afterwards
                    // invalidItems becomes the result's InvalidItems and factMap goes to the
                    // result pane.
                    xbrlInst = ExportReport.Export(wordDoc, mapping,
                        true, true, true,
                        factMap, invalidItems);
                }

                ValidationResult validationResult = null;
                using (var logTimer1 = new ProcessTimer(Logger.LogHelper, "XBRL校验（校验XBRL）",0))
                {
                    validationResult = Validate(xbrlInst, mapping.XbrlCheck);
                    // Assigned after Validate, which has no access to these items; a non-empty
                    // list alone makes IsPerfect false.
                    validationResult.InvalidItems = invalidItems;
                }

                using (var logTimer1 = new ProcessTimer(Logger.LogHelper, "XBRL校验（过滤XBRL校验结果）", 0))
                {
                    // Filtering must precede the IsPerfect check, so errors removed here no longer
                    // block the perfect outcome.
                    FilterValidationResult(validationResult, mapping);
                }

                wordDoc.Application.StatusBar = "就绪";
                // On a perfect result, any pane left from an earlier run is hidden before the
                // message is shown.
                if (validationResult.IsPerfect)
                {
                    var pane = TaskPaneManager<ValidationResultHolder>.GetTaskPane(wordDoc);
                    pane.Visible = false;
                    MessageBoxHelper.Show("本期无风险点需预警！");
                }
                else
                    XbrlValidation.ShowValidateResult(wordDoc, xbrlInst, factMap, validationResult);
            }
        }

        /// <summary>
        /// 结果列表
        /// </summary>
        public class ValidationResult
        {
            /// <summary>
            /// xbrl文件的报错
            /// </summary>
            public List<XbrlErrorBase> AllErrors { get; set; }

            /// <summary>
            /// 扩展校验结果
            /// </summary>
            public List<ExtXbrlErrorBase> AllExtErrors { get; set; }

            /// <summary>
            /// 公式校验
            /// </summary>
            public List<AssertionResult> AllAssertionResults { get; set; }

            /// <summary>
            /// 数据不一致的实体列表
            /// </summary>
            public List<List<Item>> InconsistentItems { get; set; }

            /// <summary>
            /// 核查不合格的数据项
            /// </summary>
            public List<Item> InvalidItems { get; set; }

            /// <summary>
            /// A null list counts as empty. Assertions fail only when at least one has Satisfied
            /// false, so a list of all-satisfied results still passes. With only one unsatisfied
            /// assertion and every other list empty, the result is false.
            /// </summary>
            public bool IsPerfect
            {
                get
                {
                    //xbrl结构性问题
                    if (AllErrors != null && AllErrors.Count > 0)
                        return false;

                    //扩展校验结果
                    if (AllExtErrors != null && AllExtErrors.Count > 0)
                        return false;

                    //一致性问题
                    if (InconsistentItems != null && InconsistentItems.Count > 0) return false;

                    //公式错误
                    if (AllAssertionResults != null && AllAssertionResults.Any(ar => !ar.Satisfied)) return false;

                    //核查结果
                    if (InvalidItems != null && InvalidItems.Count > 0)
                        return false;


                    return true;
                }
            }
        }

        /// <summary>
        /// 校验xbrl实例
        /// </summary>
        /// <param name="xbrlInstance">xbrl实例信息</param>
        /// <returns>报错信息列表</returns>
        public static ValidationResult Validate(XbrlInstance xbrlInstance, XbrlCheck xbrlCheck)
        {
            // Builds all five categories except InvalidItems, which the caller supplies.
            ValidationResult validationResult = new ValidationResult();
            //xbrl文件本身的报错
            validationResult.AllErrors = XbrlInstanceValidation.VerifyAll(xbrlInstance);

            // 扩展校验
            validationResult.AllExtErrors = ExtXbrlValidation.VerifyAllExt(xbrlInstance, xbrlCheck);

            //公式校验
            validationResult.AllAssertionResults = XbrlInstanceValidation.VerifyAssertions(xbrlInstance);

            //一致性
            validationResult.InconsistentItems = new List<List<Item>>();
            // Facts are grouped by GetRepeatItems, and each group's values are compared as strings
            // against its first member. A group with values "100", "100", "90" is recorded as
            // inconsistent; a group of "100", "100" is not.
            List<List<Item>> repeatItems = XbrlUtilities.GetRepeatItems(xbrlInstance.Facts, true);
            foreach (List<Item> items in repeatItems)
            {
                string value = items.First().Value;
                if (items.Any(r => r.Value != value))
                    validationResult.InconsistentItems.Add(items);
            }
            // For users who are not VIP, EquationError entries are dropped from the extended
            // results, so they neither display nor affect IsPerfect.
            var isVip = UserVipTypeHelper.IsCurrentUserVip();

            if (!isVip)
            {
                validationResult.AllExtErrors.RemoveAll(err => err is EquationError);
            }

            return validationResult;
        }

        /// <summary>
        /// 过滤校验结果
        /// </summary>
        /// <param name="validationResult"></param>
        /// <param name="xbrlMapping"></param>
        public static void FilterValidationResult(ValidationResult validationResult, Mapping xbrlMapping)
        {
            // Only AllErrors is filtered; the other categories pass through unchanged, and a null
            // AllErrors is left alone.
            if (validationResult.AllErrors != null)
            {
                //先过滤掉明细关联多个科目且多个科目数值不全合计一致的情况
                validationResult.AllErrors.RemoveAll(err =>
                {
                    if (err is SummationError)
                    {
                        if (!ProcessSummationErrorModel(err as SummationError, xbrlMapping))
                            return true;
                    }
                    return false;
                });


                //过滤科目结构不平衡错误
                List<string> sumConcepts = new List<string>
                {
                    "ifrs-full:Assets", "ifrs-full:Equity", "ifrs-full:Liabilities", "ifrs-full:EquityAndLiabilities",
                };
                // Summation errors whose sum concept is one of the four balance-sheet totals are
                // dropped by name. The (object) cast makes the null test a plain reference
                // comparison.
                validationResult.AllErrors.RemoveAll(err =>
                {
                    SummationError sumErr = err as SummationError;
                    if ((object)sumErr != null && sumConcepts.Contains(sumErr.SumConcept.Name))
                        return true;
                    return false;
                });
            }
        }

        /// <summary>
        /// Returns true when the summation error should be kept. It is dropped when no mapped Item
        /// shares its concept and context. It is also dropped when the sum value is missing and
        /// every such mapping sits in an optional section. Otherwise contributions with no mapped
        /// Item in their context are removed, and the error is dropped if none remain.
        /// </summary>
        static bool ProcessSummationErrorModel(SummationError sumErr, Mapping xbrlMapping)
        {
            List<PRILATO.Common.XbrlMapping.MappingElementBase> mappingList = xbrlMapping.GetMappingsByConcept(sumErr.SumConcept.QName);
            mappingList = mappingList.Where(m =>
            {
                PRILATO.Common.XbrlMapping.Item item = m as PRILATO.Common.XbrlMapping.Item;
                return item != null && item.ContextRef == sumErr.ContextRefName;
            }).ToList();

            if (mappingList.Count == 0)
                return false;
            else if (sumErr.SumItem == null &&
                    mappingList.All(m => InOptionalOrDeletableSection(m)))
            {
                // +号项值为空时不计算，否则也会报供误
                return false;
            }

            // 求和项可能包含了隐藏科目，因此无法从mapping中查找到对应的模板单元格
            List<ContItem> contItems = new List<ContItem>();
            // Unmapped contributions are collected first and removed afterwards, so ContItems is
            // not changed while it is being enumerated.
            foreach (var ci in sumErr.ContItems)
            {
                List<PRILATO.Common.XbrlMapping.MappingElementBase> contItemMapping = xbrlMapping.GetMappingsByConcept(ci.Concept.QName);
                if (!contItemMapping.Any(m =>
                {
                    PRILATO.Common.XbrlMapping.Item item = m as PRILATO.Common.XbrlMapping.Item;
                    return item != null && item.ContextRef == ci.ContextRefName;
                }))
                    contItems.Add(ci);
            }

            foreach (ContItem ci in contItems)
                sumErr.ContItems.Remove(ci);

            // With three contributions of which two are unmapped, one remains and the error is
            // kept; if all three are unmapped the error is dropped.
            if (sumErr.ContItems.Count == 0)
                return false;

            return true;
        }

        /// <summary>
        /// Walks every ancestor, skipping non-Section parents. The mapping counts as optional if
        /// any enclosing section is deletable, flexible or has a non-empty switch group.
        /// </summary>
        static bool InOptionalOrDeletableSection(PRILATO.Common.XbrlMapping.MappingElementBase itemMapping)
        {
            for (PRILATO.Common.XbrlMapping.MappingElementBase parent = itemMapping.Parent; parent != null; parent = parent.Parent)
            {
                Section sec = parent as Section;
                if (sec != null)
                {
                    if (sec.Deletable || sec.Flexible
                        || !string.IsNullOrEmpty(sec.SwitchGroup))
                        return true;
                }
            }
            return false;
        }


        public static void ShowValidateResult(Document wordDoc, XbrlInstance xbrlInstance, List<FactDocMappingInfo> factMap, ValidationResult valResult)
        {
            // The pane is made visible before its control is filled with the new results.
            var pane = TaskPaneManager<ValidationResultHolder>.GetTaskPane(wordDoc);
            pane.Visible = true;

            // Remove-then-add keeps a single subscription across repeated validations of the same
            // document.
            pane.VisibleStateChangeEvent -= TaskPane_VisibleStateChangeEvent;
            pane.VisibleStateChangeEvent += TaskPane_VisibleStateChangeEvent;

            ValidationResultHolder userControl = pane.ContentControl as ValidationResultHolder;
            userControl.WpfControl.ShowValidationResult(valResult, xbrlInstance, factMap, wordDoc);
        }

        public static void Dispose()
        {
            // Tears down every ValidationResultHolder pane created through TaskPaneManager.
            TaskPaneManager<ValidationResultHolder>.DisposeAll();
        }


        static void TaskPane_VisibleStateChangeEvent(_CustomTaskPane customTaskPaneInst)
        {
            // Hiding the pane releases its WPF control. Unlike the document-map toggle there is no
            // ribbon state to re-sync, since this is a plain button.
            if(!customTaskPaneInst.Visible)
            {
                var userControl = customTaskPaneInst.ContentControl as ValidationResultHolder;
                if (userControl != null)
                  userControl.WpfControl.Release();
            }
        }
    }
}
