/*
 * Writes the document's XBRL instance to an .xbrl file chosen by the user. Export first validates
 * and shows the result. After a failed validation, OK continues and Cancel aborts. It then asks
 * for a path, processes contexts and references, serializes the instance, adds comments to the XML
 * and saves it. Any exception is logged and shown in a message box.
 */
using System;
using System.Windows.Forms;
using PRILATO.Common.WordAddin;
using NetOffice;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System.IO;
using System.Xml;
using XBRLKernel;
using PRILATO.Common.Utils;
namespace IxlaLix.ReportSystem.WordAddinCommon
{
    class ExportXbrlFunc
    {

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Export(Document wordDoc, Type dataVerificationPaneType)
        {
            try
            {
                IntPtr wordActiveHwnd = WordHelper0.GetActiveWordHwnd(wordDoc.Application);

                XbrlInstance instance=null;
                ValidationResult validateError;
                XbrlValidationFunc.ExportAndValidate(wordDoc, out instance,  out validateError);
                XbrlValidationFunc.ShowValidationResult(wordDoc, instance, validateError, false);

                // OK on this prompt still continues the export despite validation errors; only
                // Cancel stops it.
                if (!validateError.IsPerfect)
                {
                    DialogResult dr = MessageBox.Show("报告验证未通过，请先修改错误后重新导出。", "导出XBRL", MessageBoxButtons.OKCancel);
                    if (dr == DialogResult.Cancel) return;
                }

                string file = SelectXbrlInstanceFileToExport(wordDoc);
                if (string.IsNullOrEmpty(file)) return;

                // Contexts and references are processed only after a path is chosen, just before
                // the instance is serialized.
                XbrlUtils0.ProcessContextAndRef(instance, wordDoc);
                XmlDocument xml = instance.ToXml();

                XbrlUtils0.AddCommentsToXbrlInstance(xml, wordDoc);

                xml.Save(file);
                MessageBox.Show(@"文件已生成。");
            }
            catch (Exception ex)
            {
                Logger.LogHelper.LogErrMsg(ex);
                MessageBox.Show(String.Format("导出XBRL出错\r\n{0} ", ex.Message));
            }

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string SelectXbrlInstanceFileToExport(Document wordDoc)
        {
            String selectedFile = null;
            DocumentContext ctx = DocumentContext.GetContext(wordDoc);
            XbrlInfo basicInfo = new XbrlInfo(wordDoc);
            // The suggested name joins ZhengQuanDaiMa, ReportCode, the report date and a fixed
            // suffix with hyphens.
            selectedFile = string.Format("{0}-{1}-{2}-{3}", basicInfo.ZhengQuanDaiMa, basicInfo.ReportCode, XbrlUtils0.GetReportDate(wordDoc), "定期报告.xbrl");


            SaveFileDialog dlg = new SaveFileDialog();
            dlg.Filter = "XBRL实例文档|" + "*.xbrl";

            if (!string.IsNullOrEmpty(selectedFile))
                dlg.FileName = selectedFile;

            // The dialog reopens while the chosen existing file is open in another application;
            // Cancel returns null and Export stops.
            while (true)
            {
                if (dlg.ShowDialog() == DialogResult.OK)
                {
                    string file = dlg.FileName;
                    if (File.Exists(file) && WinAPI.IsFileOpened(file))
                    {
                        MessageBox.Show("该文件无法写入，因为它正在被另一个应用程序使用。请关闭正在使用此文件的所有应用程序，然后再尝试访问它。", "该文件正在使用中", MessageBoxButtons.OK, MessageBoxIcon.Warning);
                        continue;
                    }

                    return file;
                }
                else
                    return null;
            }
        }
    }
}
