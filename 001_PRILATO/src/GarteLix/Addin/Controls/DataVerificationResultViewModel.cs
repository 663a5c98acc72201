/*
 * Turns one XBRL validation run into bindable lists for a WPF results panel, and lets the user
 * jump from each problem to the Word content control or table cell that holds the fact.
 * ShowValidationResult sorts the raw errors by kind into nested model classes. Each model looks up
 * taxonomy labels and gathers the document mappings of its facts when it is built. Every model's
 * SelectNext walks those mappings in a cycle, so repeated clicks visit each linked spot in turn.
 * Relay commands switch between the list and detail pages, step through failed assertions by
 * severity, and export the summaries to a UTF-8 text file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight;
using XBRLKernel;
using System.Windows.Media;
using NetOffice.WordApi;
using PRILATO.Common.XbrlMapping;
using static GarteLix.Addin.RibbonHandlers.ExportReport;
using static GarteLix.Addin.RibbonHandlers.XbrlValidation;
using System.Text.RegularExpressions;
using NetOffice.WordApi.Enums;
using Window = NetOffice.WordApi.Window;
using Item = XBRLKernel.Item;
namespace GarteLix.Addin.Controls
{
    /// <summary>
    /// 数据校验结果
    /// </summary>
    public class DataVerificationResultViewModel : ViewModelBase
    {
        int times = 0;
        /// <summary>
        /// Wrapper for the Word document whose results are shown. ShowValidationResult disposes the
        /// old wrapper before storing a new one, and Release disposes it too.
        /// </summary>
        private Document wordDoc;
        /// <summary>
        /// Taken from the document when results arrive. In this class it is only used to
        /// unsubscribe the selection-change handler.
        /// </summary>
        private NetOffice.WordApi.Application wordApp;
        /// <summary>
        /// Mapping read from the document's DocumentInfo during ShowValidationResult.
        /// </summary>
        private Mapping xbrlMapping;

        /// <summary>
        /// Panel that owns the assertion result list. The navigation commands set its selected item
        /// and scroll it into view, so the view must be created before those commands run.
        /// </summary>
        private ValidationResultPanel view;
        /// <summary>
        /// Wires each command to its handler. The two generic commands receive the clicked row
        /// model as their parameter and pass it on as the selected error.
        /// </summary>
        public DataVerificationResultViewModel(ValidationResultPanel view)
        {
            this.view = view;
            this.ExportValidationResultCommand = new GalaSoft.MvvmLight.Command.RelayCommand(ExportValidationResult);
            this.ShowErrorListCommand = new GalaSoft.MvvmLight.Command.RelayCommand(ShowErrorList);
            this.ShowSelectedEquationErrorCommand = new GalaSoft.MvvmLight.Command.RelayCommand<EquationErrorModel>(ShowSelectedEquationError);
            this.ShowSelectedSummationErrorCommand = new GalaSoft.MvvmLight.Command.RelayCommand<SummationErrorModel>(ShowSelectedSummationError);


            this.NavNextErrorCommand = new GalaSoft.MvvmLight.Command.RelayCommand(NavToNextAssertionError);
            this.NavNextWarnCommand = new GalaSoft.MvvmLight.Command.RelayCommand(NavToNextAssertionWarn);
        }
        /// <summary>
        /// Rebuilds every result list from one validation run. The document info supplies the
        /// report year and the GongGaoRiQi date, which the summation and repeat models use to turn
        /// context names into years. The factMap links facts to the content controls and cells in
        /// wordDoc, and each model filters it for its own facts. Every list is built locally and
        /// assigned to its property once at the end, so each binding is notified once, with
        /// complete contents.
        /// </summary>
        internal void ShowValidationResult(RibbonHandlers.XbrlValidation.ValidationResult validationResult, XbrlInstance xbrlInstance, List<FactDocMappingInfo> factMap, Document wordDoc)
        {
            // Only one document wrapper is held at a time. The previous one is disposed before the
            // new one is kept.
            if (this.wordDoc != null)
            {
                this.wordDoc.Dispose();
            }
            this.wordDoc = wordDoc;

            wordApp = this.wordDoc.Application;


            // Mapping and report info come from the document's own stored info, not from the
            // validation result.
            DocumentInfo docInfo = DocumentInfo.Get(wordDoc);

            xbrlMapping = docInfo.Mapping;
            var info = docInfo.XbrlInfo;

            List<SummationErrorModel> summationErrors = new List<SummationErrorModel>();
            List<EquationErrorModel> equationErrors = new List<EquationErrorModel>();
            List<ExistenceErrorModel> existenceErrors = new List<ExistenceErrorModel>();
            List<StructureErrorModel> structureErrors = new List<StructureErrorModel>();
            List<InputErrorModel> inputErrors = new List<InputErrorModel>();
            // A null error collection is skipped, so the matching list is bound as empty rather
            // than null.
            if (validationResult.AllErrors != null)
            {
                foreach (XbrlErrorBase err in validationResult.AllErrors)
                {
                    // Only summation errors get the GongGaoRiQi date. That date makes
                    // SummationErrorModel turn context names into years; any other error kind that
                    // is not one of the four structure interfaces is dropped here.
                    if (err is SummationError)
                    {
                        SummationErrorModel error = new SummationErrorModel(xbrlInstance, err as SummationError, info.ReportYear, factMap, info.GongGaoRiQi);
                        summationErrors.Add(error);
                    }
                    else if (err is IContextError || err is IUnitError || err is IItemError || err is ITupleError)
                    {
                        StructureErrorModel error = new StructureErrorModel(err, xbrlInstance, factMap);
                        structureErrors.Add(error);
                    }
                }
            }
            if (validationResult.AllExtErrors != null)
            {
                foreach (ExtXbrlErrorBase err in validationResult.AllExtErrors)
                {
                    // Extension errors that are neither equation nor existence errors are not
                    // shown.
                    if (err is EquationError)
                    {
                        EquationErrorModel error = new EquationErrorModel(xbrlInstance, err as EquationError, info.ReportYear, factMap);
                        equationErrors.Add(error);
                    }
                    else if (err is ExistenceError)
                    {
                        ExistenceErrorModel existence = new ExistenceErrorModel(err as ExistenceError, xbrlInstance, factMap);
                        existenceErrors.Add(existence);
                    }
                }
            }
            // Repeat items and assertion results are only replaced when the result has them. A
            // null collection leaves the previous run's lists bound.
            if (validationResult.InconsistentItems != null)
            {
                // Each entry of InconsistentItems is a group of items, and one group becomes one
                // RepeatItemsModel row.
                this.RepeatItems = validationResult.InconsistentItems.Select(i => new RepeatItemsModel(i, xbrlInstance, info, factMap)).ToList();
            }

            if (validationResult.AllAssertionResults != null)
            {
                // Assigning through the property also rebuilds the assertion error and warning
                // subsets and resets navigation (see the setter).
                this.AssertionResults = validationResult.AllAssertionResults.Select(i => new AssertionResultModel(xbrlInstance, i, factMap)).ToList();
            }
            if (validationResult.InvalidItems != null)
            {
                foreach (Item item in validationResult.InvalidItems)
                {
                    // Matched by reference. An invalid item with no document mapping is skipped,
                    // because InputErrorModel can only select through a single mapping.
                    FactDocMappingInfo im = factMap.FirstOrDefault(f => f.Fact == item);
                    if (im != null)
                    {
                        InputErrorModel err = new InputErrorModel(item, xbrlInstance, im);
                        inputErrors.Add(err);
                    }
                }
            }
            this.SummationErrors = summationErrors;
            this.EquationErrors = equationErrors;
            this.ExistenceErrors = existenceErrors;
            this.StructureErrors = structureErrors;
            this.InputErrors = inputErrors;

            // Each new result sends the panel back to the list page, even if a detail page was
            // open.
            this.CurrentView = View.ErrorList;
        }

        /// <summary>
        /// The setters for the summation, equation, existence and structure lists raise a change
        /// even when the same list instance is assigned again. The other list setters ignore that
        /// case.
        /// </summary>
        public List<SummationErrorModel> SummationErrors
        {
            get { return summationErrors; }
            set
            {
                summationErrors = value;
                RaisePropertyChanged(() => SummationErrors);
            }
        }
        /// <summary>
        /// Set by ShowSelectedSummationError just before the view switches, so the detail page
        /// binds to the chosen error.
        /// </summary>
        public SummationErrorModel SelectedSummationError
        {
            get { return selectedSummationError; }
            set
            {
                if (selectedSummationError == value) return;
                selectedSummationError = value;
                RaisePropertyChanged(() => SelectedSummationError);
            }
        }


        public List<EquationErrorModel> EquationErrors
        {
            get { return equationErrors; }
            set
            {
                equationErrors = value;
                RaisePropertyChanged(() => EquationErrors);
            }
        }
        /// <summary>
        /// Set by ShowSelectedEquationError just before the equation detail page is shown.
        /// </summary>
        public EquationErrorModel SelectedEquationError
        {
            get { return selectedEquationError; }
            set
            {
                if (selectedEquationError == value) return;
                selectedEquationError = value;
                RaisePropertyChanged(() => SelectedEquationError);
            }
        }
        public List<InputErrorModel> InputErrors
        {
            get { return inputErrors; }
            set
            {
                if (inputErrors == value) return;
                inputErrors = value;
                RaisePropertyChanged(() => InputErrors);
            }
        }
        public List<ExistenceErrorModel> ExistenceErrors
        {
            get { return existenceErrors; }
            set
            {
                existenceErrors = value;
                RaisePropertyChanged(() => ExistenceErrors);
            }
        }
        public List<StructureErrorModel> StructureErrors
        {
            get { return structureErrors; }
            set
            {
                structureErrors = value;
                RaisePropertyChanged(() => StructureErrors);
            }
        }
        public List<RepeatItemsModel> RepeatItems
        {
            get { return repeatItems; }
            set
            {
                if (repeatItems == value) return;
                repeatItems = value;
                RaisePropertyChanged(() => RepeatItems);
            }
        }

        /// <summary>
        /// A new list also rebuilds the error and warning subsets and counts used by the navigation
        /// commands. Assigning the same instance does nothing at all, navigation reset included.
        /// </summary>
        public List<AssertionResultModel> AssertionResults
        {
            get { return assertionResults; }
            set
            {
                if (assertionResults == value) return;
                assertionResults = value;
                RaisePropertyChanged(() => AssertionResults);
                UpdateAssertionStatistic();
            }
        }
        /// <summary>
        /// Resets both navigation cursors to -1, so the next step lands on the first entry. It then
        /// keeps only the unsatisfied results, split by rule level. A result at any level other
        /// than Error or Warn falls into neither subset. Example: five results, with two failed
        /// Errors, one failed Warn and two satisfied, give counts 2 and 1, and both flags become
        /// true.
        /// </summary>
        private void UpdateAssertionStatistic()
        {
            this.currentAssertionErrorIndex = -1;
            this.currentAssertionWarnIndex = -1;
            // With no results, every flag and count is cleared and the subsets become null, so
            // both navigation commands return at once.
            if (assertionResults == null)
            {
                HasAssertionError = false;
                HasAssertionWarn = false;
                AssertionErrorCount = 0;
                AssertionWarnCount = 0;
                assertionErrors = null;
                assertionWarns = null;
            }
            else
            {
                // Reads the property, which returns the same field checked above. RuleLevel is
                // looked up again for each result.
                assertionErrors = AssertionResults.Where(ar => !ar.Result.Satisfied && ar.RuleLevel == RuleLevel.Error).ToList();
                assertionWarns = AssertionResults.Where(ar => !ar.Result.Satisfied && ar.RuleLevel == RuleLevel.Warn).ToList();
                AssertionErrorCount = assertionErrors.Count;
                AssertionWarnCount = assertionWarns.Count;
                // The flags follow from the counts, so they cannot disagree after an update.
                HasAssertionError = AssertionErrorCount != 0;
                HasAssertionWarn = AssertionWarnCount != 0;
            }
        }


        /// <summary>
        /// This setter and the three below notify only on a real change, so rebinding the same
        /// values raises no events.
        /// </summary>
        public bool HasAssertionError
        {
            get { return hasAssertionError; }
            set
            {
                if (hasAssertionError == value) return;
                hasAssertionError = value;
                RaisePropertyChanged(() => HasAssertionError);
            }
        }
        public int AssertionErrorCount
        {
            get { return assertionErrorCount; }
            set
            {
                if (assertionErrorCount == value) return;
                assertionErrorCount = value;
                RaisePropertyChanged(() => AssertionErrorCount);
            }
        }
        public bool HasAssertionWarn
        {
            get { return hasAssertionWarn; }
            set
            {
                if (hasAssertionWarn == value) return;
                hasAssertionWarn = value;
                RaisePropertyChanged(() => HasAssertionWarn);
            }
        }
        public int AssertionWarnCount
        {
            get { return assertionWarnCount; }
            set
            {
                if (assertionWarnCount == value) return;
                assertionWarnCount = value;
                RaisePropertyChanged(() => AssertionWarnCount);
            }
        }
        List<SummationErrorModel> summationErrors;
        SummationErrorModel selectedSummationError;


        List<EquationErrorModel> equationErrors;
        EquationErrorModel selectedEquationError;

        List<InputErrorModel> inputErrors;
        List<ExistenceErrorModel> existenceErrors;
        List<StructureErrorModel> structureErrors;
        List<RepeatItemsModel> repeatItems;
        List<AssertionResultModel> assertionResults;
        /// <summary>
        /// Failed assertions split by level. UpdateAssertionStatistic rebuilds them, and the Nav
        /// commands walk them by index.
        /// </summary>
        List<AssertionResultModel> assertionErrors;
        List<AssertionResultModel> assertionWarns;
        /// <summary>
        /// Page the panel shows: the combined error list, or the detail of one summation error or
        /// one equation error.
        /// </summary>
        public enum View
        {
            ErrorList,
            SummationErrorDetail,
            EquationErrorDetail,
        }
        /// <summary>
        /// Position in assertionErrors or assertionWarns of the entry last navigated to. -1 means
        /// none yet, so the first step goes to index 0.
        /// </summary>
        int currentAssertionErrorIndex = -1;
        int currentAssertionWarnIndex = -1;
        bool hasAssertionError;
        int assertionErrorCount;
        bool hasAssertionWarn;
        int assertionWarnCount;
        public View CurrentView
        {
            get { return currentView; }
            set
            {
                if (currentView == value) return;
                currentView = value;
                RaisePropertyChanged(() => CurrentView);
            }
        }
        /// <summary>
        /// The panel starts on the list page. The setter raises a change only when the page really
        /// changes.
        /// </summary>
        View currentView = View.ErrorList;
        /// <summary>
        /// 求和校验结果
        /// </summary>
        public class SummationErrorModel
        {
            /// <summary>
            /// Builds one row for a failed summation. It looks up the label of the sum concept,
            /// turns the context name into readable text, wraps each contributing item in a
            /// CountItemModel, and computes the displayed sum from their weighted values. Passing a
            /// date switches the context conversion to real years. Without one, it uses placeholder
            /// numbers. The mappings for SelectNext are the cells of the reported sum fact only.
            /// </summary>
            internal SummationErrorModel(XbrlInstance instance, SummationError sumErr, int year, List<FactDocMappingInfo> factMap, DateTime? date = null)
            {
                currentIndex = -1;
                this.Item = sumErr;
                this.instance = instance;
                ZhLabel = instance.Taxonomy.GetZhLabel(sumErr.SumConcept, "");
                // The context name is reduced to its third underscore-separated segment, and the
                // replacement chain then runs on that segment. If the whole statement throws,
                // context keeps the value it had before that statement.
                string context = sumErr.ContextRefName;
                try
                {
                    if (date != null)
                    {
                        // A context named "AsOfDate" is first rewritten as a duration spanning the
                        // current calendar year. Its third segment is the year-end date, which
                        // holds no "c", so that date is what is shown.
                        if (context == "AsOfDate") context = "duration_" + DateTime.Now.ToString("yyyy-01-01") + "_" + DateTime.Now.ToString("yyyy-12-31");

                        // The replacements run in order. Because the bare "c" replacement comes
                        // after the longer "c_c" patterns, it only affects a "c" those patterns
                        // left in place.
                        context = context.Split('_')[2].Replace("c_c0", year.ToString()).Replace("c_c1", (year - 1).ToString()).Replace("c_c2", (year - 2).ToString()).Replace("c", date.Value.ToString("yyyy-MM-dd")).Replace("_c_fals", "");
                    }
                    else context = context.Split('_')[2].Replace("c_c0", "0").Replace("c_c1", "1").Replace("c_c2", "2").Replace("c", "9999999999").Replace("_c_fals", "");


                }
                catch { }
                Context = context;
                // Each contributing item becomes its own model, so its value, weight text and cell
                // navigation are available on the detail page.
                CountItems = sumErr.ContItems.Select(i => new CountItemModel(instance, i, factMap)).ToList();
                // When the sum fact exists, the computed sum is rounded to that fact's decimals,
                // so both sides compare at the same precision. Example: weighted values 100.26 and
                // -30.1 with one decimal give "70.2".
                if (sumErr.SumItem != null) ComputeSum = Round(CountItems.Sum(i => i.WeightedValue).ToString(), (int)sumErr.SumItem.Decimals);
                else
                {
                    // With no reported sum fact, the precision comes from the first contributing
                    // item that has a fact. If none has one, the raw decimal sum text is kept
                    // unrounded.
                    string tempComputeSum = CountItems.Sum(i => i.WeightedValue).ToString();
                    CountItemModel tempCountModel = CountItems.FirstOrDefault(ci => ci.Item.Item != null);
                    if (tempCountModel != null)
                    {
                        tempComputeSum = Round(tempComputeSum, (int)tempCountModel.Item.Item.Decimals);
                    }
                    ComputeSum = tempComputeSum;
                }
                // With a null or empty factMap, relatedFactMappings stays null and SelectNext does
                // nothing.
                if (factMap != null && factMap.Count > 0)
                {
                    // A mapping counts only if its fact is an Item whose name, namespace, context
                    // and unit all equal those of the sum item. So other periods or units of the
                    // same concept are not selected.
                    if (Item.SumItem != null) this.relatedFactMappings = factMap.Where(m => m.Fact != null && m.Fact.Name == Item.SumItem.Name && m.Fact.Namespace == Item.SumItem.Namespace && (m.Fact is Item) && (m.Fact as Item).ContextRefName == Item.SumItem.ContextRefName && (m.Fact as Item).UnitRefName == Item.SumItem.UnitRefName).ToList();
                    else relatedFactMappings = new List<FactDocMappingInfo>();
                }
            }


            string Round(string oldValue, int dec)
            {
                if (dec > 0) return Math.Round(Convert.ToDouble(oldValue), dec).ToString("f" + dec.ToString());
                else return Math.Round(Convert.ToDouble(oldValue), 0).ToString("f0");
            }
            public SummationError Item { get; private set; }
            public string ZhLabel { get; private set; }
            public string Context { get; private set; }
            /// <summary>
            /// Rounded reported value of the sum fact, or a fixed text when the instance has no
            /// such fact.
            /// </summary>
            public string ReportValue
            {
                get
                {
                    if (Item.SumItem != null) return Round(Item.SumItem.RoundedValue.ToString(), Item.SumItem.Decimals);
                    else return "空缺值";
                }
            }
            public string ComputeSum { get; private set; }
            /// <summary>
            /// Puts the reported value and the computed sum into one message line for the list
            /// page.
            /// </summary>
            public string ErrorMsg
            {
                get
                {
                    return String.Format("报表为：{0}，计算为：{1}。", ReportValue, ComputeSum);
                }
            }
            public List<CountItemModel> CountItems { get; private set; }
            /// <summary>
            /// 选中下一个对应的单元格
            /// </summary>
            public void SelectNext()
            {
                if (relatedFactMappings == null || relatedFactMappings.Count == 0) return;

                currentIndex++;
                if (currentIndex >= relatedFactMappings.Count) currentIndex = 0;
                FactDocMappingInfo m = relatedFactMappings[currentIndex];
                // A content control is preferred over a table cell when a mapping has both.
                if (m.MappedCC != null)
                {
                    try
                    {
                        // The Range wrapper is disposed right after selecting. Any failure to
                        // select is ignored, so a click then does nothing.
                        using (Range rc = m.MappedCC.Range)
                        {
                            rc.Select();
                        }
                    }
                    catch { }
                }
                else if (m.MappedCell != null)
                {
                    try
                    {
                        using (Range rc = m.MappedCell.Range)
                        {
                            rc.Select();
                        }
                    }
                    catch
                    {
                    }
                }
            }
            private XbrlInstance instance;
            List<FactDocMappingInfo> relatedFactMappings;
            /// <summary>
            /// Cursor into relatedFactMappings. It persists between calls, so navigation resumes
            /// where it stopped.
            /// </summary>
            int currentIndex = -1;
        }
        /// <summary>
        /// 相关Concept的值
        /// </summary>
        public class CountItemModel
        {
            /// <summary>
            /// Builds one contributing term of a summation: its weight text, its label and the
            /// cells it maps to. When the term has a concrete fact, mappings match that fact by
            /// reference. Otherwise they match any Item of the same schema element and context. A
            /// null or empty factMap leaves the mappings null.
            /// </summary>
            internal CountItemModel(XbrlInstance instance, ContItem countItem, List<FactDocMappingInfo> factMap)
            {
                currentIndex = -1;
                this.Item = countItem;
                // Weight 1 and -1 get fixed texts. Any other positive weight gets the first text
                // followed by the number, and a negative one shows only the number, for example
                // "-0.5".
                if (Item.Weight == 1.0m) WeightStr = "加";
                else if (Item.Weight == -1.0m) WeightStr = "减";
                else if (Item.Weight > 0) WeightStr = "加" + Item.Weight.ToString();
                else WeightStr = Item.Weight.ToString();
                ZhLabel = instance.Taxonomy.GetZhLabel(countItem.Concept, "");
                if (factMap != null && factMap.Count > 0)
                {
                    // This compares m.Fact.SchemaElement without a null check on m.Fact, unlike
                    // the sum-item filter.
                    if (countItem.Item != null) this.relatedFactMappings = factMap.Where(m => m.Fact == countItem.Item).ToList();
                    else this.relatedFactMappings = factMap.Where(m => m.Fact.SchemaElement == countItem.Concept && m.Fact is Item && (m.Fact as Item).ContextRefName == countItem.ContextRefName).ToList();
                }
            }
            public ContItem Item { get; private set; }
            public string WeightStr { get; private set; }
            /// <summary>
            /// Parsed value of the fact, formatted with its decimals, or null when the term has no
            /// fact. Example: "12.5" with Decimals 2 gives "12.50". Text that does not parse leaves
            /// val at 0, so it shows as "0" or "0.00".
            /// </summary>
            public string Value
            {
                get
                {
                    if (Item != null && Item.Item != null && Item.Item.Value != null)
                    {
                        decimal val;
                        Decimal.TryParse(Item.Item.Value, out val);
                        if (Item != null && Item.Item != null && Item.Item.Decimals > 0) return val.ToString("f" + Item.Item.Decimals);
                        else return val.ToString("f0");
                    }
                    return null;
                }
            }
            /// <summary>
            /// Value times weight. A missing fact gives a null Value, which Convert.ToDecimal turns
            /// into 0, so it adds nothing to ComputeSum. Example: "12.50" with weight -1 gives
            /// -12.50.
            /// </summary>
            public decimal WeightedValue
            {
                get
                {
                    return Convert.ToDecimal(Value) * (Item.Weight);
                }
            }
            public string ZhLabel { get; private set; }

            List<FactDocMappingInfo> relatedFactMappings;
            /// <summary>
            /// Not initialised here, but the constructor sets it to -1 so the first SelectNext
            /// picks index 0.
            /// </summary>
            int currentIndex;
            /// <summary>
            /// 选中下一个对应的单元格
            /// </summary>
            public void SelectNext()
            {
                if (relatedFactMappings == null || relatedFactMappings.Count == 0) return;

                currentIndex++;
                if (currentIndex >= relatedFactMappings.Count) currentIndex = 0;
                FactDocMappingInfo m = relatedFactMappings[currentIndex];
                if (m.MappedCC != null)
                {
                    try
                    {
                        using (Range rc = m.MappedCC.Range)
                        {
                            rc.Select();
                        }
                    }
                    catch { }
                }
                else if (m.MappedCell != null)
                {
                    try
                    {
                        using (Range rc = m.MappedCell.Range)
                        {
                            rc.Select();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// 等式校验结果
        /// </summary>
        public class EquationErrorModel
        {
            /// <summary>
            /// Builds one row for a failed equation. MainItem is the fact on the side the equation
            /// marks as main, and its label is the row's label. Each fact token in the statement
            /// becomes a CountItemForVipModel, with its label, its context text and its rounded
            /// value. A year above zero puts real years into the contexts; otherwise placeholder
            /// digits are used. SelectNext cycles through the cells of MainItem only.
            /// </summary>
            internal EquationErrorModel(XbrlInstance instance, EquationError item, int year, List<FactDocMappingInfo> factMap)
            {
                currentIndex = -1;
                this.Item = item.Equation;
                this.instance = instance;
                // MainEx picks the right-hand key, otherwise the left-hand one. A key missing from
                // FactValueDic throws here, and nothing in the constructor catches it.
                MainItem = Item.FactValueDic[Item.MainEx ? Item.RightStr : Item.LeftStr];
                ZhLabel = instance.Taxonomy.GetZhLabel(Item.FactValueDic[Item.MainEx ? Item.RightStr : Item.LeftStr].SchemaElement, "");
                CountItems = new List<CountItemForVipModel>();
                // The regex yields one match per fact token. A token that appears twice produces
                // two matches, and the check below removes the duplicate.
                foreach (Match m in regex.Matches(Item.Statement))
                {
                    string statement = m.Value;
                    // regexContext only matches at the end of the token, so a token with no
                    // context suffix gets an empty context and the whole token is taken as the
                    // element name.
                    string context = regexContext.Match(statement).Value;
                    string elename = statement.Replace(context, "");
                    try
                    {
                        // The suffix is split on underscores and its third segment is kept: for
                        // "_c_c0_fals" that is "c0". The replacement chain then runs on that
                        // segment.
                        if (year > 0)
                            context = context.Split('_')[2].Replace("c_c0", year.ToString()).Replace("c_c1", (year - 1).ToString()).Replace("c_c2", (year - 2).ToString()).Replace("_c_fals", "");
                        else context = context.Split('_')[2].Replace("c_c0", "0").Replace("c_c1", "1").Replace("c_c2", "2").Replace("_c_fals", "");

                        // FactValueDic is keyed by the whole token. A token without a fact throws
                        // here and is handled by the catch below.
                        Item fact = this.Item.FactValueDic[m.Value];
                        // Duplicate tokens for the same fact are added once, compared by fact
                        // reference.
                        if (!CountItems.Exists(i => i.Item == fact))
                            CountItems.Add(new CountItemForVipModel(instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(elename), ""), context, Round(fact.Value, fact.Decimals), factMap, fact));
                    }
                    catch
                    {
                        // A token with no fact is added with a fixed text instead of a value, and
                        // without a fact, so it has no mappings. Label and context are compared so
                        // the placeholder is not repeated. A failing label lookup drops the token
                        // silently.
                        try
                        {
                            if (!CountItems.Exists(i => i.ZhLabel == instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(elename), "") && i.Context == context && i.Value == "减"))
                                CountItems.Add(new CountItemForVipModel(instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(elename), ""), context, "减", factMap));
                        }
                        catch (Exception)
                        {
                        }

                    }
                }
                // Mappings match MainItem's name, namespace, context and unit, so only the main
                // fact's cells are visited.
                if (factMap != null && factMap.Count > 0 && MainItem != null)
                {
                    this.relatedFactMappings = factMap.Where(m => m.Fact != null && m.Fact.Name == MainItem.Name && m.Fact.Namespace == MainItem.Namespace && (m.Fact is Item) && (m.Fact as Item).ContextRefName == MainItem.ContextRefName && (m.Fact as Item).UnitRefName == MainItem.UnitRefName).ToList();
                }
            }
            /// <summary>
            /// 中文化数值
            /// </summary>
            /// <param name="oldValue">旧值</param>
            /// <param name="dec">小数位数（精确度）</param>
            /// <returns></returns>
            string Round(string oldValue, int dec)
            {
                try
                {
                    // Parsed here only as a test. The value is converted again below for rounding.
                    double num = Convert.ToDouble(oldValue);
                    if (Double.IsInfinity(num)) throw new Exception();
                }
                catch { return oldValue; }
                if (dec > 0) return Math.Round(Convert.ToDouble(oldValue), dec).ToString("f" + dec.ToString());
                else return Math.Round(Convert.ToDouble(oldValue), 0).ToString("f0");

            }
            public Equation Item { get; private set; }
            public Item MainItem { get; private set; }
            public string ZhLabel { get; private set; }
            /// <summary>
            /// Statement for display: each fact token is replaced by its label followed by the
            /// context suffix, with the "instant_", "duration_", "_c_fals" and "c_c0" pieces
            /// removed. A token whose label lookup fails stays as raw text.
            /// </summary>
            public string Statement
            {
                get
                {
                    string statementZh = Item.Statement;
                    foreach (Match match in regex.Matches(Item.Statement))
                    {
                        string statement = match.Value;
                        string context = regexContext.Match(statement).Value;
                        string elementName = statement.Replace(context, "");
                        try
                        {
                            //替换文本
                            statementZh = statementZh.Replace(match.Value, instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(elementName), "") + context.Replace("instant_", "").Replace("duration_", "").Replace("_c_fals", "").Replace("c_c0", ""));
                        }
                        catch { }
                    }
                    return statementZh;
                }
            }
            /// <summary>
            /// Statement for the export file: each token becomes its label, a colon, the fact's raw
            /// value and a full stop. A token without a fact gets a fixed text in place of the
            /// value.
            /// </summary>
            public string StatementForExport
            {
                get
                {
                    string statementZh = Item.Statement;
                    foreach (Match match in regex.Matches(Item.Statement))
                    {
                        string statement = match.Value;
                        string context = regexContext.Match(statement).Value;
                        string elementName = statement.Replace(context, "");
                        try
                        {
                            //替换文本
                            statementZh = statementZh.Replace(match.Value, instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(elementName), "") + "：" + Item.FactValueDic[match.Value].Value + "。");
                        }
                        catch
                        {
                            statementZh = statementZh.Replace(match.Value, instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(elementName), "") + "：空缺值" + "。");
                        }
                    }
                    // The statement's line-break-and-tab separators become " = ", so a two-sided
                    // statement reads as one equation line.
                    statementZh = statementZh.Replace("\r\n\t", " = ");
                    return statementZh;
                }
            }
            /// <summary>
            /// Both sides are rounded to the precision reported by GetDimention. Text that does not
            /// parse is passed through unchanged by Round.
            /// </summary>
            public string RightValue
            {
                get
                {
                    return Round(Item.RightValue().ToString(), Item.GetDimention());
                }
            }
            public string LeftValue
            {
                get
                {
                    return Round(Item.LeftValue().ToString(), Item.GetDimention());
                }
            }
            public string ErrorMsg
            {
                get { return String.Format("左值为：{0}，右值为：{1}", LeftValue, RightValue); }
            }
            /// <summary>
            /// Terms found in the statement, in order of first appearance, each at most once per
            /// fact.
            /// </summary>
            public List<CountItemForVipModel> CountItems { get; private set; }
            /// <summary>
            /// 选中下一个对应的单元格
            /// </summary>
            public void SelectNext()
            {
                // Same cyclic selection as the summation row, over the main fact's mappings.
                if (relatedFactMappings == null || relatedFactMappings.Count == 0) return;

                currentIndex++;
                if (currentIndex >= relatedFactMappings.Count) currentIndex = 0;
                FactDocMappingInfo m = relatedFactMappings[currentIndex];
                if (m.MappedCC != null)
                {
                    try
                    {
                        using (Range rc = m.MappedCC.Range)
                        {
                            rc.Select();
                        }
                    }
                    catch { }
                }
                else if (m.MappedCell != null)
                {
                    try
                    {
                        using (Range rc = m.MappedCell.Range)
                        {
                            rc.Select();
                        }
                    }
                    catch
                    {
                    }
                }
            }
            List<FactDocMappingInfo> relatedFactMappings;
            int currentIndex = -1;
            XbrlInstance instance;
            /// <summary>
            /// Shared by every instance and built once in the static constructor. Both constructor
            /// parsing and the Statement properties depend on them.
            /// </summary>
            static Regex regex;
            static Regex regexContext;
            static EquationErrorModel()
            {
                // A token is an optional "draft_" prefix, then a prefix:name pair of word
                // characters or hyphens, then an optional context suffix. The suffix is "_c_c", a
                // digit and "_fals", with an optional "instant_" after the first underscore.
                // regexContext matches that suffix only at the end of a token.
                regex = new Regex(@"(draft_)?[\w\-]+:[\w\-]+(_(instant_)?c_c\d_fals)?");
                regexContext = new Regex(@"_(instant_)?c_c\d_fals$");
            }
        }
        /// <summary>
        /// VIP详细校验信息，包含的值
        /// </summary>
        public class CountItemForVipModel
        {
            /// <summary>
            /// Formats one equation term. A value that parses as a number is shown with the fact's
            /// decimals, or with none when there is no fact or Decimals is not positive. Example:
            /// "3.14159" with Decimals 2 gives "3.14". Text that does not parse, such as the
            /// placeholder for a missing fact, is stored as given.
            /// </summary>
            internal CountItemForVipModel(string zHLabel, string context, string value, List<FactDocMappingInfo> factMap, Item item = null)
            {
                currentIndex = -1;

                double number;
                bool success = Double.TryParse(value, out number);
                var count = 0;
                if (item != null && item.Decimals > 0) count = item.Decimals;
                if (success)
                {
                    Value = number.ToString("f" + count);
                }
                else
                    Value = value;
                ZhLabel = zHLabel;
                Context = context;
                this.Item = item;
                // Mappings exist only when a fact was passed, so placeholder terms cannot be
                // navigated.
                if (factMap != null && factMap.Count > 0 && this.Item != null)
                {
                    this.relatedFactMappings = factMap.Where(m => m.Fact == this.Item).ToList();
                }
            }
            public Item Item { get; private set; }
            public string Value { get; private set; }
            public string ZhLabel { get; private set; }
            public string Context { get; private set; }

            List<FactDocMappingInfo> relatedFactMappings;
            /// <summary>
            /// Set to -1 by the constructor, so the first SelectNext picks index 0.
            /// </summary>
            int currentIndex;
            /// <summary>
            /// 选中下一个对应的单元格
            /// </summary>
            public void SelectNext()
            {
                if (relatedFactMappings == null || relatedFactMappings.Count == 0) return;

                currentIndex++;
                if (currentIndex >= relatedFactMappings.Count) currentIndex = 0;
                FactDocMappingInfo m = relatedFactMappings[currentIndex];
                if (m.MappedCC != null)
                {
                    try
                    {
                        using (Range rc = m.MappedCC.Range)
                        {
                            rc.Select();
                        }
                    }
                    catch { }
                }
                else if (m.MappedCell != null)
                {
                    try
                    {
                        using (Range rc = m.MappedCell.Range)
                        {
                            rc.Select();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }



        /// <summary>
        /// 数据填报格式校验
        /// </summary>
        public class InputErrorModel
        {
            /// <summary>
            /// Row for an item whose value does not match its required format. It keeps the single
            /// mapping that ShowValidationResult already found, and the message is a fixed text.
            /// </summary>
            internal InputErrorModel(Item item, XbrlInstance xbrlInstance, FactDocMappingInfo factMap)
            {
                this.Item = item;
                this.factMap = factMap;
                ZhLabel = xbrlInstance.Taxonomy.GetZhLabel(this.Item.SchemaElement, "");
            }
            public string Message
            {
                get
                {
                    return "输入值与格式要求不一致。";
                }
            }
            public string ZhLabel { get; private set; }
            public Item Item { get; private set; }
            FactDocMappingInfo factMap;
            /// <summary>
            /// Selects the one mapped spot every time. There is no cycling, since there is only one
            /// mapping.
            /// </summary>
            public void Select()
            {
                if (factMap == null) return;
                if (factMap.MappedCC != null)
                {
                    try
                    {
                        using (Range rc = factMap.MappedCC.Range)
                        {
                            rc.Select();
                        }
                    }
                    catch { }
                }
                else if (factMap.MappedCell != null)
                {
                    try
                    {
                        using (Range rc = factMap.MappedCell.Range)
                        {
                            rc.Select();
                        }
                    }
                    catch
                    {
                    }
                }

            }
        }

        /// <summary>
        /// 存在性校验错误信息
        /// </summary>
        public class ExistenceErrorModel
        {
            /// <summary>
            /// Row for a required fact that is missing. The label falls back to the raw concept
            /// name when the taxonomy has no such element. The message has one of four forms,
            /// chosen by whether the rule has a condition and whether it has a Regex. The Regex
            /// forms end with a colon, and this model does not append the allowed values itself.
            /// </summary>
            internal ExistenceErrorModel(ExistenceError existenceError, XbrlInstance xbrlInstance, List<FactDocMappingInfo> factMap)
            {
                currentIndex = -1;
                this.Item = existenceError;
                var taxonomy = xbrlInstance.Taxonomy;
                Element element = taxonomy.GetElement(existenceError.Existence.Concept);
                if (element != null)
                    ZhLabel = taxonomy.GetZhLabel(element, "");
                else ZhLabel = existenceError.Existence.Concept;
                if (!existenceError.Existence.HasCondition())
                {
                    if (String.IsNullOrEmpty(Item.Existence.Regex))
                        Message = "应该填写此概念对应的值";
                    else
                        Message = "应该填写此概念对应的值，合法的值是：";
                }
                else
                {
                    // The condition element's label is used when the taxonomy knows that element;
                    // otherwise its raw name appears in the message.
                    Element elementCondition = taxonomy.GetElement(existenceError.Existence.Condition.Element);
                    string conditionEleName = existenceError.Existence.Condition.Element;
                    if (elementCondition != null)
                    {
                        conditionEleName = taxonomy.GetZhLabel(elementCondition, "");
                    }
                    if (String.IsNullOrEmpty(Item.Existence.Regex))
                        Message = string.Format("{0} 为：{1}时应该填写此概念对应的值", conditionEleName, existenceError.Existence.Condition.Value);
                    else
                        Message = string.Format("{0} 为：{1}时应该填写此概念对应的值，合法的值是：", conditionEleName, existenceError.Existence.Condition.Value);
                }
                if (factMap != null && factMap.Count > 0 && Item != null)
                {
                    // Fact.Name is compared with the rule's concept text. With a context set, only
                    // facts in that context match; otherwise every Item of that name does.
                    if (!String.IsNullOrEmpty(Item.Existence.Context)) this.relatedFactMappings = factMap.Where(m => m.Fact.Name == Item.Existence.Concept && m.Fact is Item && (m.Fact as Item).ContextRefName == Item.Existence.Context).ToList();
                    else this.relatedFactMappings = factMap.Where(m => m.Fact.Name == Item.Existence.Concept && m.Fact is Item).ToList();
                }
            }
            public ExistenceError Item { get; private set; }
            public string Message { get; private set; }
            public string ZhLabel { get; private set; }

            List<FactDocMappingInfo> relatedFactMappings;
            int currentIndex;
            /// <summary>
            /// 选中下一个对应的单元格
            /// </summary>
            public void SelectNext()
            {
                if (relatedFactMappings == null || relatedFactMappings.Count == 0) return;

                currentIndex++;
                if (currentIndex >= relatedFactMappings.Count) currentIndex = 0;
                FactDocMappingInfo m = relatedFactMappings[currentIndex];
                if (m.MappedCC != null)
                {
                    try
                    {
                        using (Range rc = m.MappedCC.Range)
                        {
                            rc.Select();
                        }
                    }
                    catch { }
                }
                else if (m.MappedCell != null)
                {
                    try
                    {
                        using (Range rc = m.MappedCell.Range)
                        {
                            rc.Select();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// 结构化错误信息
        /// </summary>
        public class StructureErrorModel
        {
            /// <summary>
            /// Row for a structural error. The label comes from the item or tuple's taxonomy label,
            /// or from the context or unit id. The checks run in this order, so an error
            /// implementing several interfaces takes the first that matches. Only item errors set
            /// Item, so only they get mappings and can be navigated.
            /// </summary>
            internal StructureErrorModel(XbrlErrorBase err, XbrlInstance xbrlInstance, List<FactDocMappingInfo> factMap)
            {
                currentIndex = -1;
                var taxonomy = xbrlInstance.Taxonomy;
                if (err is IItemError)
                {
                    Item = (err as IItemError).Item;
                    ZhLabel = taxonomy.GetZhLabel(Item.SchemaElement, "");
                }
                else if (err is IContextError)
                {
                    ZhLabel = (err as IContextError).Context.Id;
                }
                else if (err is IUnitError)
                {
                    ZhLabel = (err as IUnitError).Unit.Id;
                }
                else if (err is ITupleError)
                {
                    XBRLKernel.Tuple tuple = (err as ITupleError).Tuple;
                    ZhLabel = taxonomy.GetZhLabel(tuple.SchemaElement, "");
                }
                // The message is the kernel's own text for the error.
                Message = err.ErrorMessage;
                if (factMap != null && factMap.Count > 0 && Item != null)
                {
                    this.relatedFactMappings = factMap.Where(m => m.Fact == Item).ToList();
                }
            }
            public string Message { get; private set; }
            public string ZhLabel { get; private set; }
            public Item Item { get; private set; }
            List<FactDocMappingInfo> relatedFactMappings;
            int currentIndex;
            /// <summary>
            /// 选中下一个对应的单元格
            /// </summary>
            public void SelectNext()
            {
                if (relatedFactMappings == null || relatedFactMappings.Count == 0) return;

                currentIndex++;
                if (currentIndex >= relatedFactMappings.Count) currentIndex = 0;
                FactDocMappingInfo m = relatedFactMappings[currentIndex];
                if (m.MappedCC != null)
                {
                    try
                    {
                        using (Range rc = m.MappedCC.Range)
                        {
                            rc.Select();
                        }
                    }
                    catch { }
                }
                else if (m.MappedCell != null)
                {
                    try
                    {
                        using (Range rc = m.MappedCell.Range)
                        {
                            rc.Select();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }

        /// <summary>
        /// 重复项错误模型
        /// </summary>
        public class RepeatItemsModel
        {
            /// <summary>
            /// Row for a group of facts reported more than once. The group must contain at least
            /// one item, because the label and context come from its first element. The year is
            /// taken from the context name relative to the report year, and any failure in that
            /// step gives a fixed text instead. Mappings cover every fact in the group.
            /// </summary>
            internal RepeatItemsModel(List<Item> repeatItems, XbrlInstance xbrlInstance, PRILATO.Common.XbrlInfo info, List<FactDocMappingInfo> factMap)
            {
                currentIndex = -1;
                EleName = repeatItems[0].GetZhLabel();
                Context = repeatItems[0].ContextRefName;
                var taxonomy = xbrlInstance.Taxonomy;
                string year = "";
                try
                {
                    // The third underscore segment of the context name carries the period.
                    year = Context.Split(new char[] { '_' })[2];
                    if (year.Contains("instant"))
                    {
                        // For an instant segment, the regex match is stripped and cut to its last
                        // character. A digit is then subtracted from the base year, and the
                        // literal "instant" stands for the base year itself.
                        Regex regexYear = new Regex(@"c_c\d$<?!instant");
                        string tempYear = regexYear.Match(year).Value.Replace("instant_", "").Replace("c_c", "");
                        tempYear = tempYear.Remove(0, tempYear.Length - 1);
                        // The base year is ReportYear when it is above 2000; otherwise the year of
                        // the GongGaoRiQi date is used.
                        int tempReportYear = info.ReportYear > 2000 ? info.ReportYear : info.GongGaoRiQi.Year;
                        if (tempYear == "instant")
                            year = tempReportYear.ToString();
                        else
                            year = (tempReportYear - Convert.ToInt32(tempYear)).ToString();
                    }
                    else
                    {
                        // For other segments, only the last character counts. "c" gives the base
                        // year, and a digit n gives the base year minus n, so "c1" yields the year
                        // before it.
                        string tempYear = year.Remove(0, year.Length - 1);
                        int tempReportYear = info.ReportYear > 2000 ? info.ReportYear : info.GongGaoRiQi.Year;
                        if (tempYear == "c") year = tempReportYear.ToString();
                        else year = (tempReportYear - Convert.ToInt32(tempYear)).ToString();
                    }

                }
                catch
                {
                    // Any failure, such as a short context name or a last character that is not a
                    // digit, shows a fixed text as the year.
                    year = "不明确";
                }
                Year = year;
                // EleName already holds a label. When no element has that text, ZhLabel is simply
                // EleName.
                Element element = taxonomy.GetElement(EleName);
                if (element != null)
                    ZhLabel = taxonomy.GetZhLabel(element, "");
                else ZhLabel = EleName;
                Message = "请再次检查";
                if (factMap != null && factMap.Count > 0 && repeatItems != null && repeatItems.Count > 0)
                {
                    // Containment is by fact reference, so every duplicate in the group is visited
                    // in turn by SelectNext.
                    relatedFactMappings = factMap.Where(m => repeatItems.Contains<Fact>(m.Fact)).ToList();
                }
            }
            public string EleName { get; private set; }
            public string Year { get; private set; }
            public string Context { get; private set; }
            public string Message { get; private set; }
            public string ZhLabel { get; private set; }

            List<FactDocMappingInfo> relatedFactMappings;


            int currentIndex;
            /// <summary>
            /// 选中下一个对应的单元格
            /// </summary>
            public void SelectNext()
            {
                if (relatedFactMappings == null || relatedFactMappings.Count == 0) return;

                currentIndex++;
                if (currentIndex >= relatedFactMappings.Count) currentIndex = 0;
                FactDocMappingInfo m = relatedFactMappings[currentIndex];
                if (m.MappedCC != null)
                {
                    try
                    {
                        using (Range rc = m.MappedCC.Range)
                        {
                            rc.Select();
                        }
                    }
                    catch { }
                }
                else if (m.MappedCell != null)
                {
                    try
                    {
                        using (Range rc = m.MappedCell.Range)
                        {
                            rc.Select();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// 一致性断言校验结果模型
        /// </summary>
        public class AssertionResultModel
        {
            /// <summary>
            /// Row for one assertion result. Mappings come from the result's facts when it has any;
            /// otherwise from facts whose qualified name is in its concept list. With neither, or
            /// with an empty factMap, the row has no mappings.
            /// </summary>
            internal AssertionResultModel(XbrlInstance xbrlInstance, AssertionResult result, List<FactDocMappingInfo> factMap)
            {
                currentIndex = -1;
                this.Result = result;

                if (factMap != null && factMap.Count > 0)
                {
                    if (result.Items != null && result.Items.Count > 0)
                    {
                        relatedFactMappings = factMap.Where(m => result.Items.Contains<Fact>(m.Fact)).ToList();
                    }
                    else if (result.Concepts != null && result.Concepts.Count > 0)
                    {
                        relatedFactMappings = factMap.Where(m => result.Concepts.Contains(m.Fact.QualifiedName)).ToList();
                    }
                }
            }
            public AssertionResult Result { get; private set; }
            /// <summary>
            /// Looked up from the assertion id on every access, so sorting, colour and tooltip all
            /// share one source of truth.
            /// </summary>
            internal RuleLevel RuleLevel
            {
                get
                {
                    return RuleLevelHelper.GetLevel(Result.Assertion.Id);
                }
            }
            /// <summary>
            /// Red for error-level rules, orange for all others, satisfied results included. A new
            /// brush is built on each read.
            /// </summary>
            public SolidColorBrush MsgForeground
            {
                get
                {
                    if (RuleLevel == RuleLevel.Error) return new SolidColorBrush(Colors.Red);
                    else return new SolidColorBrush(Colors.Orange);
                }
            }
            /// <summary>
            /// Satisfied results get a pass text, and failures get a text that depends on whether
            /// the rule is error level.
            /// </summary>
            public string ToolTip
            {
                get
                {
                    if (Result.Satisfied) return "断言校验通过。";
                    else if (RuleLevel == RuleLevel.Error) return "断言校验未通过，点击结果将跳转到第一个关联的单元格";
                    else return "断言校验未通过（非强制规则），点击结果将跳转到第一个关联的单元格";
                }
            }

            List<FactDocMappingInfo> relatedFactMappings;


            int currentIndex;
            /// <summary>
            /// 选中下一个对应的单元格
            /// </summary>
            public void SelectNext()
            {
                if (relatedFactMappings == null || relatedFactMappings.Count == 0) return;

                currentIndex++;
                if (currentIndex >= relatedFactMappings.Count) currentIndex = 0;
                FactDocMappingInfo m = relatedFactMappings[currentIndex];
                if (m.MappedCC != null)
                {
                    try
                    {
                        using (Range rc = m.MappedCC.Range)
                        {
                            rc.Select();
                        }
                    }
                    catch { }
                }
                else if (m.MappedCell != null)
                {
                    try
                    {
                        using (Range rc = m.MappedCell.Range)
                        {
                            rc.Select();
                        }
                    }
                    catch
                    {
                    }
                }
            }
        }
        /// <summary>
        /// 导出详细数据校验信息文件
        /// </summary>
        private void ExportValidationResult()
        {
            string fileName = SelectFileToExport();
            if (String.IsNullOrEmpty(fileName)) return;
            StringBuilder sb = new StringBuilder();
            sb.AppendLine
                ("校验时间：" + DateTime.Now.ToString("yyyy年MM月dd日 HH:mm:ss") + "\r\n");
            ExportSummationErrors(sb);
            ExportEquationErrors(sb);
            ExportExistenceErrors(sb);
            ExportStructureErrors(sb);
            ExportAssertion(sb);

            try
            {
                System.IO.File.WriteAllText(fileName, sb.ToString(), Encoding.UTF8);
            }
            catch (Exception ee)
            {
                System.Windows.MessageBox.Show(String.Format("导出文件时出现错误：{0}", ee.Message));
            }
        }
        /// <summary>
        /// 选择待写入的文件
        /// </summary>
        /// <returns>写入的文件名(全路径)</returns>
        private string SelectFileToExport()
        {
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.AddExtension = true;
            sfd.DefaultExt = "txt";
            sfd.OverwritePrompt = true;
            sfd.CheckFileExists = false;
            sfd.OverwritePrompt = true;
            string fileName = "校验信息";
            if (!String.IsNullOrEmpty(fileName)) sfd.FileName = fileName;
            sfd.Filter = "文本文件（*.txt）|*.txt";
            sfd.Title = "导出选中的图片资源";
            while (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                var path = sfd.FileName;
                if (System.IO.File.Exists(path) && PRILATO.Common.Utils.WinAPI.IsFileOpened(path))
                {
                    System.Windows.MessageBox.Show("文件正在被使用，请重新选择文件名。");
                    continue;
                }
                return path;
            }
            return null;
        }
        /// <summary>
        /// 导出求和校验结果
        /// </summary>
        private void ExportSummationErrors(StringBuilder sb)
        {
            if (SummationErrors != null && SummationErrors.Count > 0)
            {
                sb.AppendLine("求和校验问题");
                foreach (SummationErrorModel err in SummationErrors)
                {
                    sb.AppendLine("具体问题项：" + err.ZhLabel + "（上下文）");
                    string order = "计算过程：";
                    foreach (CountItemModel count in err.CountItems)
                    {
                        order += count.ZhLabel + "：" + count.Value + "+";
                    }
                    // Drops the trailing "+" left after the last term.
                    order = order.Remove(order.Length - 1, 1);
                    order += " = " + err.ZhLabel + "：" + err.ReportValue + "。";
                    sb.AppendLine(order + "\r\n");
                }
                sb.AppendLine();
            }
        }
        /// <summary>
        /// 导出等式校验结果
        /// </summary>
        private void ExportEquationErrors(StringBuilder sb)
        {
            if (EquationErrors != null && EquationErrors.Count > 0)
            {
                sb.AppendLine("等式校验问题");
                foreach (EquationErrorModel err in EquationErrors)
                {
                    sb.AppendLine("具体问题项：" + err.ZhLabel + "（上下文）");
                    sb.AppendLine("计算过程：" + err.StatementForExport + "\r\n");
                }
                sb.AppendLine();
            }
        }
        /// <summary>
        /// 导出存在性校验结果
        /// </summary>
        private void ExportExistenceErrors(StringBuilder sb)
        {
            if (ExistenceErrors != null && ExistenceErrors.Count > 0)
            {
                sb.AppendLine("存在性校验问题");
                foreach (ExistenceErrorModel err in ExistenceErrors)
                {
                    sb.AppendLine("具体问题项：" + err.ZhLabel + "：" + err.Message + "\r\n");
                }
                sb.AppendLine();
            }
        }
        /// <summary>
        /// 导出结构化校验结果
        /// </summary>
        private void ExportStructureErrors(StringBuilder sb)
        {
            if (StructureErrors != null && StructureErrors.Count > 0)
            {
                sb.AppendLine("结构化校验问题");
                foreach (StructureErrorModel err in StructureErrors)
                {
                    sb.AppendLine("具体问题项：" + err.ZhLabel + "：" + err.Message + "\r\n");
                }
                sb.AppendLine();
            }
        }

        /// <summary>
        /// 导出一致性断言校验结果
        /// </summary>
        private void ExportAssertion(StringBuilder sb)
        {
            if (AssertionResults != null && AssertionResults.Count > 0)
            {
                sb.AppendLine("一致性断言校验");
                foreach (AssertionResultModel result in AssertionResults)
                {
                    sb.AppendLine(result.Result.Message + "\r\n");
                }
                sb.AppendLine();
            }
        }

        /// <summary>
        /// 显示所选求和校验错误
        /// </summary>
        /// <param name="err"></param>
        private void ShowSelectedSummationError(SummationErrorModel err)
        {
            SelectedSummationError = err;
            CurrentView = View.SummationErrorDetail;
        }
        /// <summary>
        /// 显示所选等式校验错误
        /// </summary>
        /// <param name="err"></param>
        private void ShowSelectedEquationError(EquationErrorModel err)
        {
            SelectedEquationError = err;
            CurrentView = View.EquationErrorDetail;
        }


        /// <summary>
        /// 显示校验错误列表
        /// </summary>
        private void ShowErrorList()
        {
            CurrentView = View.ErrorList;
        }
        /// <summary>
        /// Disposes the selection wrapper it receives. If the active window is not in print layout,
        /// it switches to print layout and unsubscribes the handler, so the switch happens only
        /// once.
        /// </summary>
        private void Application_WindowSelectionChange(Selection selection)
        {
            selection.Dispose();
            using (Window ac = wordDoc.ActiveWindow)
            {
                if (ac.View.Type != WdViewType.wdPrintView)
                {
                    ac.View.Type = WdViewType.wdPrintView;
                    if (wordApp != null)
                        wordApp.WindowSelectionChangeEvent -= new Application_WindowSelectionChangeEventHandler(Application_WindowSelectionChange);
                }
            }
        }
        /// <summary>
        /// Disposes the document wrapper held for selection. Errors are ignored, and the field is
        /// not cleared.
        /// </summary>
        public void Release()
        {
            if (wordDoc != null)
            {
                try
                {
                    wordDoc.Dispose();
                }
                catch { }
            }
        }


        #region Commands

        public GalaSoft.MvvmLight.Command.RelayCommand ExportValidationResultCommand { get; private set; }
        public GalaSoft.MvvmLight.Command.RelayCommand<SummationErrorModel> ShowSelectedSummationErrorCommand { get; private set; }
        public GalaSoft.MvvmLight.Command.RelayCommand<EquationErrorModel> ShowSelectedEquationErrorCommand { get; private set; }
        public GalaSoft.MvvmLight.Command.RelayCommand ShowErrorListCommand { get; private set; }
        public GalaSoft.MvvmLight.Command.RelayCommand NavNextErrorCommand { get; private set; }
        public GalaSoft.MvvmLight.Command.RelayCommand NavNextWarnCommand { get; private set; }

        #endregion

        #region 断言辅助

        /// <summary>
        /// 跳转到下一个断言错误
        /// </summary>
        private void NavToNextAssertionError()
        {
            if (assertionErrors == null || assertionErrors.Count == 0) return;
            this.currentAssertionErrorIndex++;
            if (currentAssertionErrorIndex >= assertionErrors.Count) currentAssertionErrorIndex = 0;
            AssertionResultModel temp = assertionErrors[currentAssertionErrorIndex];
            // Each assertion keeps its own cell cursor, so the second full cycle visits its next
            // mapped cell, not the first one again.
            temp.SelectNext();
            view.TvAssertionResults.SelectedItem = temp;
            view.TvAssertionResults.ScrollIntoView(temp);
        }
        /// <summary>
        /// 跳转到下一个断言警告
        /// </summary>
        private void NavToNextAssertionWarn()
        {
            if (assertionWarns == null || assertionWarns.Count == 0) return;
            this.currentAssertionWarnIndex++;
            if (currentAssertionWarnIndex >= assertionWarns.Count) currentAssertionWarnIndex = 0;
            AssertionResultModel temp = assertionWarns[currentAssertionWarnIndex];
            temp.SelectNext();
            view.TvAssertionResults.SelectedItem = temp;
            view.TvAssertionResults.ScrollIntoView(temp);
        }

        #endregion

    }
}
