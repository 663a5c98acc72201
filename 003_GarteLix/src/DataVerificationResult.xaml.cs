/*
 * Builds and shows a WPF window that reports the failed checks from a data verification run over
 * an XBRL instance: summation mismatches, failed equations, unfilled or badly formatted items, and
 * unrecognised element names. SetData must be called first; it wraps each raw result in a nested
 * display model, stores the lists in change-notifying properties bound through DataContext, and
 * shows only the sections that have entries. The detail buttons swap the main panel for a detail
 * panel bound to SelectedSumItem or SelectedEqItem, and the return button swaps it back. The
 * export button writes the same lists as text to a temporary file and copies it to a path the user
 * picks.
 */
using IxlaLix.ReportSystem.Common;
using IxlaLix.ReportSystem.WordAddinCommon;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Text;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Shapes;
using Item = XBRLKernel.Item;
using MessageBox = System.Windows.MessageBox;
using Path = System.IO.Path;

namespace GarteLix
{
    /// <summary>
    /// DataVerificationResult.xaml 的交互逻辑
    /// </summary>
    public partial class DataVerificationResult : Window, INotifyPropertyChanged
    {
        /// <summary>
        /// Backing list of failed equation checks; replaced as a whole by SetData, never edited in
        /// place, so each change goes through the setter and raises PropertyChanged.
        /// </summary>
        List<EquationItemModel> equationResult;

        public List<EquationItemModel> EquationResult
        {
            get { return equationResult; }
            set
            {
                equationResult = value;
                OnPropertyChanged("EquationResult");
            }
        }

        List<SummationItemsModel> sumItemModels;

        public List<SummationItemsModel> SumItemModels
        {
            get { return sumItemModels; }
            set
            {
                sumItemModels = value;
                OnPropertyChanged("SumItemModels");
            }
        }

        List<IllegalItemsModel> illegalItems;

        public List<IllegalItemsModel> IllegalItems
        {
            get { return illegalItems; }
            set
            {
                illegalItems = value;
                OnPropertyChanged("IllegalItems");
            }
        }

        List<Object> unassignedItems;

        public List<Object> UnassignedItems
        {
            get { return unassignedItems; }
            set
            {
                unassignedItems = value;
                OnPropertyChanged("UnassignedItems");
            }
        }

        public DataVerificationResult()
        {
            InitializeComponent();
            // Binding to the window itself lets the XAML bind directly to EquationResult,
            // SumItemModels, IllegalItems, UnassignedItems and the two selected-item properties.
            DataContext = this;
            PreviewMouseWheel += OnPreviewMouseWheel;
        }

        /// <summary>
        /// Scrolls the outer scrollviewer during the tunnelling preview phase, so the wheel moves
        /// the whole report rather than whichever inner list sits under the mouse.
        /// </summary>
        private void OnPreviewMouseWheel(object sender, MouseWheelEventArgs e)
        {
            var scrollviewer = this.scrollviewer;
            if (scrollviewer == null) return;
            // Moves half the wheel delta per notch, e.g. a Delta of 120 scrolls 60 units up, and a
            // Delta of -120 scrolls 60 units down.
            var delta = Math.Abs(e.Delta / 2);
            double pos = 0;
            if (e.Delta > 0)
                pos = Math.Max(0, scrollviewer.VerticalOffset - delta);
            else
                pos = Math.Min(scrollviewer.ScrollableHeight, scrollviewer.VerticalOffset + delta);
            // At the top or bottom limit the position does not change, so the event is left
            // unhandled and keeps travelling to inner controls.
            if (pos != scrollviewer.VerticalOffset)
            {
                scrollviewer.ScrollToVerticalOffset(pos);
                e.Handled = true;
            }
        }

        /// <summary>
        /// Fills every result list and toggles section visibility; name must split on '_' into at
        /// least three non-empty parts, the second being the period type and the third the report
        /// date, or this throws.
        /// </summary>
        public void SetData(XBRLKernel.XbrlInstance instance, List<XBRLKernel.SummationItems> sumItems,
            List<UnassignedItem> unassignedItems, List<XBRLKernel.Item> invalidItems,
            List<IxlaLix.ReportSystem.WordAddinCommon.Equation> equationErrorResult,
            List<string[]> illegalItems, string name)
        {
            // Resets all four lists first so results from an earlier call never remain when the
            // matching input is null or empty.
            SumItemModels = new List<SummationItemsModel>();
            EquationResult = new List<EquationItemModel>();
            UnassignedItems = new List<Object>();
            IllegalItems = new List<IllegalItemsModel>();

            //日期由名称按照,时点类型的进行
            string typeStr = name.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries)[1];
            DateTime reportDate = DateTime.MinValue;
            string datestr = name.Split(new char[] { '_' }, StringSplitOptions.RemoveEmptyEntries)[2];
            // Longer date text is parsed as it stands; short text is taken as yyyyMMdd, e.g.
            // "20231231" becomes "2023-1231" after the first Insert and "2023-12-31" after the
            // second.
            if (datestr.Length > 9)
            {
                //前者是由xbrlinstance内期间标签中取得
                reportDate = Convert.ToDateTime(datestr);
            }
            else
            {
                datestr = datestr.Insert(4, "-").Insert(7, "-");
                reportDate = Convert.ToDateTime(datestr);
            }

            int reportYear = reportDate.Year;

            // A null or empty list hides its section; the same rule holds for equations and
            // illegal items below.
            if (sumItems != null && sumItems.Count > 0)
            {
                if (typeStr == "D")
                    SumItemModels = sumItems.Select(i => new SummationItemsModel(instance, i, reportYear)).ToList();
                else
                    SumItemModels = sumItems.Select(i => new SummationItemsModel(instance, i, reportYear, reportDate))
                        .ToList();
                listbox_CalError.Visibility = Visibility.Visible;
            }
            else
            {
                listbox_CalError.Visibility = Visibility.Collapsed;
            }

            if (equationErrorResult != null && equationErrorResult.Count > 0)
            {
                EquationResult = equationErrorResult.Select(i => new EquationItemModel(instance, i, reportYear)).ToList();
                listbox_VipCalError.Visibility = Visibility.Visible;
            }
            else
            {
                listbox_VipCalError.Visibility = Visibility.Collapsed;
            }

            // Unassigned and invalid items share one list of mixed model types, so one list view
            // shows both, and the export code tells them apart by type.
            List<Object> unassignItemsWithInvalidItems = new List<object>();
            if (unassignedItems != null && unassignedItems.Count > 0)
            {
                var invalidItemModels = unassignedItems.Select(i => new UnassignedItemModel(i, instance)).ToList();
                unassignItemsWithInvalidItems.AddRange(invalidItemModels);
                listView_UnassignedItems.Visibility = Visibility.Visible;
            }

            if (invalidItems != null)
                foreach (var i in invalidItems)
                {
                    unassignItemsWithInvalidItems.Add(new InvalidItemModel(i, instance));
                }

            UnassignedItems = unassignItemsWithInvalidItems;

            // The visibility set inside the unassigned branch is overridden here using the
            // combined count, so invalid items alone also show the list view.
            if (unassignItemsWithInvalidItems.Count > 0)
                listView_UnassignedItems.Visibility = Visibility.Visible;
            else
                listView_UnassignedItems.Visibility = Visibility.Collapsed;

            // Only the first string of each array is used, as the element name.
            if (illegalItems != null && illegalItems.Count > 0)
            {
                IllegalItems = illegalItems.Select(i => new IllegalItemsModel(i[0], instance)).ToList();
                listView_IllegalItems.Visibility = Visibility.Visible;
            }
            else
            {
                listView_IllegalItems.Visibility = Visibility.Collapsed;
            }

            // Every call ends on the main panel with both detail panels hidden, even if a detail
            // panel was open before.
            detailsPanel.Visibility = Visibility.Collapsed;
            detailsVipPanel.Visibility = Visibility.Collapsed;
            panel_Main.Visibility = Visibility.Visible;
            tb_Repair.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Display model for one failed equation: the main fact and its label, the statement
        /// rewritten with labels, both sides rounded, and the distinct facts named in the
        /// statement.
        /// </summary>
        public class EquationItemModel
        {
            public EquationItemModel(XBRLKernel.XbrlInstance instance, Equation item, int year)
            {
                Item = item;
                this.instance = instance;
                // MainEx chooses whether the right-side or left-side key names the main fact in
                // FactValueDic.
                MainItem = item.FactValueDic[item.MainEx ? item.RightStr : item.LeftStr];
                ZhLabel = this.instance.Taxonomy.GetZhLabel(((XBRLKernel.Fact)item.FactValueDic[item.MainEx ? item.RightStr : item.LeftStr]).SchemaElement);
                CountItems = new List<CountItemForVipModel>();
                // Each regex match is one element token with its context; the context part is cut
                // out of the token and the rest is taken as the element name.
                foreach (System.Text.RegularExpressions.Match mt in regex.Matches(Item.Statement))
                {
                    string str = mt.Value;
                    string context = regexContext.Match(str).Value;
                    string elename = str.Replace(context, "");

                    try
                    {
                        //从这里面拿出科目和上下文，从instance里取出value，插入到Countitems里
                        if (year > 0)
                        {
                            // The third '_' segment of the context is kept and its period words
                            // become years, e.g. with year 2023, "cur" becomes "2023", "pre1"
                            // "2022", "pre2" "2021", and "ins" is removed.
                            context = context.Split(new char[] { '_' })[2].Replace("cur", year.ToString()).Replace("pre1", (year - 1).ToString())
                                .Replace("pre2", (year - 2).ToString()).Replace("ins", "");
                        }
                        else
                        {
                            // Word-based branch; reportYear from SetData is at least 1, so calls
                            // from SetData take the year branch above.
                            context = context.Split(new char[] { '_' })[2].Replace("cur", "AsOf").Replace("pre1", "BeginOf")
                                .Replace("pre2", "_ErrorFormat").Replace("ins", "");
                        }
                        // Throws when the token is not a key of FactValueDic or the context has
                        // fewer than three segments, sending control to the placeholder path
                        // below.
                        var fact = Item.FactValueDic[mt.Value];
                        // Skips a row that repeats the same label, converted context and fact, so
                        // a token used several times in the statement is listed once.
                        if (!CountItems.Exists(i =>
                            i.ZhLabel == this.instance.Taxonomy.GetZhLabel(this.instance.Taxonomy.GetElement(elename)) &&
                            i.Context == context && i.Item == fact))
                            CountItems.Add(new CountItemForVipModel(this.instance.Taxonomy.GetZhLabel(this.instance.Taxonomy.GetElement(elename)), context,
                                Round(fact.Value, fact.Decimals), fact));
                    }
                    catch
                    {
                        // When no fact value can be found, a "暂无数据" row is added once per label
                        // and context so the item still appears.
                        try
                        {
                            //如果是在instance里取不到数据了（比如导入的上期为vip版本，值是全量的），且还需要数值，就显示暂时无法取到数据
                            if (!CountItems.Exists(i =>
                                i.ZhLabel == this.instance.Taxonomy.GetZhLabel(this.instance.Taxonomy.GetElement(elename)) &&
                                i.Context == context && i.Value == "暂无数据"))
                                CountItems.Add(new CountItemForVipModel(this.instance.Taxonomy.GetZhLabel(this.instance.Taxonomy.GetElement(elename)),
                                    context, "暂无数据"));
                        }
                        catch (Exception)
                        {
                            // If even the label lookup throws, the token is left out and the loop
                            // goes on to the next match.
                            continue; //版本对照存在问题，跳过当前这条继续执行显示其他信息
                        }
                    }
                }
            }

            /// <summary>
            /// Both regexes are built once for the type and shared by all instances and by the
            /// Statement properties.
            /// </summary>
            static EquationItemModel()
            {
                regex = new System.Text.RegularExpressions.Regex("STATEMENT_ITEM_PATTERN");
                regexContext = new System.Text.RegularExpressions.Regex("CONTEXT_PATTERN");
            }

            XBRLKernel.XbrlInstance instance;

            static System.Text.RegularExpressions.Regex regex;
            static System.Text.RegularExpressions.Regex regexContext;

            public IxlaLix.ReportSystem.WordAddinCommon.Equation Item { get; private set; }

            public XBRLKernel.Item MainItem { get; private set; }

            public string ZhLabel { get; private set; }

            /// <summary>
            /// Statement for display: each token becomes its Chinese label plus its context with
            /// "_cur" and "_pre1" removed; a token whose lookup throws stays unchanged.
            /// </summary>
            public string Statement
            {
                get
                {
                    // Replace works on the running text while matches come from the original
                    // statement, so each replacement swaps every copy of that token at once.
                    string state = Item.Statement;
                    foreach (System.Text.RegularExpressions.Match mt in regex.Matches(Item.Statement))
                    {
                        string str = mt.Value;
                        string context = regexContext.Match(str).Value;
                        string elename = str.Replace(context, "");

                        try
                        {
                            state = state.Replace(mt.Value, instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(elename)) +
                                                            context.Replace("_cur", "").Replace("_pre1", ""));
                        }
                        catch { }
                    }

                    return state;
                }
            }

            /// <summary>
            /// Statement for the export file: each token becomes "label=value," from FactValueDic,
            /// or "label未关联" when the value lookup throws; spaces are removed at the end.
            /// </summary>
            public string StatementForExport
            {
                get
                {
                    string state = Item.Statement;
                    foreach (System.Text.RegularExpressions.Match mt in regex.Matches(Item.Statement))
                    {
                        string str = mt.Value;
                        string context = regexContext.Match(str).Value;
                        string elename = str.Replace(context, "");

                        try
                        {
                            state = state.Replace(mt.Value, instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(elename)) +
                                                            "="
                                                            + Item.FactValueDic[mt.Value].Value + ",");
                        }
                        catch
                        {
                            // This lookup sits in the catch and is not guarded, so an unknown
                            // element here ends the property with an exception.
                            state = state.Replace(mt.Value,
                                instance.Taxonomy.GetZhLabel(instance.Taxonomy.GetElement(elename)) + "未关联");
                        }
                    }

                    state = state.Replace(" ", "");
                    return state;
                }
            }

            /// <summary>
            /// Both sides are rounded using the count returned by Item.GetDimention.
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

            /// <summary>
            /// Message shown for the row, built from the rounded LeftValue and RightValue.
            /// </summary>
            public string ErrorMsg
            {
                get
                {
                    return string.Format("左边【{0}】不等于右边【{1}】!", LeftValue, RightValue);
                }
            }

            /// <summary>
            /// 科目详情
            /// </summary>
            public List<CountItemForVipModel> CountItems { get; private set; }

            /// <summary>
            /// Returns the text unchanged when it is not a number or is infinite; otherwise rounds
            /// it, to a whole number when dec is zero or less.
            /// </summary>
            static string Round(string oldValue, int dec)
            {
                try
                {
                    //若是Infinity，也不需要
                    var value = Convert.ToDouble(oldValue);
                    if (double.IsInfinity(value))
                    {
                        throw new Exception();
                    }
                }
                catch
                {
                    return oldValue;
                }

                // Math.Round without a mode rounds halves to even, e.g. 2.5 becomes 2 and 3.5
                // becomes 4.
                if (dec <= 0)
                {
                    var v = Math.Round(Convert.ToDouble(oldValue), 0);
                    return v.ToString("*.000000");
                }
                else
                {
                    return Math.Round(Convert.ToDouble(oldValue), dec).ToString("*." + dec);
                }
            }

        }

        /// <summary>
        /// One row of an equation's detail list: label, converted context, display value and, when
        /// found, the fact it came from.
        /// </summary>
        public class CountItemForVipModel
        {
            XBRLKernel.Item item;
            public XBRLKernel.Item Item
            {
                get
                {
                    return item;
                }
                private set
                {
                    item = value;
                }
            }

            /// <summary>
            /// value is formatted only if it parses as a double; text such as "暂无数据" is stored as
            /// given.
            /// </summary>
            public CountItemForVipModel(string zHLabel, string context, string value, XBRLKernel.Item item = null)
            {
                double val = 0;
                var valueIsNumeric = double.TryParse(value, out val);
                int dec = 0;
                // The fact's Decimals is used only when positive; a missing fact or zero or
                // negative decimals gives 0.
                if (item != null && item.Decimals > 0)
                    dec = item.Decimals;
                if (valueIsNumeric)
                    this.Value = val.ToString("*." + dec);
                else
                    this.Value = value;
                this.ZhLabel = zHLabel;
                this.Context = context;
                Item = item;
            }

            string value;
            public string Value
            {
                get
                {
                    return value;
                }
                private set
                {
                    this.value = value;
                }
            }

            string zhLabel;
            public string ZhLabel
            {
                get
                {
                    return zhLabel;
                }
                private set
                {
                    this.zhLabel = value;
                }
            }

            string context;
            public string Context
            {
                get
                {
                    return context;
                }
                private set
                {
                    this.context = value;
                }
            }

        }

        /// <summary>
        /// Display model for one failed summation: the total fact's label and converted context,
        /// the reported total, and the recomputed weighted sum of its parts.
        /// </summary>
        public class SummationItemsModel
        {
            XBRLKernel.XbrlInstance instance;
            public SummationItemsModel(XBRLKernel.XbrlInstance instance, XBRLKernel.SummationItems item, int year, DateTime? date = null)
            {
                Item = item;
                this.instance = instance;

                ZhLabel = this.instance.Taxonomy.GetZhLabel(((XBRLKernel.Fact)item.SumItem).SchemaElement);

                // The context is converted from the total fact only, and the same text is used for
                // the whole row.
                string context = item.SumItem.ContextRefName;

                try
                {
                    //年
                    if (date != null)
                    {
                        // With a date, period words become years as in the equation model and
                        // "ins" becomes the report date, e.g. 2023 and 2023-12-31 turn "ins" into
                        // "2023-12-31"; "ymd" is removed.
                        context = context.Split(new char[] { '_' })[2].Replace("cur", year.ToString()).Replace("pre1", (year - 1).ToString())
                                .Replace("pre2", (year - 2).ToString()).Replace("ins", date.Value.ToString("yyyy-MM-dd")).Replace("ymd", "");
                    }
                    //月和日
                    else
                    {
                        // Without a date the period words become descriptive text; a context with
                        // fewer than three '_' segments throws into the empty catch and is shown
                        // unchanged.
                        context = context.Split(new char[] { '_' })[2].Replace("cur", "AsOf").Replace("pre1", "BeginOf")
                            .Replace("pre2", "_ErrorFormat").Replace("ins", "_AsAtOf").Replace("ymd", "");
                    }
                }
                catch
                {

                }

                Context = context;
                // Part rows must exist before ComputeSum, which adds their WeightedValue and
                // rounds with the total fact's Decimals.
                CountItems = item.ContItems.Select(i => new CountItemModel(this.instance, i)).ToList();
                ComputeSum = Round(CountItems.Sum(i => i.WeightedValue).ToString(), item.SumItem.Decimals);
            }

            /// <summary>
            /// Same rounding as the equation model's Round but without the parse guard, so a value
            /// that is not numeric throws.
            /// </summary>
            string Round(string oldValue, int dec)
            {
                if (dec <= 0)
                {
                    var v = Math.Round(Convert.ToDouble(oldValue), 0);
                    return v.ToString("*.000000");
                }
                else
                {
                    return Math.Round(Convert.ToDouble(oldValue), dec).ToString("*." + dec);
                }
            }

            public XBRLKernel.SummationItems Item { get; private set; }

            public string ZhLabel { get; private set; }

            public string Context { get; private set; }

            /// <summary>
            /// The reported total is rounded with the same decimals as ComputeSum so both columns
            /// are formatted alike.
            /// </summary>
            public string ReportValue
            {
                get
                {
                    return Round(Item.SumItem.RoundedValue.ToString(), Item.SumItem.Decimals);
                }
            }

            public string ComputeSum { get; private set; }

            public string ErrorMsg
            {
                get
                {
                    return string.Format("【数据|期初数=【{0}】=期间明细合计=【{1}】：不相等】", this.ReportValue, this.ComputeSum);
                }
            }

            /// <summary>
            /// 科目详情
            /// </summary>
            public List<CountItemModel> CountItems { get; private set; }
        }

        /// <summary>
        /// One part of a summation: its fact, its weight shown as a sign, and its label.
        /// </summary>
        public class CountItemModel
        {
            public CountItemModel(XBRLKernel.XbrlInstance instance, XBRLKernel.ContItem countItem)
            {
                Item = countItem;
                // Weights 1 and -1 show as a bare sign; others show with their number, e.g. 0.5
                // gives "+0.5" and -0.5 gives "-0.5".
                if (Item.Weight == 1.0m)
                {
                    WeightStr = "+";
                }
                else if (Item.Weight == -1.0m)
                {
                    WeightStr = "-";
                }
                else if (Item.Weight > 0M)
                {
                    WeightStr = "+" + Item.Weight;
                }
                else
                {
                    WeightStr = Item.Weight.ToString();
                }

                ZhLabel = instance.Taxonomy.GetZhLabel(((XBRLKernel.Fact)countItem.Item).SchemaElement);
            }
            public XBRLKernel.ContItem Item { get; private set; }

            public string WeightStr { get; private set; }

            public string Value
            {
                get
                {
                    decimal val = 0;
                    // Text that does not parse as a decimal leaves val at 0, so an unreadable part
                    // counts as zero.
                    decimal.TryParse(Item.Item.Value, out val);

                    if (Item == null || Item.Item == null || Item.Item.Decimals <= 0)
                        return val.ToString("*.000000");
                    else
                        return val.ToString("*." + Item.Item.Decimals);
                }
            }

            /// <summary>
            /// Parses the formatted Value back to a decimal and multiplies by the weight, e.g. a
            /// value of 100 with weight -1 adds -100 to ComputeSum.
            /// </summary>
            public decimal WeightedValue
            {
                get
                {
                    return Convert.ToDecimal(Value) * Item.Weight;
                }
            }

            public string ZhLabel { get; private set; }
        }

        /// <summary>
        /// Row for an item that should have been filled but was not; its message depends on whether
        /// a condition and a regex are set.
        /// </summary>
        public class UnassignedItemModel
        {
            public UnassignedItemModel(IxlaLix.ReportSystem.WordAddinCommon.UnassignedItem unassignedItem, XBRLKernel.XbrlInstance xbrlInstance)
            {
                Item = unassignedItem;
                var txy = xbrlInstance.Taxonomy;

                // When the taxonomy has no element of that name, the raw name is shown as the
                // label.
                var fact = txy.GetElement(unassignedItem.Existence.Element);
                if (fact != null)
                {
                    ZhLabel = txy.GetZhLabel(fact);
                }
                else
                {
                    ZhLabel = unassignedItem.Existence.Element;
                }

                // Four message forms result: no condition or condition, each with or without a
                // regex rule.
                if (!unassignedItem.Existence.HasCondition())
                {
                    if (string.IsNullOrEmpty(Item.Existence.Regex))
                    {
                        Message = "应该填写数值，尚未填写！";
                    }
                    else
                    {
                        Message = "应该按照正则表达式填写数值，尚未填写）！";
                    }
                }
                else
                {
                    // The condition's element name falls back to the raw name the same way as the
                    // item's label.
                    var condItem = txy.GetElement(unassignedItem.Existence.Condition.Element);
                    var condText = unassignedItem.Existence.Condition.Element;
                    if (condItem != null)
                    {
                        condText = txy.GetZhLabel(condItem);
                    }

                    if (string.IsNullOrEmpty(Item.Existence.Regex))
                    {
                        Message = $"当【{condText}】等于【{unassignedItem.Existence.Condition.Value}】时，应该填写数值，尚未填写！";
                    }
                    else
                    {
                        Message = $"当【{condText}】等于【{unassignedItem.Existence.Condition.Value}】时，应该按照正则表达式填写数值，尚未填写）！";
                    }
                }
            }

            public IxlaLix.ReportSystem.WordAddinCommon.UnassignedItem Item
            {
                get;
                private set;
            }

            public string Message { get; private set; }

            public string ZhLabel { get; private set; }
        }

        /// <summary>
        /// Row for a fact whose value has the wrong format; the item must be an XBRLKernel.Fact or
        /// the cast throws.
        /// </summary>
        public class InvalidItemModel
        {
            public InvalidItemModel(XBRLKernel.Item item, XBRLKernel.XbrlInstance xbrlInstance)
            {
                Item = item;
                Message = "数值格式错误";
                var txy = xbrlInstance.Taxonomy;
                ZhLabel = txy.GetZhLabel(((XBRLKernel.Fact)item).SchemaElement);
            }

            public XBRLKernel.Item Item
            {
                get;
                private set;
            }

            public string Message { get; private set; }

            public string ZhLabel { get; private set; }
        }

        /// <summary>
        /// Row for an element name that could not be matched; the label falls back to the name
        /// itself.
        /// </summary>
        public class IllegalItemsModel
        {
            public IllegalItemsModel(string illegalItem, XBRLKernel.XbrlInstance xbrlInstance)
            {
                EleName = illegalItem;
                var txy = xbrlInstance.Taxonomy;
                var ele = txy.GetElement(EleName);
                if (ele != null)
                {
                    ZhLabel = txy.GetZhLabel(ele);
                }
                else
                {
                    ZhLabel = EleName;
                }

               Message = "未能识别此科目，请检查！";
            }

            public string EleName { get; private set; }

            public string Message { get; private set; }

            public string ZhLabel { get; private set; }
        }

        /// <summary>
        /// Summation row picked by a detail button and bound by the detail panel.
        /// </summary>
        SummationItemsModel selectedSumItem;

        public SummationItemsModel SelectedSumItem
        {
            get
            {
                return selectedSumItem;
            }
            set
            {
                selectedSumItem = value;
                OnPropertyChanged("SelectedSumItem");
            }
        }

        /// <summary>
        /// Equation row picked by a detail button and bound by the detail panel for equations.
        /// </summary>
        EquationItemModel selectedEqItem;
        public EquationItemModel SelectedEqItem
        {
            get
            {
                return selectedEqItem;
            }
            set
            {
                selectedEqItem = value;
                OnPropertyChanged("SelectedEqItem");
            }
        }

        /// <summary>
        /// Does nothing when there are no subscribers yet, such as before bindings attach.
        /// </summary>
        private void OnPropertyChanged(string propertyName)
        {
          if (PropertyChanged != null)
          {
            this.PropertyChanged((object) this, new PropertyChangedEventArgs(propertyName));
          }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private void btn_ShowDetails_Click(object sender, RoutedEventArgs e)
        {
            // Each button sits in a list row, so its DataContext is the row model; a button bound
            // to another type gives null.
            SelectedSumItem = (sender as Button).DataContext as SummationItemsModel;

            detailsPanel.Visibility = Visibility.Visible;
            panel_Main.Visibility = Visibility.Collapsed;
        }

        private void btn_VipShowDetails_Click(object sender, RoutedEventArgs e)
        {
            SelectedEqItem = (sender as Button).DataContext as EquationItemModel;

            detailsVipPanel.Visibility = Visibility.Visible;
            panel_Main.Visibility = Visibility.Collapsed;
        }

        /// <summary>
        /// Hides both detail panels because either may be open.
        /// </summary>
        private void btn_Return_Click(object sender, RoutedEventArgs e)
        {
            detailsVipPanel.Visibility = Visibility.Collapsed;
            detailsPanel.Visibility = Visibility.Collapsed;

            panel_Main.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// Writes the report to a temporary file first and asks for a save path only after writing
        /// succeeds, so a write failure never leads to a dialog.
        /// </summary>
        private void ExportResultButton_Click(object sender, RoutedEventArgs e)
        {
            string path = Path.GetTempFileName();

            try
            {
                this.ExistsFile(path);
                // Opens in append mode with the system default encoding; the temporary file is
                // new, so the text starts at its beginning.
                var sw = new StreamWriter(path, true, Encoding.Default);
                sw.WriteLine("数据校验报告时间：" + DateTime.Now.ToString("yyyy年MM月dd日HH时mm分ss秒") + "报告指南");
                // Sections are written in the same order as on screen, and any empty or null list
                // writes nothing.
                if (this.SumItemModels != null && this.SumItemModels.Count > 0)
                {
                    sw.WriteLine("\n******以下科目数据不正确******");
                    foreach (SummationItemsModel list in this.SumItemModels)
                    {
                        sw.WriteLine(list.ZhLabel + "：\n");
                        string countitem = "\t明细计算式:";
                        foreach (var countitemlist in list.CountItems)
                        {
                            countitem += countitemlist.ZhLabel + "(" + countitemlist.Value.ToString() + "),";
                        }
                        // Removes the trailing comma; with no part rows it removes the colon after
                        // the heading instead.
                        countitem = countitem.Remove(countitem.Length - 1, 1);
                        sw.WriteLine(countitem + "\n\t期间合计:【" + list.ZhLabel + "(" + list.ReportValue + ")" + "\n");
                    }
                    sw.WriteLine();
                }

                if (this.EquationResult != null && this.EquationResult.Count > 0)
                {
                    sw.WriteLine("******以下科目数据不正确******");
                    foreach (var equliationlist in this.EquationResult)
                    {
                        sw.WriteLine(equliationlist.ZhLabel + "：\n");
                        sw.WriteLine("\t不正确的表达式:" + equliationlist.StatementForExport + "\n");
                    }
                    sw.WriteLine();
                }
                if (this.UnassignedItems != null && this.UnassignedItems.Count > 0)
                {
                    // The mixed list is walked twice, once per model type, so unfilled and wrongly
                    // formatted items get separate headings.
                    if (this.UnassignedItems.Any(i => i is UnassignedItemModel))
                    {
                        sw.WriteLine("******以下科目为空，请检查******");
                        foreach (var item in this.UnassignedItems)
                        {
                            var uaModel = item as UnassignedItemModel;
                            if (uaModel != null)
                                sw.WriteLine(uaModel.ZhLabel + ":" + uaModel.Message + "\n");
                        }
                        sw.WriteLine();
                    }

                    if (this.UnassignedItems.Any(i => i is InvalidItemModel))
                    {
                        sw.WriteLine("******以下科目数据类型错误，请检查******");
                        foreach (var item in this.UnassignedItems)
                        {
                            var invalidModel = item as InvalidItemModel;
                            if (invalidModel != null)
                                sw.WriteLine(invalidModel.ZhLabel + ":" + invalidModel.Message + "\n");
                        }
                        sw.WriteLine();
                    }
                }
                if (this.IllegalItems != null && this.IllegalItems.Count > 0)
                {
                    sw.WriteLine("******以下科目未能识别，请检查******");
                    foreach (var item in this.IllegalItems)
                    {
                        sw.WriteLine(item.ZhLabel + ":未能识别此科目，请检查！");
                    }
                    sw.WriteLine();
                }

                sw.Close();
            }
            catch
            {
                // Any exception while writing ends the export here with a message, and no save
                // dialog is shown.
                System.Windows.MessageBox.Show("报告写入失败。");
                return;
            }

            // A cancelled dialog gives null and nothing is copied; otherwise any existing file at
            // that path is overwritten.
            string saveFileName = this.SelectFileName();
            if (!string.IsNullOrEmpty(saveFileName))
            {
                File.Copy(path, saveFileName, true);
            }
        }

        /// <summary>
        /// Creates an empty file when none exists and closes it at once so the StreamWriter can
        /// open it.
        /// </summary>
        private void ExistsFile(string FilePath)
        {
            if (!File.Exists(FilePath))
            {
                FileStream value_2 = File.Create(FilePath);
                value_2.Close();
                value_2.Dispose();
            }
        }

        /// <summary>
        /// Shows a save dialog preset to the name "错误信息" and to text files; returns the chosen path
        /// or null when cancelled.
        /// </summary>
        private string SelectFileName()
        {
            System.Windows.Forms.SaveFileDialog sfd = new System.Windows.Forms.SaveFileDialog();
            sfd.AddExtension = true;
            sfd.DefaultExt = "txt";
            sfd.OverwritePrompt = true;
            sfd.CheckFileExists = false;
            sfd.OverwritePrompt = true;

            string name = "错误信息";
            if (!string.IsNullOrEmpty(name))
            {
                sfd.FileName = name;
            }
            sfd.Filter = "Txt|*.txt";
            sfd.Title = "请选择保存文档的文件夹及文件名...";
            // Asks again while the chosen file exists and WinAPI.IsFileOpened reports it open; a
            // new path is returned at once.
            while (sfd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                string saveFileName = sfd.FileName;
                if (!File.Exists(saveFileName) || !WinAPI.IsFileOpened(saveFileName))
                {
                    return saveFileName;
                }
                System.Windows.MessageBox.Show("当前文件被占用，请关闭后重新操作。");
            }
            return null;
        }

        /// <summary>
        /// Opens the VerifyAlert dialog modally, so this window waits until it closes.
        /// </summary>
        private void Button_Click(object sender, RoutedEventArgs e)
        {
            var dialog = new IxlaLix.ReportSystem.WordAddinCommon.VerifyAlert();
            dialog.ShowDialog();
        }
    }
}
