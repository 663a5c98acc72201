/*
 * Backs the comparison panel: it turns XBRL item and tuple differences into DiffModel rows, builds
 * a summary line of counts, and moves the Word selection to the content control behind a chosen
 * row. The constructor builds the XBRL mapping for the document and takes a snapshot of its
 * content controls, keyed by id. SelectCorrespondingCC turns a row into a control id through
 * either the fact mappings passed in or that XBRL mapping, and SelectCC then looks the id up in
 * the snapshot.
 */
using GalaSoft.MvvmLight;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using XBRLKernel;
using static XBRLKernel.XbrlComparer;
using NetOffice.WordApi;
using System.Text;
using System.Collections.ObjectModel;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class ComparePanelViewModel : ViewModelBase
    {
        private XbrlMapping xbrlMapping;
        private XbrlTemplate xbrlTemplate;
        private Document wordDoc;
        private Dictionary<string, ContentControl> ccDic;
        private List<CCFactMapping> ccIdFactMappings;

        public ComparePanelViewModel(XbrlDifferences diffs, Document wordDoc, List<CCFactMapping> ccIdFactMappings)
        {
            this.wordDoc = wordDoc;
            this.xbrlMapping = new XbrlMapping(wordDoc);
            this.ccIdFactMappings = ccIdFactMappings;


            DocumentContext context = DocumentContext.GetContext(wordDoc);
            this.xbrlTemplate = new XbrlTemplate(context.ReportConfig);

            // This dictionary is built once here, so SelectCC cannot find a content control that
            // is added to the document later.
            this.ccDic = WordHelper.GetAllContentControlsDic(this.wordDoc);

            // Item diffs are listed first and tuple diffs after them, each group in the order the
            // comparer gave.
            List<DiffModel> tempDiffs = new List<DiffModel>();
            foreach (ItemDiff itemDiff in diffs.ItemDiffs)
            {
                tempDiffs.Add(new DiffModel(itemDiff));
            }

            foreach (TupleDiff tupleDiff in diffs.TupleDiffs)
            {
                tempDiffs.Add(new DiffModel(tupleDiff));
            }

            this.Diffs = new ObservableCollection<DiffModel>(tempDiffs);
        }

        #region Properties

        private ObservableCollection<DiffModel> diffs;
        public ObservableCollection<DiffModel> Diffs
        {
            get { return this.diffs; }
            set
            {
                // Assigning the same collection instance again returns early, so neither the
                // notification nor the summary is redone.
                if (this.diffs == value)
                {
                    return;
                }
                this.diffs = value;

                this.RaisePropertyChanged(() => Diffs);

                //Update DiffCount
                if (value != null)
                {
                    StringBuilder sb = new StringBuilder();
                    sb.AppendFormat("修改统计： 共{0}处", Diffs.Count);
                    // These three labels match the ones DiffModel.GetDiffTypeString produces, and
                    // a row whose type maps to none of them counts only in the total. Example:
                    // rows 修改, 修改 and 添加 give a total of 3, an updated clause of 2 and a new
                    // clause of 1, and the deleted clause is left out because its count is 0.
                    int foundDiffCount = value.Count(d => d.DiffType == "修改");
                    int missingRefCount = value.Count(d => d.DiffType == "删除");
                    int newRefCount = value.Count(d => d.DiffType == "添加");

                    if (foundDiffCount > 0)
                    {
                        sb.AppendFormat("，填报数据被更新{0}处", foundDiffCount);
                    }

                    if (missingRefCount > 0)
                    {
                        sb.AppendFormat("，填报数据被删除{0}处", missingRefCount);
                    }

                    if (newRefCount > 0)
                    {
                        sb.AppendFormat("，发现新的填报数据{0}处", newRefCount);
                    }

                    DiffCount = sb.ToString();
                }

            }
        }

        private string diffCount;

        /// <summary>
        /// DiffCount is set only when Diffs gets a non-null collection, so assigning null keeps the
        /// previous summary.
        /// </summary>
        public string DiffCount
        {
            get { return diffCount; }
            private set 
            {
                this.diffCount = value;
            }
        }

        #endregion

        #region
        /// <summary>
        /// 选择对应的contentControl
        /// </summary>
        public void SelectCorrespondingCC(DiffModel cm)
        {
            // A row with an old fact is found only through the fact mappings passed in, matched
            // with ==. If none matches, nothing is selected and the new fact is not tried.
            if (cm.OldValue != null)
            {
                var item = this.ccIdFactMappings.Where(m => m.Fact == cm.OldValue).FirstOrDefault();
                if (item != null)
                {
                    SelectCC(item.CcId);
                }
            }
            else if (cm.NewValue != null && cm.NewValue is Item)
            {
                // Without an old fact, an Item new fact is matched against the document's item
                // mappings by element name and context id. Tuples and other facts select nothing.
                var item = this.xbrlMapping.ItemMappings.FirstOrDefault(m => m.EleName == (cm.NewValue as Item).Name && m.ContextId == cm.NewValue.ContextRefName);
                if (item != null)
                {
                    SelectCC(item.CCid);
                }
                
            }
        }

        private void SelectCC(string ccId)
        {
            try
            {
                ContentControl cc;
                // An id that is not in the snapshot selects nothing.
                if (this.ccDic.TryGetValue(ccId, out cc))
                {
                    // The Range and Window are COM wrappers released by their using blocks, while
                    // the content control itself stays owned by the dictionary.
                    using (Range range = cc.Range)
                    {
                        range.Select();
                        using (Window window = wordDoc.ActiveWindow)
                        {
                            // The range is selected both before and after the view switches to
                            // print layout.
                            window.View.Type = WdViewType.wdPrintView;
                        }
                        range.Select();
                    }
                }
            }
            catch (Exception ex)
            {
                // Any COM or lookup failure is logged and swallowed, so a failed selection never
                // reaches the panel.
                LogHelperLocator.LogHelper.LogErrMsg(ex);
            }
        }
        #endregion
    }
}
