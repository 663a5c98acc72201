/*
 * Supplies ribbon button labels that depend on the document hosting the control and on its
 * DocumentContext. An XBRL report that already holds content controls gets the update and edit
 * labels, other documents the upload and edit-invalid labels. The period label appends the report
 * configuration's Name when one is set, and any other control ID gets null.
 */
using PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using IxlaLix.FactSheet;
using IxlaLix.ReportSystem.FactSheet;
using NetOffice.Utils;
using NetOffice.WordApi;
using System.Linq;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    internal class DocumentInfoFunc
    {
        #region update label of button
        public static string GetLabel(NetOffice.OfficeApi.IRibbonControl control)
        {
            // The hosting document proxy is disposed when the callback returns, after the label
            // has been chosen.
            using (var wordDoc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                var context = DocumentContext.GetContext(wordDoc);

                if (control.Id == "btSaveToDataBase")
                {
                    if (context.IsReport && context.ReportConfig != null && context.ReportConfig.IsXBRL)
                    {
                        // The collection proxy is disposed after Any checks for at least one
                        // content control.
                        using (var ccs = wordDoc.ContentControls)
                        {
                            if (ccs.Any<ContentControl>())
                                return "⑥ 更新模板";
                        }
                    }
                    return "⑥ 上传模板";
                }
                if (control.Id == "btLabelEnvironment")
                {
                    if (context.ReportConfig != null)
                    {
                        return "⑦ 所属年/期:" + context.ReportConfig.Name;
                    }
                    return "⑦ 当前年/期";
                }
                if (control.Id == "btShowCustomMapping")
                {
                    if (context.IsReport && context.ReportConfig != null && context.ReportConfig.IsXBRL)
                    {
                        using (var ccs = wordDoc.ContentControls)
                        {
                            if (ccs.Any<ContentControl>())
                                return "④ 编辑";
                        }
                    }
                    return "④ 编辑无效";
                }

                return null;
            }
        }
        #endregion
    }
}
