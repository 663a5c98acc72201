/*
 * Builds a summary document for the current report. It exports the report's XBRL data to a temp
 * file, opens a new document from the summary template, imports that data, and then finalizes the
 * new document. CanGenerateSummary is the availability test, and GenerateSummary repeats its
 * config check before doing the work. ResetReportSN, with ReplaceReportSN as its MatchEvaluator,
 * increments every number in the new document's GongGaoBianHao value. Screen updating and the wait
 * cursor are switched off and restored around the work, and any failure is logged and reported in
 * a message box.
 */
using System;
using System.Collections.Generic;
using System.Windows;
using System.IO;
using System.Text.RegularExpressions;

using IxlaLix.ReportSystem.ReportEditor;
using IxlaLix.ReportSystem.Common;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// 生成摘要
    /// </summary>
    public class GenerateSummaryFunc
    {
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void GenerateSummary(WordAddinBase addin, NetOffice.WordApi.Document wordDoc)
        {
            // Returns silently when there is no context, no report config, or no summary template
            // file name.
            DocumentContext context = DocumentContext.GetContext(wordDoc);
            if (context == null
               || context.ReportConfig == null
               || String.IsNullOrEmpty(context.ReportConfig.SummaryTemplateFileName))
            {
                return;
            }

            string templateFileName = context.ReportConfig.SummaryTemplateFileName;
            // The template path is the program folder, then the summary template folder, then the
            // configured file name.
            templateFileName = Path.Combine(ApplicationHelper.GetProgramLocation(), ReportTemplateData.GetTemplatePath(TemplateType.Summary), templateFileName);

            if (!File.Exists(templateFileName))
            {
                MessageBox.Show("摘要模板文件未找到,无法生成摘要!");
                return;
            }

            // Refuses documents with tracked revisions, because the summary is built from the
            // exported XBRL data, which does not carry them.
            if (WordHelper.HasRevisions(wordDoc))
            {
                MessageBox.Show("摘要是基于XBRL XML原始文档生成的,XBRL XML原始文档中未包含修订标记的内容,无法自动更新生成摘要中的修订标记!");
                return;
            }

            using (new ProcessTimer(LogHelperLocator.LogHelper, "GenerateSummary"))
            {
                // Turned off before the try and restored in finally, so it is re-enabled even on
                // failure; the earlier returns happen before this point and need no restore. While
                // it is off, ForbidContentControlAddFunc's add handler does not delete the
                // controls this method creates.
                addin.MyApplication.ScreenUpdating = false;
                using (NetOffice.WordApi.System wordSystem = addin.MyApplication.System)
                {
                    try
                    {
                        wordSystem.Cursor = WdCursorType.wdCursorWait;
                        string tempDataFilePath = System.IO.Path.GetTempFileName();
                        XbrlInfo xbrl = new XbrlInfo(wordDoc);
                        // Exports the source report's XBRL instance to the temp file that the
                        // summary document imports below.
                        XbrlUtils.ExportXbrlInstanceFile(wordDoc, tempDataFilePath, true);

                        // Publishes the operation context through ApplicationHelper before the
                        // template document is created. It carries the report identity read from
                        // the source document's XBRL data and the current process id.
                        ApplicationHelper.SetAppParas(new AppParas
                        {
                            OpType=OperationType.GenerateSummary,
                            SymbolCode=xbrl.ZhengQuanDaiMa,
                            SymbolName=xbrl.ZhengQuanJianChen,
                            ReportCode=context.ReportConfig.Code,
                            ReportDate=xbrl.GongGaoRiQi,
                            ReportYear=xbrl.ReportYear,
                            WordAppProcessIds = new List<int>() { System.Diagnostics.Process.GetCurrentProcess().Id }
                        });

                        using (Document tempDoc = addin.MyApplication.Documents.Add(templateFileName))
                        {
                            ImportXbrlFunc.ImportXbrlSummary(tempDoc, tempDataFilePath);

                            // Captured right after the import, so the deletion below removes
                            // exactly the controls present at that point, after ResetReportSN and
                            // FillCC have worked on the document.
                            List<ContentControl> checkedCCs = WordHelper.GetAllContentControls(tempDoc);

                            ResetReportSN(tempDoc);

                            ClearCCValuesFunc.FillCC(tempDoc, ClearCCValuesFunc.StrEmptySupplierInfo, true);

                            WordHelper.DeleteContentControls(checkedCCs, tempDoc);

                            // 写入映射到 Word文档
                            XbrlMapping xbrlMapping = new XbrlMapping();
                            // Writes a fresh XbrlMapping into the summary document.
                            xbrlMapping.SaveToWord(tempDoc);

                            tempDoc.Activate();

                            MessageBox.Show("要素已更新完成!");

                            addin.UpdateRibbon(tempDoc);
                        }
                    }
                    catch (Exception ex)
                    {
                        LogHelperLocator.LogHelper.LogErrMsg(ex, "生成摘要出错!");
                        // Any exception from export, import, numbering or filling ends up here;
                        // the partly built summary document is not closed.
                        MessageBox.Show("抱歉,生成摘要出现异常,可以尝试使用\"导入XBRL要素\"替代!");
                    }
                    finally
                    {
                        wordSystem.Cursor = WdCursorType.wdCursorNormal;
                        addin.MyApplication.ScreenUpdating = true;
                    }
                }
            }
        }

        /// <summary>
        /// Reads the summary document's GongGaoBianHao, replaces each run of digits through
        /// ReplaceReportSN, and writes the result back.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void ResetReportSN(NetOffice.WordApi.Document wordDoc)
        {
            XbrlInfo xbrl = new XbrlInfo(wordDoc);
            string origReportSN = xbrl.GongGaoBianHao;
            MatchEvaluator meBianHao = new MatchEvaluator(ReplaceReportSN);
            xbrl.GongGaoBianHao = Regex.Replace(origReportSN, @"\d+", meBianHao);
            xbrl.SaveToWord(wordDoc);
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static string ReplaceReportSN(Match match)
        {
            // Adds one and pads to the original digit count. For example, "007" becomes 7+1=8,
            // formatted with "000" as "008", while "99" becomes "100" and grows past its width. A
            // digit run too large for int makes int.Parse throw, which GenerateSummary's catch
            // reports.
            return (int.Parse(match.Value) + 1).ToString("0".PadRight(match.Length, '0'));
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool CanGenerateSummary(NetOffice.WordApi.Document wordDoc)
        {
            // True only for a valid report whose config names a summary template. Unlike
            // GenerateSummary, it does not check that the template file exists or that the
            // document has no revisions.
            if (!XbrlUtils.IsValidReport(wordDoc))
            {
                return false;
            }

            DocumentContext context = DocumentContext.GetContext(wordDoc);
            if (context==null)
            {
                return false;
            }

            if (context.ReportConfig!=null)
            {
                if (!String.IsNullOrEmpty(context.ReportConfig.SummaryTemplateFileName))
                {
                    return true;
                }
                else
                {
                    return false;
                }

            }

            return false;
        }

    }
}
