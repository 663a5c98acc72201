/*
 * Exports the XBRL data held in a Word document to an instance file. It validates and shows the
 * result, lets the user continue past failed checks, asks for a target path, processes contexts
 * and references, adds comments and saves the XML. Any exception is logged and shown in a message
 * box.
 */
using Log4cb;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Windows.Forms;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class ExportXbrlFunc
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Export(Document wordDoc, Type dataVerificationPaneType)
        {
            try
            {
                // The Word window handle is taken before validation and passed to
                // ShowValidationResult along with the pane type.
                IntPtr wordHwnd = WordHelper.GetActiveWordHwnd(wordDoc.Application);

                XBRLKernel.XbrlInstance xbrlInstance;
                ValidationResult validationRslt;
                XbrlValidationFunc.ExportAndValidate(wordDoc, out xbrlInstance, out validationRslt);

                XbrlValidationFunc.ShowValidationResult(wordDoc, xbrlInstance, validationRslt, dataVerificationPaneType, wordHwnd, false);

                // OK continues and Cancel aborts; closing the box also returns Cancel for
                // OKCancel, so that aborts too.
                if (!validationRslt.IsPerfect)
                {
                    if (System.Windows.Forms.MessageBox.Show("校验未全部通过，是否继续导出XBRL实例文件？", "继续导出XBRL", MessageBoxButtons.OKCancel) == DialogResult.Cancel)
                    {
                        return;
                    }
                }

                string path = SelectXbrlInstanceFileToExport(wordDoc);
                if (string.IsNullOrEmpty(path))
                    return;
                // Contexts and references are processed only after a path is chosen, so cancelling
                // the dialog leaves the instance untouched.
                XbrlUtils.ProcessContextAndRef(xbrlInstance, wordDoc);
                var xmlDoc = xbrlInstance.ToXml();
                XbrlUtils.AddCommentsToXbrlInstance(xmlDoc, wordDoc);
                xmlDoc.Save(path);

                System.Windows.Forms.MessageBox.Show("XBRL 实例文件保存成功!");
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex);
                System.Windows.Forms.MessageBox.Show($"操作过程中发生错误: {ex.Message}");
            }
        }

        /// <summary>
        /// Suggests "{ZhengQuanDaiMa}_{ReportCode}_{report
        /// date}_{DocumentElement.XbrlInstance}.xbrl". The start folder is the document's own
        /// folder when it has a rooted path, and otherwise the application's XBRL directory, which
        /// is created if missing. The dialog reopens while the chosen existing file is open, and
        /// the method returns null on cancel.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string SelectXbrlInstanceFileToExport(Document wordDoc)
        {
            string file = null;
            DocumentContext.GetContext(wordDoc);
            XbrlInfo xbrlInfo = new XbrlInfo(wordDoc);
            file = string.Format("{0}_{1}_{2}_{3}.xbrl", xbrlInfo.ZhengQuanDaiMa, xbrlInfo.ReportCode, XbrlUtils.GetReportDate(wordDoc), DocumentElement.XbrlInstance);

            SaveFileDialog dlg = new SaveFileDialog();
            string defaultDir = IxlaLix.ReportSystem.Common.ApplicationHelper.GetXbrlInstanceDirectory();
            if (!string.IsNullOrEmpty(wordDoc.FullName) && System.IO.Path.IsPathRooted(wordDoc.FullName))
            {
                defaultDir = wordDoc.Path;
            }
            if (!Directory.Exists(defaultDir))
            {
                Directory.CreateDirectory(defaultDir);
            }
            dlg.InitialDirectory = defaultDir;
            dlg.Filter = "(*.xbrl)|*.xbrl";
            if (!string.IsNullOrEmpty(file))
                dlg.FileName = file;

            while (true)
            {
                var rslt = dlg.ShowDialog();
                if (rslt != System.Windows.Forms.DialogResult.OK)
                {
                    break;
                }

                var newFile = dlg.FileName;
                if (!File.Exists(newFile) || !IxlaLix.ReportSystem.Common.WinAPI.IsFileOpened(newFile))
                {
                    return newFile;
                }
                System.Windows.Forms.MessageBox.Show("该文件已打开，请先关闭该文件，再尝试保存。", "文件已打开", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
            }

            return null;
        }
    }
}
