/*
 * Shows a popup window for a single notice. The Notice setter splits a comma-separated string into
 * a shortened title and a link, and clicking the title opens that link and closes the popup. One
 * close mask closes only this popup; the other sets CloseAll first, so whoever handles Closed can
 * dismiss every popup. The remaining handlers only change opacity or text colour on hover.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media;
using System.Runtime.CompilerServices;

namespace GarteLix
{
    /// <summary>
    /// NewReportNoticeWindow.xaml 的交互逻辑
    /// </summary>
    public partial class NewReportNoticeWindow : Window
    {
        /// <summary>
        /// Link opened when the title is clicked; an empty value means there is no usable notice
        /// and the click only shows a message.
        /// </summary>
        private string thisHerf = "";

        [MethodImpl(MethodImplOptions.NoInlining)]
        public NewReportNoticeWindow()
        {
            this.InitializeComponent();
            this.ShowInTaskbar = false;
            // CloseAll starts false, and only the close-all mask sets it; it is read by whoever
            // handles the Closed event.
            this.CloseAll = false;
        }

        public bool CloseAll
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get;
            [MethodImpl(MethodImplOptions.NoInlining)]
            set;
        }

        public string Notice
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Write-only: a null or blank value leaves no link and shows a placeholder text.
                if (string.IsNullOrWhiteSpace(value))
                {
                    this.tb_notice.Text = "当前无可用公告";
                }
                else
                {
                    try
                    {
                        // The first non-empty field is the title and the second is the id appended
                        // to the link; "Update,123" shows "【公告】Update" and links to ".../123". A
                        // title longer than 20 characters keeps its first 19 plus "...", so a
                        // 25-character title becomes 22.
                        string msg = value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[0];
                        if (msg.Length > 20)
                        {
                            msg = msg.Remove(19) + "...";
                        }
                        this.tb_notice.Text = "【公告】" + msg + "";
                        this.thisHerf = "http://notice.example/info/" + value.Split(new char[] { ',' }, StringSplitOptions.RemoveEmptyEntries)[1];
                    }
                    catch
                    {
                        // With fewer than two fields, indexing [1] throws, and the title already
                        // written is replaced by a generic prompt while the link is cleared.
                        this.thisHerf = "";
                        this.tb_notice.Text = "点击查看公告...";
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void tb_notice_MouseDown(object sender, MouseButtonEventArgs e)
        {
            if (string.IsNullOrWhiteSpace(thisHerf))
            {
                MessageBox.Show("当前无可用公告");
                return;
            }
            try
            {
                // The link is handed to explorer; the popup closes only if that launch did not
                // throw.
                System.Diagnostics.Process.Start("explorer", thisHerf);
                this.Close();
            }
            catch
            {
                MessageBox.Show("指定的地址可能不可访问");
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Mask_CloseAll_MouseDown(object sender, MouseButtonEventArgs e)
        {
            // CloseAll must be set before Close, because the Closed handler reads it during
            // closing.
            this.CloseAll = true;
            this.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Mask_Close_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Mask_CloseAll_MouseEnter(object sender, MouseEventArgs e)
        {
            // Both masks turn fully transparent while hovered and return to 0.3 opacity on leave.
            Mask_CloseAll.Opacity = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Mask_CloseAll_MouseLeave(object sender, MouseEventArgs e)
        {
            Mask_CloseAll.Opacity = 0.3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Mask_Close_MouseEnter(object sender, MouseEventArgs e)
        {
            Mask_Close.Opacity = 0;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Mask_Close_MouseLeave(object sender, MouseEventArgs e)
        {
            Mask_Close.Opacity = 0.3;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void tb_notice_MouseEnter(object sender, MouseEventArgs e)
        {
            this.tb_notice.Foreground = Brushes.Red;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void tb_notice_MouseLeave(object sender, MouseEventArgs e)
        {
            this.tb_notice.Foreground = Brushes.White;
        }
    }
}
