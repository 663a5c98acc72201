/*
 * Shows and edits the details of one placeholder in a Word report as a WPF panel. A
 * newline-separated attribute string fills the read-only fields, and Placeholder and Prompt text
 * is turned into paragraph markup for the rich labels. The decimals and number-format editors
 * write changes back into the XBRL mapping stored in HostingWordDoc. Each save updates every item
 * mapping with the same element name and context as this control's mapping. Set Year, Date,
 * ContentControlID and HostingWordDoc before Attribute or a save, because those steps read them.
 */
using static IxlaLix.ReportSystem.Common.Utilities;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Input;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// PlaceHolderContentControl.xaml 的交互逻辑
    /// </summary>
    public partial class PlaceHolderContentControl : UserControl, System.ComponentModel.INotifyPropertyChanged
    {
        /// <summary>
        /// Holds the split fields of the last Attribute value. It is reset to an empty list
        /// whenever the value is blank or has fewer than six fields.
        /// </summary>
        private List<string> attribute = new List<string>();
        public PlaceHolderContentControl()
        {
            InitializeComponent();
            // Binding to itself lets the XAML bind TBX_Decimal to DecimalsStr, whose errors
            // CheckDecimal reads.
            DataContext = this;

            // Year 0 and DateTime.MinValue mean "not set" to the Attribute setter, which then uses
            // its fallback replacements.
            Year = 0;
            Date = DateTime.MinValue;

            // Index 0 (empty) clears the format and index 1 sets "#,0.00", which is how
            // UpdateMappingFormat reads SelectedIndex.
            CBX_Format.ItemsSource = new List<string>() { "", "#,0.00" };
        }

        public string Attribute
        {
            set
            {
                //强制取消编辑
                BtnCancelDecimal_Click(null, null);
                BtnCancelFormat_Click(null, null);

                BtnSetDecimal.Visibility = Visibility.Hidden;
                BtnSetDecimal_Disable.Visibility = Visibility.Hidden;
                BtnSetFormat.Visibility = Visibility.Hidden;
                Grid_SetDecimal.Visibility = Visibility.Hidden;
                Grid_SetFormat.Visibility = Visibility.Hidden;

                if (!string.IsNullOrWhiteSpace(value))
                {
                    // Fields are code, name, type, context, unit, decimals and an optional seventh
                    // format, so six fields are the minimum.
                    attribute = value.Split(new char[] { '\n' }).ToList();//code， name，type，context，unit ，decimal,format
                    if (attribute.Count >= 6)
                    {
                        TB_Code.Text = attribute[0];
                        TB_Name.Text = attribute[1];
                        TB_Type.Text = attribute[2];

                        string mcontext = attribute[3];

                        if (this.Year > 0)//替换年份
                        {
                            // The context needs at least three underscore-separated parts, or
                            // indexing [2] throws. For "a_b_p1" with Year 2023, "p1" becomes
                            // "2022". Any "d" here also becomes the year, so in this branch the
                            // Date step below finds none left.
                            mcontext = mcontext.Split(new char[] { '_' })[2].Replace("c", this.Year.ToString()).Replace("p1", (Year - 1).ToString()).Replace("p2", (Year - 2).ToString()).Replace("d", this.Year.ToString());
                        }
                        else//利用替换后的历史版本打开
                        {

                            // With no year, "ffd" is shown as "ff". Other contexts put "0" for "c"
                            // and the current year for both "p1" and "p2", leaving any "d" for the
                            // Date step.
                            if (mcontext == "ffd")
                                mcontext = "ff";
                            else
                            mcontext = mcontext.Split(new char[] { '_' })[2].Replace("c", "0").Replace("p1", DateTime.Now.Year.ToString()).Replace("p2", DateTime.Now.Year.ToString());
                        }

                        // A set Date fills "d" as yyyy-MM-dd, for example 2023-12-31. Otherwise
                        // the literal pattern text "yyyy-MM-dd" is shown.
                        if (Date > DateTime.MinValue)
                        {
                            mcontext = mcontext.Replace("d", Date.ToString("yyyy-MM-dd"));//替换时间
                        }
                        else
                        {
                            mcontext = mcontext.Replace("d", "yyyy-MM-dd");
                        }

                        TB_Context.Text = mcontext;
                        TB_Unit.Text = attribute[4];
                        TB_Decimal.Text = attribute[5];

                                 
                        BackGround1.Visibility = Visibility.Hidden;
                        BackGround2.Visibility = Visibility.Hidden;
                        BackGround3.Visibility = Visibility.Hidden;
                        // Only the type "数字" shows the format row and its edit button. For other
                        // types the row height is zero.
                        if (TB_Type.Text == "数字")
                        {
                            TB_Format.Text = attribute.Count > 6 ? attribute[6] : "";
                            row_format.Height = GridLength.Auto;
                            BtnSetFormat.Visibility = Visibility.Visible;
                        }
                        else
                            row_format.Height = new GridLength(0);

                        // VIP users get the working decimals button and others get the disabled
                        // one. Both appear only when the decimals field is non-empty.
                        if (UserVipTypeHelper.IsCurrentUserVip())
                        {
                            if (!string.IsNullOrEmpty(attribute[5]))
                            {
                                BtnSetDecimal.Visibility = Visibility.Visible;
                            }
                            else
                                BtnSetDecimal.Visibility = Visibility.Hidden;
                        }
                        else
                        {
                            if (!string.IsNullOrEmpty(attribute[5]))
                            {
                                BtnSetDecimal_Disable.Visibility = Visibility.Visible;
                            }
                            else
                                BtnSetDecimal_Disable.Visibility = Visibility.Hidden;
                        }
                      
                    }
                    else
                    {
                        // Fewer than six fields is handled like a blank value: fields cleared,
                        // backgrounds shown, buttons hidden.
                        attribute = new List<string>();

                        TB_Code.Text = "";
                        TB_Name.Text = "";
                        TB_Type.Text = "";
                        TB_Context.Text = "";
                        TB_Unit.Text = "";
                        TB_Decimal.Text = "";
                        TB_Format.Text = "";

                        BackGround1.Visibility = Visibility.Visible;
                        BackGround2.Visibility = Visibility.Visible;
                        BackGround3.Visibility = Visibility.Visible;

                        BtnSetDecimal.Visibility = Visibility.Hidden;
                        BtnSetFormat.Visibility = Visibility.Hidden;

                    }
                }
                else
                {
                    attribute = new List<string>();

                    TB_Code.Text = "";
                    TB_Name.Text = "";
                    TB_Type.Text = "";
                    TB_Context.Text = "";
                    TB_Unit.Text = "";
                    TB_Decimal.Text = "";
                    TB_Format.Text = "";
                    BackGround1.Visibility = Visibility.Visible;
                    BackGround2.Visibility = Visibility.Visible;
                    BackGround3.Visibility = Visibility.Visible;
                    BtnSetDecimal.Visibility = Visibility.Hidden;
                    BtnSetFormat.Visibility = Visibility.Hidden;
                }
            }
        }

        public int Year { get; set; }
        public DateTime Date { get; set; }
        private string placeholder;

        public string Placeholder
        {
            set
            {
                // The raw value is kept for the getter, and only the label gets the converted
                // markup.
                placeholder = value;
                if (value != null)
                {
                    if (String.IsNullOrEmpty(value))
                    {
                        palceholderLabel.Text = "<p></p>";
                    }
                    else
                    {
                        // Replacements run longest first, so "\n\n\n" becomes one white paragraph
                        // rather than three. "A\n\nB" becomes "A<p
                        // style='color:white'>##PRILATO_Empty##</p>B". Each double space becomes a
                        // Blank paragraph.
                        palceholderLabel.Text = value.Replace("\n\n\n", "<p style='color:white'>##PRILATO_Empty##</p>").Replace("\n\n", "<p style='color:white'>##PRILATO_Empty##</p>").Replace("\n", @"<p style='color:white'>##PRILATO_Empty##</p>").Replace("  ", "<p style='color:white'>##PRILATO_Blank##</p>");
                    }
                }
                else
                {
                    palceholderLabel.Text = "<p></p>";
                }
            }
            get { return placeholder; }
        }
        private string prompt;
        public string Prompt
        {
            set
            {
                prompt = value;
                if (value != null)
                {
                    if (String.IsNullOrEmpty(value))
                    {
                        promptRichLabel.Text = "<p></p>";
                    }
                    else
                    {
                        // Same conversion as Placeholder, applied to the prompt label.
                        promptRichLabel.Text = value.Replace("\n\n\n", "<p style='color:white'>##PRILATO_Empty##</p>").Replace("\n\n", "<p style='color:white'>##PRILATO_Empty##</p>").Replace("\n", @"<p style='color:white'>##PRILATO_Empty##</p>").Replace("  ", "<p style='color:white'>##PRILATO_Blank##</p>");
                    }
                }
                else
                {
                    promptRichLabel.Text = "<p></p>";
                }
            }
            get { return prompt; }
        }

        /// <summary>
        /// Used by both mapping updates to find this control's mapping through FindMappingByCC.
        /// </summary>
        public string ContentControlID;
        private NetOffice.WordApi.Document hostingWordDoc;

        public NetOffice.WordApi.Document HostingWordDoc
        {
            get { return hostingWordDoc; }
            set { hostingWordDoc = value; }
        }

        #region 设置小数位
        private void BtnSetDecimal_Click(object sender, RoutedEventArgs e)
        {
            // Assigning through DecimalsStr validates the shown value, so a non-integer or
            // out-of-range TB_Decimal text throws here.
            DecimalsStr = TB_Decimal.Text;
            Grid_SetDecimal.Visibility = Visibility.Visible;
            TB_Decimal.Visibility = Visibility.Hidden;
            BtnSetDecimal.Visibility = Visibility.Hidden;
            TBX_Decimal.Focus();
            // Puts the caret after the first character of the edit box.
            TBX_Decimal.SelectionStart = 1;
        }

        private void BtnSaveDecimal_Click(object sender, RoutedEventArgs e)
        {
            // Non-VIP users get no message, and the editor stays open.
            if (!UserVipTypeHelper.IsCurrentUserVip())
                return;

            if (!CheckDecimal())
                return;

            // The mapping is written only after CheckDecimal passes, so the text and the mapping
            // change together.
            TB_Decimal.Text = DecimalsStr.ToString();
            //更新映射中的小数位
            UpdateMappingDecimals();
            Grid_SetDecimal.Visibility = Visibility.Hidden;
            TB_Decimal.Visibility = Visibility.Visible;
            BtnSetDecimal.Visibility = Visibility.Visible;
        }

        private void BtnCancelDecimal_Click(object sender, RoutedEventArgs e)
        {
            Grid_SetDecimal.Visibility = Visibility.Hidden;
            TB_Decimal.Visibility = Visibility.Visible;
            BtnSetDecimal.Visibility = Visibility.Visible;
        }


        /// <summary>
        /// 检查是否输入-10~10范围内的数字
        /// </summary>
        /// <returns></returns>
        private bool CheckDecimal()
        {
            // Either the binding's error flag, such as after the DecimalsStr setter rejected the
            // text, or a blank value fails the check.
            if (TBX_Decimal.GetBindingExpression(TextBox.TextProperty).HasError || string.IsNullOrWhiteSpace(DecimalsStr))
            {
                MessageBox.Show("小数位数超出范围，应小于等于10，大于等于-10。");
                return false;
            }

            return true;
        }
        private string decimalsStr;
        public string DecimalsStr
        {
            get
            {
                return decimalsStr;
            }
            set
            {
                // An unchanged value returns early and raises no PropertyChanged.
                if (decimalsStr == value)
                {
                    return;
                }

                // Null or empty clears the value without checks. Whitespace-only text reaches
                // TryParse and throws. "11" throws the range error, while " 3 " is stored
                // untrimmed and int.Parse later accepts it.
                if (!String.IsNullOrEmpty(value))
                {
                    int tTry = -1;
                    if (!Int32.TryParse(value.Trim(), out tTry))
                    {
                        throw new Exception("您输入的有误，仅接受整数的输入。");
                    }
                    else
                    {
                        if (tTry < -10 || tTry > 10)
                        {
                            throw new Exception(String.Format("您输入的有误（从{0}到{1}）。", -10, 10));
                        }
                    }
                }
                decimalsStr = value;
                this.RaisePropertyChanged("DecimalsStr");
            }
        }

        /// <summary>
        /// 修改word中的映射
        /// </summary>
        private void UpdateMappingDecimals()
        {
            var xbrlMapping = new XbrlMapping(HostingWordDoc);
            // The control's mapping must be an ItemMapping; otherwise mapping is null and the
            // filter below throws.
            var mapping = xbrlMapping.FindMappingByCC(this.ContentControlID) as ItemMapping;
            // Every item mapping sharing the element name and context gets the same decimals,
            // keeping repeated uses of one fact consistent.
            var ms = xbrlMapping.ItemMappings.Where(m => m.EleName == mapping.EleName
                && m.ContextId == mapping.ContextId);
            foreach (var m in ms)
            {
                m.Decimals = int.Parse(this.DecimalsStr);
            }
            // Changes exist only on the in-memory XbrlMapping until this writes them into the
            // document.
            xbrlMapping.SaveToWord(HostingWordDoc);
        }

        protected virtual void RaisePropertyChanged(string propertyName)
        {
            // Copying the handler first keeps the null check and the call on the same delegate.
            var handler = PropertyChanged;
            if (handler != null)
                handler.Invoke(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
        }
        public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged;

        #endregion



        private void TBX_Decimal_KeyUp(object sender, KeyEventArgs e)
        {
            // Enter saves and Escape cancels, with the same VIP and range checks as the buttons.
            if (e.Key == Key.Enter)
            {
                BtnSaveDecimal_Click(this, null);
            }
            else if (e.Key == Key.Escape)
            {
                BtnCancelDecimal_Click(this, null);
            }
        }

        #region 设置数字格式
        private void BtnSetFormat_Click(object sender, RoutedEventArgs e)
        {
            // Preselects the list entry equal to the current format text, so an empty format
            // selects index 0.
            CBX_Format.SelectedItem = TB_Format.Text;
            Grid_SetFormat.Visibility = Visibility.Visible;
            TB_Format.Visibility = Visibility.Hidden;
            BtnSetFormat.Visibility = Visibility.Hidden;
        }

        private void BtnSaveFormat_Click(object sender, RoutedEventArgs e)
        {
            if (!UserVipTypeHelper.IsCurrentUserVip())
                return;

            // Index 0 is the empty string, so saving "no format" shows a blank field.
            TB_Format.Text = CBX_Format.SelectedItem as string;
            //更新映射中的格式
            UpdateMappingFormat();
            Grid_SetFormat.Visibility = Visibility.Hidden;
            TB_Format.Visibility = Visibility.Visible;
            BtnSetFormat.Visibility = Visibility.Visible;
        }

        private void BtnCancelFormat_Click(object sender, RoutedEventArgs e)
        {
            Grid_SetFormat.Visibility = Visibility.Hidden;
            TB_Format.Visibility = Visibility.Visible;
            BtnSetFormat.Visibility = Visibility.Visible;
        }

        /// <summary>
        /// 修改word中的映射
        /// </summary>
        private void UpdateMappingFormat()
        {
            var xbrlMapping = new XbrlMapping(HostingWordDoc);
            var mapping = xbrlMapping.FindMappingByCC(this.ContentControlID) as ItemMapping;
            var ms = xbrlMapping.ItemMappings.Where(m => m.EleName == mapping.EleName
                && m.ContextId == mapping.ContextId);
            foreach (var m in ms)
            {
                // Index 0 stores null rather than the empty string. With no selection (index -1)
                // the formats stay unchanged, but the mapping is still saved.
                if (CBX_Format.SelectedIndex == 0)
                {
                    m.Format = null;
                }
                else if (CBX_Format.SelectedIndex == 1)
                {
                    m.Format = "#,0.00";
                }
            }
            xbrlMapping.SaveToWord(HostingWordDoc);
        }
        #endregion



    }
}
