/*
 * Turns an XBRL comparison result into rows for the check panel, and selects the matching Word
 * content control when a row is chosen. The view model flattens item diffs, then tuple diffs, into
 * DiffModel rows, and setting Diffs also rebuilds the DiffCount summary text. The content-control
 * lookup table is read from the document once, at construction, so controls added later are not
 * found by SelectCC. Each DiffModel fixes its type text, icon, label and shortened plain-text
 * value in its constructor.
 */
using IxlaLix.ReportSystem.WordAddinCommon;
using GalaSoft.MvvmLight;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using XBRLKernel.XbrlComparer;
using NetOffice.WordApi;
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using System.Text;

namespace ZalleLor
{
    /// <summary>
    /// 财报校验面板的ViewModel
    /// </summary>
    public class ComparePanelViewModel : ViewModelBase
    {
        private XbrlMapping xbrlMapping;
        private XbrlTemplate xbrlTemplate;

        private Document wordDoc;
        /// <summary>
        /// Content controls keyed by id, read once in the constructor; SelectCC looks ids up here.
        /// </summary>
        private Dictionary<string, ContentControl> ccDic;
        /// <summary>
        /// Pairs of content-control id and fact, searched by fact when a row has an old value.
        /// </summary>
        private List<CCFactMapping> ccIdFactMappings;
        private ObservableCollection<DiffModel> diffs;

        /// <summary>
        /// 构造函数
        /// </summary>
        public ComparePanelViewModel(XbrlDifferences diffs, Document wordDoc, List<CCFactMapping> ccIdFactMappings)
        {
            this.wordDoc = wordDoc;
            this.xbrlMapping = new XbrlMapping(wordDoc);
            this.ccIdFactMappings = ccIdFactMappings;
            var context = DocumentContext.GetContext(wordDoc);
            this.xbrlTemplate = new XbrlTemplate(context.ReportConfig);
            this.ccDic = WordHelper.GetAllContentControlsDic(wordDoc);

            List<DiffModel> diffModels = new List<DiffModel>();

            // Item diffs are added first and tuple diffs after, which sets the row order shown.
            foreach (var d in diffs.ItemDiffs)
            {
                diffModels.Add(new DiffModel(d));
            }

            foreach (var d in diffs.TupleDiffs)
            {
                diffModels.Add(new DiffModel(d));
            }

            // Assigned through the property, not the field, so the change notification is raised
            // and DiffCount is built.
            Diffs = new ObservableCollection<DiffModel>(diffModels);
        }

        // 校验对比结果集合
        public ObservableCollection<DiffModel> Diffs
        {
            get => diffs;
            set
            {
                // Reassigning the same collection returns early and leaves the summary as it is; a
                // null value clears the rows but keeps the previous DiffCount.
                if (diffs == value) return;
                diffs = value;
                RaisePropertyChanged(() => this.Diffs);

                // 计算校验结果的各种差异数量
                if (value != null)
                {
                    var builder = new StringBuilder();
                    builder.AppendFormat("共{0}处差异：", Diffs.Count);
                    // Counts match on the display strings set by DiffModel, so a diff whose type
                    // maps to null counts toward the total only. Example: two removals and one
                    // addition give 共3处差异：删除2处；增加1处；, with the change part left out because its
                    // count is zero.
                    int missingCount = value.Count(d => d.DiffType == "删除");
                    int overCount = value.Count(d => d.DiffType == "增加");
                    int unmatchCount = value.Count(d => d.DiffType == "改变");

                    if (missingCount > 0) builder.AppendFormat("删除{0}处；", missingCount);
                    if (overCount > 0) builder.AppendFormat("增加{0}处；", overCount);
                    if (unmatchCount > 0) builder.AppendFormat("改变{0}处；", unmatchCount);
                    DiffCount = builder.ToString();
                }
            }
        }

        // 差异总数信息
        public string DiffCount { get; private set; }


        /// <summary>
        /// 在模板中选择对应的CC
        /// </summary>
        /// <param name="cm"></param>
        public void SelectCorrespondingCC(DiffModel cm)
        {
            // The old value takes precedence, and its content control is found through the fact
            // mappings given at construction. The new value is used only when there is no old
            // value, and then only for items, matched on element name and context reference; a new
            // tuple selects nothing.
            if (cm.OldValue != null)
            {
                var oldValue = cm.OldValue;
                var mapping = ccIdFactMappings.Where(m => m.Fact == oldValue).FirstOrDefault();
                if (mapping != null)
                {
                    SelectCC(mapping.CcId);
                }
            }
            else if (cm.NewValue != null)
            {
                if (cm.NewValue is XBRLKernel.Item)
                {
                    var item = cm.NewValue as XBRLKernel.Item;
                    var mapping = xbrlMapping.ItemMappings.FirstOrDefault(m => m.EleName == item.Name && m.ContextId == item.ContextRefName);
                    if (mapping != null)
                    {
                        SelectCC(mapping.CCid);
                    }
                }
            }
        }

        private void SelectCC(string ccId)
        {
            try
            {
                ContentControl cc;
                // An id not in the table is ignored without any message.
                if (ccDic.TryGetValue(ccId, out cc))
                {
                    using (var r = cc.Range)
                    {
                        r.Select();
                        using (var win = wordDoc.ActiveWindow)
                        {
                            // The view is set to print layout between the two selections, so the
                            // range ends up selected in print layout.
                            win.View.Type = NetOffice.WordApi.Enums.WdViewType.wdPrintView;
                        }
                        r.Select();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any Word failure is logged and swallowed, so choosing a row never throws to the
                // caller.
                LogHelper.LogErrMsg(ex);
            }
        }
    }

    /// <summary>
    /// Read-only row for one difference; every property has a private setter and is set only in the
    /// constructors.
    /// </summary>
    public class DiffModel : ObservableObject
    {
        /// <summary>
        /// 差异情形
        /// </summary>
        public string DiffType { get; private set; }

        /// <summary>
        /// 差异情形描述图片地址
        /// </summary>
        public String ImgSource { get; private set; }

        /// <summary>
        /// Fact标签
        /// </summary>
        public String ZhLabel { get; private set; }

        /// <summary>
        /// Fact的值
        /// </summary>
        public String Value { get; private set; }

        /// <summary>
        /// 校验为匹配的模板值
        /// </summary>
        public XBRLKernel.Fact OldValue { get; private set; }

        /// <summary>
        /// 校验时最新的填报值
        /// </summary>
        public XBRLKernel.Fact NewValue { get; private set; }

        public DiffModel(ItemDiff itemDiff)
        {
            this.DiffType = GetDiffTypeString(itemDiff.DiffType);
            this.ImgSource = GetImgSource(itemDiff.DiffType);
            if (itemDiff.DiffType == XBRLKernel.XbrlComparer.DiffType.Add)
            {
                this.ZhLabel = XBRLKernel.FactExt.GetZhLabel(itemDiff.NewValue);
            }
            else
            {
                this.ZhLabel = XBRLKernel.FactExt.GetZhLabel(itemDiff.OldValue);
            }

            this.OldValue = itemDiff.OldValue;
            this.NewValue = itemDiff.NewValue;

            // 获得Fact的字符串值
            if (itemDiff.NewValue != null)
            {
                // 获得字符串文本，去除HTML标签
                string strVal = GetRawText(itemDiff.NewValue.Value);

                // 对字符串截断处理
                this.Value = GetShorttenStr(strVal, 100);
            }
        }

        /// <summary>
        /// Tuple rows get type, icon, label and facts but no Value, so their value text stays null.
        /// </summary>
        public DiffModel(TupleDiff tupleDiff)
        {
            this.DiffType = GetDiffTypeString(tupleDiff.DiffType);
            this.ImgSource = GetImgSource(tupleDiff.DiffType);
            if (tupleDiff.DiffType == XBRLKernel.XbrlComparer.DiffType.Add)
            {
                this.ZhLabel = XBRLKernel.FactExt.GetZhLabel(tupleDiff.NewValue);
            }
            else
            {
                this.ZhLabel = XBRLKernel.FactExt.GetZhLabel(tupleDiff.OldValue);
            }

            this.OldValue = tupleDiff.OldValue;
            this.NewValue = tupleDiff.NewValue;
        }

        private string GetDiffTypeString(XBRLKernel.XbrlComparer.DiffType diffType)
        {
            switch (diffType)
            {
                case XBRLKernel.XbrlComparer.DiffType.Add: return "增加";
                case XBRLKernel.XbrlComparer.DiffType.Edit: return "改变";
                case XBRLKernel.XbrlComparer.DiffType.Remove: return "删除";
            }
            // Any other diff type gives null, which the summary in Diffs does not count in any
            // category.
            return null;
        }

        private string GetImgSource(XBRLKernel.XbrlComparer.DiffType diffType)
        {
            switch (diffType)
            {
                case XBRLKernel.XbrlComparer.DiffType.Add: return "pack://application:,,,/XBRLWordAddinUI;component/Resources/Add_16.png";
                case XBRLKernel.XbrlComparer.DiffType.Edit: return "pack://application:,,,/XBRLWordAddinUI;component/Resources/Edit_16.png";
                case XBRLKernel.XbrlComparer.DiffType.Remove: return "pack://application:,,,/XBRLWordAddinUI;component/Resources/Delete_16.png";
            }
            return null;
        }

        /// <summary>
        /// 保留文本
        /// </summary>
        public static string GetRawText(string strHtml)
        {
            if (string.IsNullOrEmpty(strHtml))
                return strHtml;
            else
            {
                // Text with no &nbsp;, &quot;, space or newline skips all cleaning and is only
                // trimmed, so any other markup in it stays.
                if (!strHtml.Contains("&nbsp;") && !strHtml.Contains("&quot;") && !strHtml.Contains(" ") && !strHtml.Contains("\n"))
                {
                    return strHtml.Trim();
                }

                // 前期处理
                string str = strHtml.Replace("&nbsp;", " ").Replace("&quot;", "\n");
                // Entities are replaced first: &nbsp; becomes a space and &quot; a newline, and
                // &lt; and &gt; are dropped entirely, all before comments are matched.
                str = str.Replace("&lt;", "").Replace("&gt;", "");
                // 去除注释
                System.Text.RegularExpressions.Regex comment = new System.Text.RegularExpressions.Regex("<!--.*?-->|/\\*.*?\\*/|//.*?\n|#!.*?\n", System.Text.RegularExpressions.RegexOptions.IgnoreCase);
                string s1 = comment.Replace(str, "");

                // 替换行结束标志  
                s1 = s1.Replace(" ", "");
                s1 = s1.Replace("\n", "");
                s1 = s1.Replace("\r", "");

                return s1.Trim();
            }
        }

        private string GetShorttenStr(string str, int maxLength)
        {
            if (string.IsNullOrEmpty(str))
                return str;
            else
            {
                // Longer text keeps its first maxLength characters plus an ellipsis: 150
                // characters at maxLength 100 give 103, and exactly 100 characters are returned as
                // is.
                if (str.Length > maxLength)
                {
                    return str.Substring(0, maxLength) + "...";
                }

                return str;
            }
        }
    }
}
