/*
 * Sends a Word report to the server from a worker thread, choosing one of four send paths from the
 * kind of report found in the document. SendToServer unpacks a SendingPara, classifies the
 * document through DocumentInfo or DocumentContext, and hands the document and its
 * ShowUpdateProgress window to the matching path. Each path runs the same order: connect, check
 * that the document's ZhengQuanDaiMa matches the user, pick an existing flow, save, export files
 * into a fresh temp folder, zip them, upload, and publish the returned link. The progress window
 * is the shared state: paths set its Step, Finish and Url, and run every message box and dialog
 * through its Dispatcher. On any early stop the path sets Finish and returns instead of throwing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using NetOffice.WordApi;
using System.Windows.Forms;
using System.Windows;
using System.Threading;
using ICSharpCode.SharpZipLib.Zip;
using System.Windows.Threading;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using static PRILATO.Common.Utils.Logger;
using IxlaLix.ReportSystem.WordAddinCommon;
using PRILATO.Common;
using System.Windows.Interop;
using PRILATO.Common.WordAddin;
using NetOffice.WordApi.Enums;


using GarteLix.Addin;

using System.Windows.Input;
using Microsoft.Win32;
using XBRLKernel;
using XbrlInfo = IxlaLix.ReportSystem.WordAddinCommon.XbrlInfo;
using WordHelper = IxlaLix.ReportSystem.WordAddinCommon.WordHelper;
using WindowWrapper = IxlaLix.ReportSystem.WordAddinCommon.WindowWrapper;
using XbrlUtils = IxlaLix.ReportSystem.WordAddinCommon.XbrlUtils;

// 流程说明
// Send方法先会做一些检查工作，检查都通过后，弹出一个状态窗口，然后调用
// SendToServer方法，但是，SendToServer方法却是运行在一个新的线程中，以
// 确保状态窗口可以更新进度。

namespace ZalleLor
{
    /// <summary>
    /// 发送
    /// </summary>
    public partial class SendReportFunc
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void SendToServer(object para)
        {
            {
                // The parameter is typed object and must be a SendingPara; any other value makes
                // the cast yield null, and the next line then fails before the try block.
                SendingPara sendingPara = para as SendingPara;
                // The finally below runs inside this using, so ScreenUpdating is restored before
                // the NetOffice document wrapper is disposed.
                using (Document wordDoc = sendingPara.WordDoc)
                {
                    ShowUpdateProgress dlg = sendingPara.Win;
                    // 发送
                    try
                    {
                        DocType docType = DocType.Other; // 0==新版xbrl报告表；1==旧版xbrl报告表；2==新版非xbrl报告表；3==旧版非xbrl报告表；4==其他
                        DocumentInfo newVerDocInfo = null;
                        DocumentContext oldVerDocInfo = null;

                        #region 分别判断报告表的类型
                        // The new-version reader is asked first. The old DocumentContext is only
                        // read when the document is not a new-version report, so a document both
                        // could read is treated as new-version.
                        newVerDocInfo = DocumentInfo.Get(wordDoc);
                        if (newVerDocInfo.IsReport)
                        {
                            if (newVerDocInfo.Config.IsXBRL)
                                docType = DocType.NewVersionXBRLReport;
                            else
                                docType = DocType.NewVersionNonXBRLReport;
                        }
                        else
                        {
                            oldVerDocInfo = DocumentContext.GetContext(wordDoc);
                            if (oldVerDocInfo.IsReport)
                            {
                                if (oldVerDocInfo.ReportConfig.IsXBRL)
                                    docType = DocType.OldVersionXBRLReport;
                                else
                                    docType = DocType.OldVersionNonXBRLReport;
                            }
                        }
                        #endregion

                        #region 根据文档类型进行发送前检测、导出、发送工作
                        if (docType == DocType.OldVersionXBRLReport)
                            SendToServer_OldVersionXbrl(wordDoc, dlg);
                        else if (docType == DocType.OldVersionNonXBRLReport)
                            SendToServer_OldVersionNonXbrl(wordDoc, dlg);
                        else if (docType == DocType.NewVersionXBRLReport)
                            SendToServer_NewVersionXbrl(wordDoc, dlg);
                        else if (docType == DocType.NewVersionNonXBRLReport)
                            SendToServer_NewVersionNonXbrl(wordDoc, dlg);
                        else //非报告表走老流程
                            SendToServer_OldVersionNonXbrl(wordDoc, dlg);
                        #endregion

                    }
                    catch (Exception ex)
                    {
                        // Any exception that escapes a send path is logged, then the window is
                        // marked finished and the message is shown on the window's UI thread.
                        LogHelper.LogErrMsg(ex);
                        Invoke(dlg.Dispatcher, () =>
                        {
                            dlg.Finish = true;
                            System.Windows.MessageBox.Show(ex.Message);
                        });
                    }
                    finally
                    {
                        // Word screen updating is turned back on in every case: success, early
                        // return or exception.
                        wordDoc.Application.ScreenUpdating = true;
                    }
                }
            }
        }

        #region 运行在新线程中的发送函数

        /// <summary>
        /// Returns true with id null when the server lists no flows, true with the chosen flow id
        /// when the user confirms a selection, and false when the user cancels. It throws when the
        /// query fails, using the server's message if one came back and a fixed connection-failure
        /// message otherwise.
        /// </summary>
        static bool GetExistingFlowId(DorvaVelUserInfo userInfo,
            XbrlInfo xbrlInfo,
            ShowUpdateProgress dlg, out string id)
        {
            id = null;

            QueryFlowsRequest req = new QueryFlowsRequest
            {
                duuId = userInfo.duuid,
                token = userInfo.token,
                noticeType = xbrlInfo.ReportCode,
                reportCode = xbrlInfo.GongGaoBianHao,
                reportDate = xbrlInfo.GongGaoRiQi.ToString("yyyy-MM-dd")
            };
            // The query keys on the user's duuid and token plus the report's code, number and
            // announcement date formatted as yyyy-MM-dd.
            var ans = ConnectFunc.QueryFlows(userInfo, req);
            if (ans != null && ans.result)
            {
                if (ans.items == null || ans.items.Count == 0)
                {
                    id = null;
                    return true;
                }

                // These locals are written inside the dispatcher lambda. Dispatcher.Invoke is
                // synchronous, so they hold their final values once the call returns to this
                // worker thread.
                bool rtn = false;
                string id1 = null;

                dlg.Dispatcher.Invoke(new Action(() =>
                {
                    SelectExistingFlow form = new SelectExistingFlow(ans.items);
                    form.Owner = dlg;

                    // The progress window is hidden while the modal selection dialog it owns is
                    // open, and is shown again whichever way the dialog closes.
                    dlg.Visibility = Visibility.Hidden;
                    var dialogret = form.ShowDialog();
                    if (dialogret == true)
                    {
                        id1 = form.SelectedExistingFlowId;
                        rtn = true;
                    }
                    else
                        rtn = false;
                    dlg.Visibility = Visibility.Visible;
                }));

                id = id1;
                return rtn;
            }
            else
            {
                if (ans != null)
                    throw new Exception(ans.message);
                throw new Exception("连接服务器失败");
            }
        }

        /// <summary>
        /// 发送旧版xbrl报告
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="dlg"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void SendToServer_OldVersionXbrl(Document wordDoc, ShowUpdateProgress dlg)
        {

            // Old XBRL path. It reports steps 1 to 4 on the progress window, with 4 meaning the
            // upload finished and dlg.Url is set.
            XbrlInfo xbrlInfo = XbrlInfoHelper.GetXbrlInfo(wordDoc);
            dlg.Step = 1;
            // A null user means the connection failed; TryConnect is left to tell the user, and
            // this path just stops.
            DorvaVelUserInfo userInfo = TryConnect(dlg);
            if (userInfo == null)
                return;

            // The document's ZhengQuanDaiMa must equal the duuid returned at login. On a mismatch,
            // both values are logged, the user is warned, and nothing is exported.
            if (xbrlInfo.ZhengQuanDaiMa != userInfo.duuid)
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    dlg.Finish = true;
                    System.Windows.MessageBox.Show(Strings.当前用户证券代码和文档的证券代码不一致请检查是否用错文档);
                    LogHelper.LogDebugMsg("文档中的证券代码为{0}，客户端用户验证时获取到的证券代码为：{1}",
                        xbrlInfo.ZhengQuanDaiMa, userInfo.duuid);
                });
                return;
            }

            string flowId = null;

            try
            {
                // A false result means the user cancelled the flow choice, so the window is closed
                // with no message. An exception from the query is shown as its message.
                if (!GetExistingFlowId(userInfo, xbrlInfo, dlg, out flowId))
                {
                    Invoke(dlg.Dispatcher,
                        () =>
                        {
                            dlg.Finish = true;
                        });
                    return;
                }
            }
            catch (Exception ex)
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    dlg.Finish = true;
                    System.Windows.MessageBox.Show(ex.Message);
                });
                return;
            }


            // Saves the document before the XBRL export reads it.
            wordDoc.Save();

            #region 转成xbrl文件
            XbrlInstance xbrl;
            ValidationResult vr;
            try
            {
                // Exports the XBRL instance and validates it in one call. A failure here ends the
                // send with advice to validate locally.
                XbrlValidationFunc.ExportAndValidate(wordDoc, out xbrl, out vr);
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
                Invoke(dlg.Dispatcher,
                    () =>
                    {
                        dlg.Finish = true;
                        System.Windows.MessageBox.Show(Strings.本地数据校验失败请使用XBRL转换工具进行本地数据校验);
                    });
                return;
            }

            // An imperfect validation does not stop the send on its own. The user is asked
            // OK/Cancel in a message box parented to the active Word window. The result starts as
            // Cancel, so only an explicit OK continues.
            if (!vr.IsPerfect)
            {
                System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.Cancel;
                Invoke(dlg.Dispatcher, () =>
                {
                    IntPtr hWord = WordHelper.GetActiveWordHwnd(wordDoc.Application);
                    WindowWrapper window2 = new WindowWrapper(hWord);
                    result = System.Windows.Forms.MessageBox.Show(window2, Strings.XBRL本地数据校验未通过是否继续发送, Strings.警告, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                });

                if (result == System.Windows.Forms.DialogResult.Cancel)
                {
                    dlg.Finish = true;
                    return;
                }

            }

            // Contexts and references are processed on the instance before it is serialised to
            // XML.
            XbrlUtils.ProcessContextAndRef(xbrl, wordDoc);

            var xbrlFileName = Path.GetTempFileName();
            var xmlDoc = xbrl.ToXml();
            XbrlUtils.AddCommentsToXbrlInstance(xmlDoc, wordDoc);
            // GetTempFileName creates a file such as tmp1A2B.tmp. Dropping its last four
            // characters gives tmp1A2B, which becomes the folder that collects every file to be
            // zipped.
            var xbrlFolder = xbrlFileName.Remove(xbrlFileName.Length - 4);
            Directory.CreateDirectory(xbrlFolder);

            // The shared base name for the xml, doc and pdf files has the form
            // code_reportcode_reportdate, for example A_B_C.
            string fileTitle = string.Format("{0}_{1}_{2}",
                xbrlInfo.ZhengQuanDaiMa,
                xbrlInfo.ReportCode,
                XbrlUtils.GetReportDate(wordDoc));

            // The XML must be on disk before the PDF export below, which is given this path.
            xmlDoc.Save(Path.Combine(xbrlFolder, fileTitle + ".xml"));
            #endregion

            dlg.Step = 2;
            wordDoc.Save();
            #region 导出word文档
            ExportWordFunc.Export(wordDoc, Path.Combine(xbrlFolder, fileTitle + ".doc"), false);
            #endregion

            dlg.Step = 3;
            #region 导出为pdf文档
            // 转换成功正式开始上传
            try
            {
                // The PDF is produced from the document together with the saved XBRL file. Any
                // exception is reported as a PDF export failure and ends the send.
                ExportPDFFunc.Export(wordDoc, Addin.Instance, ".pdf", false, null, Path.Combine(xbrlFolder, fileTitle + ".xml"), Path.Combine(xbrlFolder, fileTitle + ".pdf"));
            }
            catch (Exception)
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    dlg.Finish = true;
                    System.Windows.MessageBox.Show(Strings.导出PDF失败无法继续上报);
                });
                return;
            }

            #endregion

            #region 压缩打包文件
            try
            {
                // The zip is named after the Word document plus .zip, for example report.docx.zip,
                // and is written inside the same folder whose files it packs.
                CreateZipFile(xbrlFolder, Path.Combine(xbrlFolder, wordDoc.Name + ".zip"));
            }
            catch (Exception)
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    dlg.Finish = true;
                    System.Windows.MessageBox.Show(Strings.压缩文档失败无法继续上报);
                });
                return;
            }
            #endregion

            #region 发送到服务器
            // fileName must match the zip name built above. reportDate is only sent when an
            // announcement date is set, that is, later than DateTime.MinValue.
            var fileInfo = new UpdateFile
            {
                duuId = userInfo.duuid,
                fileName = wordDoc.Name + ".zip",
                noticeType = xbrlInfo.ReportCode,
                token = userInfo.token,
                reportCode = xbrlInfo.GongGaoBianHao,
                existingFlowId = flowId
            };
            if (xbrlInfo.GongGaoRiQi > DateTime.MinValue)
                fileInfo.reportDate = xbrlInfo.GongGaoRiQi.ToString("yyyy-MM-dd");

            var ret = ConnectFunc.SendFileToServer(userInfo, fileInfo, Path.Combine(xbrlFolder, wordDoc.Name + ".zip"), out string errMsg);
            // A null reply becomes an empty string. Otherwise the success text is lowercased, so
            // the send counts as successful only when it reads true in any letter case.
            string succ = ret == null ? string.Empty : ret.success.ToLower();
            if (string.IsNullOrEmpty(succ) || succ != "true")
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    dlg.Finish = true;
                    IntPtr hwnd = WordHelper.GetActiveWordHwnd(wordDoc.Application);
                    WindowWrapper window2 = new WindowWrapper(hwnd);
                    System.Windows.Forms.MessageBox.Show(window2,
                        string.Format(Strings.xbrl文档发送报错, errMsg));
                });
                return;
            }
            #endregion

            // 获取经由服务器转发后的链接
            var br = Configuration.Brokers.FirstOrDefault(b => b.ID == userInfo.brokerId);
            string url = br.Url;
            dlg.Url = url + ret.message;

            dlg.Step = 4;

        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        static void SendToServer_OldVersionNonXbrl(Document wordDoc, ShowUpdateProgress dlg)
        {
            // Old non-XBRL path, also used for documents of no known report type. It reports steps
            // 11 to 13, with 13 meaning done.
            XbrlInfo xbrlInfo = XbrlInfoHelper.GetXbrlInfo(wordDoc);

            dlg.Step = 11;
            DorvaVelUserInfo userInfo = TryConnect(dlg);
            if (userInfo == null)
                return;

            // The security-code check only runs when the old context marks the document as a
            // report, so plain documents skip it.
            DocumentContext ctx = DocumentContext.GetContext(wordDoc);
            if (ctx.IsReport)
            {
                if (xbrlInfo.ZhengQuanDaiMa != userInfo.duuid)
                {
                    Invoke(dlg.Dispatcher, () =>
                    {
                        dlg.Finish = true;
                        System.Windows.MessageBox.Show(Strings.当前用户证券代码和文档的证券代码不一致请检查是否用错文档);
                        LogHelper.LogDebugMsg("文档中的证券代码为{0}，客户端用户验证时获取到的证券代码为：{1}",
                            xbrlInfo.ZhengQuanDaiMa, userInfo.duuid);
                    });
                    return;
                }
            }

            string flowId = null;

            try
            {
                if (!GetExistingFlowId(userInfo, xbrlInfo, dlg, out flowId))
                {
                    Invoke(dlg.Dispatcher,
                        () =>
                        {
                            dlg.Finish = true;
                        });
                    return;
                }
            }
            catch (Exception ex)
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    dlg.Finish = true;
                    System.Windows.MessageBox.Show(ex.Message);
                });
                return;
            }

            wordDoc.Save();

            var noxbrlFileName = Path.GetTempFileName();
            // Same temp-folder scheme as the XBRL path: the .tmp suffix is cut off to name a new
            // folder.
            var xbrlFolder = noxbrlFileName.Remove(noxbrlFileName.Length - 4);
            Directory.CreateDirectory(xbrlFolder);


            #region 导出word文档
            // The Word copy keeps the document's own file name. No XBRL file is produced on this
            // path.
            ExportWordFunc.Export(wordDoc, Path.Combine(xbrlFolder, wordDoc.Name), false);
            #endregion

            dlg.Step = 12;
            #region 导出为pdf文档
            // 转换成功正式开始上传
            try
            {
                // The PDF takes the document name with its last extension replaced, so report.docx
                // gives report.pdf. The XBRL path argument is empty here. A name without a dot
                // makes Remove throw inside this try, which is reported as a PDF failure.
                ExportPDFFunc.Export(wordDoc, Addin.Instance,
                    ".pdf", false, null, "", Path.Combine(xbrlFolder,
                    wordDoc.Name.Remove(wordDoc.Name.LastIndexOf(".")) + ".pdf"));
            }
            catch (Exception)
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    dlg.Finish = true;
                    System.Windows.MessageBox.Show(Strings.导出PDF失败无法继续上报);
                });
                return;
            }

            #endregion

            #region 压缩打包文件
            try
            {
                CreateZipFile(xbrlFolder, Path.Combine(xbrlFolder, wordDoc.Name + ".zip"));
            }
            catch (Exception)
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    dlg.Finish = true;
                    System.Windows.MessageBox.Show(Strings.压缩文档失败无法继续上报);
                });
                return;
            }
            #endregion

            #region 发送到服务器
            var fileInfo = new UpdateFile
            {
                duuId = userInfo.duuid,
                fileName = Path.Combine(wordDoc.Name + ".zip"),
                token = userInfo.token,
                existingFlowId = flowId,
                noticeType = xbrlInfo.ReportCode
            };
            // Unlike the XBRL paths, reportCode is only sent when the announcement number is not
            // blank.
            if (!string.IsNullOrWhiteSpace(xbrlInfo.GongGaoBianHao))
                fileInfo.reportCode = xbrlInfo.GongGaoBianHao;
            if (xbrlInfo.GongGaoRiQi > DateTime.MinValue)
                fileInfo.reportDate = xbrlInfo.GongGaoRiQi.ToString("yyyy-MM-dd");

            var ret = ConnectFunc.SendFileToServer(userInfo, fileInfo, Path.Combine(xbrlFolder, wordDoc.Name + ".zip"), out string errMsg);
            string succ = ret == null ? string.Empty : ret.success.ToLower();
            if (string.IsNullOrEmpty(succ) || succ != "true")
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    dlg.Finish = true;
                    // This failure message is not parented to the Word window, unlike the XBRL
                    // paths.
                    System.Windows.MessageBox.Show(
                        string.Format(Strings.xbrl文档发送报错, errMsg));
                });
                return;
            }
            #endregion

            // 获取经由服务器转发后的链接
            var br = Configuration.Brokers.FirstOrDefault(b => b.ID == userInfo.brokerId);
            string url = br.Url;
            dlg.Url = url + ret.message;

            dlg.Step = 13;
        }

        /// <summary>
        /// 发送新版xbrl报告
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="dlg"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void SendToServer_NewVersionXbrl(Document wordDoc, ShowUpdateProgress dlg)
        {
            // New-version XBRL path. It uses the step numbers 1 to 4 like the old XBRL path, but
            // exports through the GarteLix handlers.
            var xbrlInfo = XbrlInfoHelper.GetXbrlInfo(wordDoc);
            // Shown before TryConnect so the window reflects the connection stage.
            dlg.Step = 1;
            DorvaVelUserInfo userInfo = TryConnect(dlg);
            if (userInfo == null)
                return;

            if (xbrlInfo.ZhengQuanDaiMa != userInfo.duuid)
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    dlg.Finish = true;
                    System.Windows.MessageBox.Show(Strings.当前用户证券代码和文档的证券代码不一致请检查是否用错文档);
                    LogHelper.LogDebugMsg("文档中的证券代码为{0}，客户端用户验证时获取到的证券代码为：{1}",
                        xbrlInfo.ZhengQuanDaiMa, userInfo.duuid);
                });
                return;
            }

            string flowId = null;

            try
            {
                if (!GetExistingFlowId(userInfo, xbrlInfo, dlg, out flowId))
                {
                    Invoke(dlg.Dispatcher,
                        () =>
                        {
                            dlg.Finish = true;
                        });
                    return;
                }
            }
            catch (Exception ex)
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    dlg.Finish = true;
                    System.Windows.MessageBox.Show(ex.Message);
                });
                return;
            }

            wordDoc.Save();

            #region 转成xbrl文件
            XbrlInstance xbrl = null;
            GarteLix.Addin.RibbonHandlers.XbrlValidation.ValidationResult vr = null;
            // The new-version document info provides the mapping that drives both the export and
            // the validation rules.
            var docInfo = DocumentInfo.Get(wordDoc);
            try
            {
                // The three false flags and two nulls are passed through unchanged to the GarteLix
                // export; its result feeds Validate on the next line.
                xbrl = GarteLix.Addin.RibbonHandlers.ExportReport.Export(wordDoc, docInfo.Mapping, false, false, false, null, null);
                vr = GarteLix.Addin.RibbonHandlers.XbrlValidation.Validate(xbrl, docInfo.Mapping.XbrlCheck);
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
                Invoke(dlg.Dispatcher,
                    () =>
                    {
                        dlg.Finish = true;
                        System.Windows.MessageBox.Show(Strings.本地数据校验失败请使用XBRL转换工具进行本地数据校验);
                    });
                return;
            }

            if (!vr.IsPerfect)
            {
                System.Windows.Forms.DialogResult result = System.Windows.Forms.DialogResult.Cancel;
                Invoke(dlg.Dispatcher, () =>
                {
                    IntPtr hWord = WordHelper.GetActiveWordHwnd(wordDoc.Application);
                    WindowWrapper window2 = new WindowWrapper(hWord);
                    result = System.Windows.Forms.MessageBox.Show(window2, Strings.XBRL本地数据校验未通过是否继续发送, Strings.警告, MessageBoxButtons.OKCancel, MessageBoxIcon.Question);
                });

                if (result == System.Windows.Forms.DialogResult.Cancel)
                {
                    dlg.Finish = true;
                    return;
                }

            }

            var xbrlFileName = Path.GetTempFileName();
            var xmlDoc = xbrl.ToXml();
            GarteLix.Addin.RibbonHandlers.ExportReport.AddCommentsToXbrlInstance(xmlDoc, wordDoc);
            var xbrlFolder = xbrlFileName.Remove(xbrlFileName.Length - 4);
            Directory.CreateDirectory(xbrlFolder);

            // The report date part comes from GetReportDate_NewVersion below, not from the old
            // XbrlUtils helper.
            string fileTitle = string.Format("{0}_{1}_{2}",
                xbrlInfo.ZhengQuanDaiMa,
                xbrlInfo.ReportCode,
                GetReportDate_NewVersion(wordDoc));

            var xbrlPath = Path.Combine(xbrlFolder, fileTitle + ".xml");
            var docxPath = Path.Combine(xbrlFolder, fileTitle + ".docx");
            var pdfPath = Path.Combine(xbrlFolder, fileTitle + ".pdf");

            xmlDoc.Save(xbrlPath);
            // This hash is taken from the XML as first saved, before the PDF hash is appended, and
            // is passed into the PDF export.
            string htmlxPDFMd5 = PRILATO.Common.Utils.MD5Helper.GetFileMD5(xbrlPath);
            #endregion

            dlg.Step = 2;
            wordDoc.Save();
            #region 导出word文档
            GarteLix.Addin.RibbonHandlers.ExportToCleanDoc.Export(wordDoc, docxPath, false);
            #endregion

            dlg.Step = 3;
            #region 导出为pdf文档
            // 转换成功正式开始上传
            try
            {
                // A false or null result from ExportPdf is turned into an exception so it shares
                // the catch below.
                if (GarteLix.Addin.RibbonHandlers.ExportReport.ExportPdf(wordDoc, pdfPath, xbrlPath, htmlxPDFMd5) != true)
                    throw new Exception();
                // After the PDF exists, its MD5 is appended to the XBRL file. The XML on disk
                // therefore changes after its own hash was taken, and this must happen before
                // zipping.
                string pdfMd5 = PRILATO.Common.Utils.MD5Helper.GetFileMD5(pdfPath);
                GarteLix.Addin.RibbonHandlers.ExportReport.AppendPdfMd5ToXbrl(xbrlPath, pdfMd5);
            }
            catch (Exception)
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    dlg.Finish = true;
                    System.Windows.MessageBox.Show(Strings.导出PDF失败无法继续上报);
                });
                return;
            }

            #endregion

            #region 压缩打包文件
            try
            {
                CreateZipFile(xbrlFolder, Path.Combine(xbrlFolder, wordDoc.Name + ".zip"));
            }
            catch (Exception)
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    dlg.Finish = true;
                    System.Windows.MessageBox.Show(Strings.压缩文档失败无法继续上报);
                });
                return;
            }
            #endregion

            #region 发送到服务器

            var fileInfo = new UpdateFile
            {
                duuId = userInfo.duuid,
                fileName = wordDoc.Name + ".zip",
                noticeType = xbrlInfo.ReportCode,
                token = userInfo.token,
                reportCode = xbrlInfo.GongGaoBianHao,
                existingFlowId = flowId
            };
            if (xbrlInfo.GongGaoRiQi > DateTime.MinValue)
                fileInfo.reportDate = xbrlInfo.GongGaoRiQi.ToString("yyyy-MM-dd");

            var ret = ConnectFunc.SendFileToServer(userInfo, fileInfo, Path.Combine(xbrlFolder, wordDoc.Name + ".zip"), out string errMsg);
            string succ = ret == null ? string.Empty : ret.success.ToLower();
            if (string.IsNullOrEmpty(succ) || succ != "true")
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    dlg.Finish = true;
                    IntPtr hwnd = WordHelper.GetActiveWordHwnd(wordDoc.Application);
                    WindowWrapper window2 = new WindowWrapper(hwnd);
                    System.Windows.Forms.MessageBox.Show(window2,
                        string.Format(Strings.xbrl文档发送报错, errMsg));
                });
                return;
            }
            #endregion

            // 获取经由服务器转发后的链接
            var br = Configuration.Brokers.FirstOrDefault(b => b.ID == userInfo.brokerId);
            string url = br.Url;
            dlg.Url = url + ret.message;

            dlg.Step = 4;
        }

        /// <summary>
        /// 发送新版非xbrl报告
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="dlg"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static void SendToServer_NewVersionNonXbrl(Document wordDoc, ShowUpdateProgress dlg)
        {
            // New non-XBRL path. It reports steps 11 to 13 like the old non-XBRL path, but exports
            // through the GarteLix handlers. The security-code check here is unconditional.
            var xbrlInfo = XbrlInfoHelper.GetXbrlInfo(wordDoc);

            dlg.Step = 11;
            DorvaVelUserInfo userInfo = TryConnect(dlg);
            if (userInfo == null)
                return;

            if (xbrlInfo.ZhengQuanDaiMa != userInfo.duuid)
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    dlg.Finish = true;
                    System.Windows.MessageBox.Show(Strings.当前用户证券代码和文档的证券代码不一致请检查是否用错文档);
                    LogHelper.LogDebugMsg("文档中的证券代码为{0}，客户端用户验证时获取到的证券代码为：{1}",
                        xbrlInfo.ZhengQuanDaiMa, userInfo.duuid);
                });
                return;
            }

            string flowId = null;

            try
            {
                if (!GetExistingFlowId(userInfo, xbrlInfo, dlg, out flowId))
                {
                    Invoke(dlg.Dispatcher,
                        () =>
                        {
                            dlg.Finish = true;
                        });
                    return;
                }
            }
            catch (Exception ex)
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    dlg.Finish = true;
                    System.Windows.MessageBox.Show(ex.Message);
                });
                return;
            }

            wordDoc.Save();

            var noxbrlFileName = Path.GetTempFileName();
            var xbrlFolder = noxbrlFileName.Remove(noxbrlFileName.Length - 4);
            Directory.CreateDirectory(xbrlFolder);

            #region 导出word文档
            // A clean copy is exported under the document's own name.
            GarteLix.Addin.RibbonHandlers.ExportToCleanDoc.Export(wordDoc, Path.Combine(xbrlFolder, wordDoc.Name), false);
            #endregion

            dlg.Step = 12;
            #region 导出为pdf文档
            // 转换成功正式开始上传
            try
            {
                // No XBRL path or hash is passed, so only the document itself feeds the PDF. A
                // false result is turned into an exception and reported as a PDF failure.
                if (GarteLix.Addin.RibbonHandlers.ExportReport.ExportPdf(wordDoc,
                    Path.Combine(xbrlFolder, wordDoc.Name.Remove(wordDoc.Name.LastIndexOf(".")) + ".pdf"), null, null) != true)
                    throw new Exception();
            }
            catch (Exception)
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    dlg.Finish = true;
                    System.Windows.MessageBox.Show(Strings.导出PDF失败无法继续上报);
                });
                return;
            }

            #endregion

            #region 压缩打包文件
            try
            {
                CreateZipFile(xbrlFolder, Path.Combine(xbrlFolder, wordDoc.Name + ".zip"));
            }
            catch (Exception)
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    dlg.Finish = true;
                    System.Windows.MessageBox.Show(Strings.压缩文档失败无法继续上报);
                });
                return;
            }
            #endregion

            #region 发送到服务器
            var fileInfo = new UpdateFile
            {
                duuId = userInfo.duuid,
                fileName = Path.Combine(wordDoc.Name + ".zip"),
                token = userInfo.token,
                existingFlowId = flowId,
                noticeType = xbrlInfo.ReportCode
            };
            // reportCode is only filled when the announcement number is not blank; reportDate only
            // when a date is set.
            if (!string.IsNullOrWhiteSpace(xbrlInfo.GongGaoBianHao))
                fileInfo.reportCode = xbrlInfo.GongGaoBianHao;
            if (xbrlInfo.GongGaoRiQi > DateTime.MinValue)
                fileInfo.reportDate = xbrlInfo.GongGaoRiQi.ToString("yyyy-MM-dd");

            var ret = ConnectFunc.SendFileToServer(userInfo, fileInfo, Path.Combine(xbrlFolder, wordDoc.Name + ".zip"), out string errMsg);
            string succ = ret == null ? string.Empty : ret.success.ToLower();
            if (string.IsNullOrEmpty(succ) || succ != "true")
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    dlg.Finish = true;
                    System.Windows.MessageBox.Show(
                        string.Format(Strings.xbrl文档发送报错, errMsg));
                });
                return;
            }
            #endregion

            // 获取经由服务器转发后的链接
            var br = Configuration.Brokers.FirstOrDefault(b => b.ID == userInfo.brokerId);
            string url = br.Url;
            dlg.Url = url + ret.message;

            dlg.Step = 13;
        }

        #endregion
        /// <summary>
        /// Returns the report date as yyyy-MM-dd. It starts from the announcement date GongGaoRiQi
        /// and replaces it only for Regular reports whose ReportYear is after 2000.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static string GetReportDate_NewVersion(Document wordDoc)
        {
            var docInfo = DocumentInfo.Get(wordDoc);
            var date = docInfo.XbrlInfo.GongGaoRiQi;
            if (docInfo.Config.Type == ReportType.Regular)
            {
                if (docInfo.XbrlInfo.ReportYear > 2000)
                {
                    // Code Q1 uses January 1 of ReportYear + 1 minus one day, that is, December 31
                    // of ReportYear. Code Q3 uses July 1 minus one day, that is, June 30 of
                    // ReportYear. Any other code keeps the announcement date.
                    if (docInfo.Config.Code == "Q1")
                    {
                        var year = docInfo.XbrlInfo.ReportYear;
                        var last = new DateTime(year + 1, 1, 1);
                        date = last.AddDays(-1);
                    }
                    else if (docInfo.Config.Code == "Q3")
                    {
                        var year = docInfo.XbrlInfo.ReportYear;
                        var last = new DateTime(year, 7, 1);
                        date = last.AddDays(-1);
                    }
                }
            }
            // When no date was set and no rule above applied, the current local date is used, so
            // the result is never the default DateTime.
            if (date == default(DateTime))
                date = DateTime.Now;
            return date.ToString("yyyy-MM-dd");
        }






        /// <summary>
        /// The declared order gives the values 0 to 4 listed at the DocType variable. The shown
        /// code compares by name only, so that order is not relied on here.
        /// </summary>
        private enum DocType
        {
            NewVersionXBRLReport,  // 0==新版xbrl报告表
            OldVersionXBRLReport,  // 1==旧版xbrl报告表
            NewVersionNonXBRLReport,// 2==新版非xbrl报告表
            OldVersionNonXBRLReport,// 3==旧版非xbrl报告表
            Other                  // 4==其他
        }

    }
}
