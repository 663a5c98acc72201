/*
 * Holds one row of the comparison panel, built from either an item difference or a tuple
 * difference. Each constructor turns the comparer's DiffType into a display string and an image
 * path. It takes the label from the new fact for updated and added entries and from the old fact
 * otherwise. It keeps both facts so the view model can later find the matching content control.
 * Only item rows get a Value: the new fact's text, stripped of markup by GetRawText and cut to 100
 * characters by GetShorttenStr.
 */
using IxlaLix.ReportSystem.WordAddinCommon.Funcs;
using GalaSoft.MvvmLight;
using System;
using System.Linq;
using System.Text.RegularExpressions;
using XBRLKernel;
using static XBRLKernel.XbrlComparer;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class DiffModel : ObservableObject
    {
        private string diffType;
        private string imgSource;
        private string zhLabel;
        private string value;
        private Fact oldValue;
        private Fact newValue;

        public DiffModel(ItemDiff itemDiff)
        {
            this.DiffType = GetDiffTypeString(itemDiff.DiffType);
            this.ImgSource = GetImgSource(itemDiff.DiffType);
            // Updated and added rows take the label from the new fact. All other rows take it from
            // the old fact.
            if (itemDiff.DiffType == XBRLKernel.XbrlComparer.DiffType.FoundDifference || itemDiff.DiffType == XBRLKernel.XbrlComparer.DiffType.NewFound)
            {
                this.ZhLabel = itemDiff.NewValue.GetZhLabel();
            }
            else
            {
                this.ZhLabel = itemDiff.OldValue.GetZhLabel();
            }

            this.OldValue = itemDiff.OldValue;
            this.NewValue = itemDiff.NewValue;
            // Value stays null when the new fact is null.
            if (itemDiff.NewValue != null)
            {
                string str = GetRawText(itemDiff.NewValue.Value);
                this.Value = GetShorttenStr(str, 100);
            }

        }

        /// <summary>
        /// Tuple rows never set Value, so it stays null.
        /// </summary>
        public DiffModel(TupleDiff tupleDiff)
        {
            this.DiffType = GetDiffTypeString(tupleDiff.DiffType);
            this.ImgSource = GetImgSource(tupleDiff.DiffType);
            if (tupleDiff.DiffType == XBRLKernel.XbrlComparer.DiffType.FoundDifference || tupleDiff.DiffType == XBRLKernel.XbrlComparer.DiffType.NewFound)
            {
                this.ZhLabel = tupleDiff.NewValue.GetZhLabel();
            }
            else
            {
                this.ZhLabel = tupleDiff.OldValue.GetZhLabel();
            }

            this.OldValue = tupleDiff.OldValue;
            this.NewValue = tupleDiff.NewValue;
        }

        /// <summary>
        /// A DiffType outside these three gives null, which ComparePanelViewModel then counts only
        /// in the total.
        /// </summary>
        private string GetDiffTypeString(XBRLKernel.XbrlComparer.DiffType diffType)
        {
            switch (diffType)
            {
                case XBRLKernel.XbrlComparer.DiffType.FoundDifference:
                    return "修改";
                case XBRLKernel.XbrlComparer.DiffType.MissingReference:
                    return "删除";
                case XBRLKernel.XbrlComparer.DiffType.NewFound:
                    return "添加";
                default:
                    return null;
            }

        }

        /// <summary>
        /// These are pack URIs to images compiled into this assembly's resources, and an unknown
        /// type gives no image.
        /// </summary>
        private string GetImgSource(XBRLKernel.XbrlComparer.DiffType diffType)
        {
            switch (diffType)
            {
                case XBRLKernel.XbrlComparer.DiffType.FoundDifference:
                    return "/IxlaLix.ReportSystem.WordAddinCommon;component/Images/diff.png";
                case XBRLKernel.XbrlComparer.DiffType.MissingReference:
                    return "/IxlaLix.ReportSystem.WordAddinCommon;component/Images/miss.png";
                case XBRLKernel.XbrlComparer.DiffType.NewFound:
                    return "/IxlaLix.ReportSystem.WordAddinCommon;component/Images/new.png";
                default:
                    return null;
            }
        }

        /// <summary>
        /// Turns fact text that holds HTML markup into plain text. Null or empty input is returned
        /// unchanged, and text with none of the four markers is only trimmed.
        /// </summary>
        public static string GetRawText(string strHtml)
        {
            if (string.IsNullOrEmpty(strHtml))
            {
                return strHtml;
            }
            if (!strHtml.Contains("<br />") && !strHtml.Contains("<br/>") && !strHtml.Contains("<p>") && !strHtml.Contains("</p>"))
            {
                return strHtml.Trim();
            }
            // "<br />" becomes "<p>" and "<br/>" becomes "</p>", and every "<p>" is then dropped
            // before the table pattern runs.
            string value = strHtml.Replace("<br />", "<p>").Replace("<br/>", "</p>");
            value = value.Replace("<br />", "").Replace("<p>", "");

            // Removes a table whose tbody holds exactly one row with one cell. Without Singleline,
            // ".*?" does not match across a line break, so a cell that spans lines is kept.
            Regex reg = new Regex(@"<table[^>]*?>\s*<tbody[^>]*?>(\s*<tr[^>]*?>\s*<td[^>]*?>.*?</td>\s*</tr>\s*)</tbody>\s*</table>", RegexOptions.IgnoreCase);
            string val = reg.Replace(value, "");

            // The leftover tags are removed here; for example, "a<br/>b" became "a</p>b" above and
            // ends here as "ab".
            val = val.Replace("<p>", "");
            val = val.Replace("</p>", "");
            val = val.Replace("<br/>", "");

            return val.Trim();
        }

        /// <summary>
        /// For a 150-character string the result is the first 100 characters plus "...", 103
        /// characters in all. A string of exactly 100 characters is returned as it is.
        /// </summary>
        private string GetShorttenStr(string str, int maxLength)
        {
            if (string.IsNullOrEmpty(str))
            {
                return str;
            }
            if (str.Length > maxLength)
            {
                return str.Substring(0, maxLength) + "...";
            }
            return str;
        }

        #region Properties

        /// <summary>
        /// These properties have private setters and raise no change notifications, so the
        /// constructor fixes every value.
        /// </summary>
        public string DiffType
        {
            get { return diffType; }
            private set
            {
                this.diffType = value;
            }
        }

        public string ImgSource
        {
            get { return imgSource; }
            private set
            {
                imgSource = value;
            }
        }

        public string ZhLabel
        {
            get { return zhLabel; }
            private set
            {
                this.zhLabel = value;
            }
        }

        public string Value
        {
            get { return value; }
            private set
            {
                this.value = value;
            }
        }

        public Fact OldValue
        {
            get { return oldValue; }
            private set
            {
                oldValue = value;
            }
        }

        public Fact NewValue
        {
            get { return newValue; }
            private set
            {
                this.newValue = value;
            }
        }

        #endregion
    }
}
