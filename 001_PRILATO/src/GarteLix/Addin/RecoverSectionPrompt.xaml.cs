/*
 * Modal notice about recovered sections that the user can turn off for good. ShowPrompt returns at
 * once if the stored key NOT_PROMPT_RECOVERY holds "True", otherwise opens the document map pane
 * if hidden and shows the dialog; BtnOk_Click writes that key when the checkbox is ticked.
 */
using PRILATO.Common.DBRepositories;
using static PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using NetOffice.WordApi;
using System;
using System.Windows;
using System.Windows.Controls;

namespace GarteLix.Addin
{
    /// <summary>
    /// RecoverSectionPrompt.xaml 的交互逻辑
    /// </summary>
    public partial class RecoverSectionPrompt : System.Windows.Window
    {
        public RecoverSectionPrompt()
        {
            InitializeComponent();

            this.SetOwner(WordAddinBase.Instance.Application);
        }

        public static void ShowPrompt(NetOffice.WordApi.Document wordDoc)
        {
            // 如果noPrompt被置为True，不再提示
            try
            {
                KeyValueRepository repo = new KeyValueRepository();
                string val = repo.GetValue("NOT_PROMPT_RECOVERY");
                // Compared case-insensitively, so "true" and "True" both suppress; a read failure
                // is logged and the prompt is shown anyway.
                if (string.Equals(val, Boolean.TrueString, StringComparison.OrdinalIgnoreCase))
                    return;
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
            }

            bool isVisible = RibbonHandlers.ShowDocumentMap.GetPaneVisible(wordDoc);
            // The pane is opened only when hidden; an already visible pane is left as is.
            if (!isVisible)
            {
                RibbonHandlers.ShowDocumentMap.Show(wordDoc);
            }

            RecoverSectionPrompt prompt = new RecoverSectionPrompt();
            prompt.ShowDialog();
        }

        private void BtnOk_Click(object sender, RoutedEventArgs e)
        {
            // IsChecked is nullable, so only an explicit tick saves the opt-out; a write failure
            // is logged and the dialog still closes.
            if (Chbx.IsChecked == true)
            {
                //save config
                try
                {
                    KeyValueRepository repo = new KeyValueRepository();
                    repo.SetValue("NOT_PROMPT_RECOVERY", Boolean.TrueString);
                }
                catch (Exception ex)
                {
                    LogHelper.LogErrMsg(ex);
                }
            }
            
            Close();
        }
    }
}
