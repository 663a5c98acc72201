/*
 * Uploads a Word document to the DorvaVel service in two stages. Send runs on the caller's thread.
 * It checks for a locally bound account and keeps one ShowUpdateProgress window per document in
 * DlgCache under syncObj. It then makes sure the document is saved, starts a worker thread with a
 * SendingPara and shows the window owned by the Word window. The worker runs SendToServer.
 * SendToServer_Xbrl and SendToServer_NonXbrl each connect through TryConnect, export files into a
 * fresh temporary folder, zip them with CreateZipFile and post the zip through
 * ConnectFunc.SendFileToServer. They report progress by setting Step on the window, and each
 * handled failure shows a message and sets Finish so the window closes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Runtime.InteropServices;
using System.Threading;
using System.Windows;
using System.Windows.Interop;
using System.Windows.Threading;
using IxlaLix.ReportSystem.WordAddinCommon;
using ICSharpCode.SharpZipLib.Zip;
using NetOffice.WordApi;
using XBRLKernel;

namespace ZalleLor
{
    /// <summary>
    /// Sends a document to the DorvaVel service. Send runs on the calling thread and only prepares;
    /// export, packaging and upload run on a separate thread that reports through a
    /// ShowUpdateProgress window.
    /// </summary>
    public partial class SendReportFunc
     {
         /// <summary>
         /// Carries the document and its progress window to the worker thread as the one object
         /// that ParameterizedThreadStart accepts.
         /// </summary>
         public class SendingPara
         {
             Document wordDoc;
             ShowUpdateProgress win;

             public Document WordDoc
             {
                 get { return wordDoc; }
                 set { wordDoc = value; }
             }

             public ShowUpdateProgress Win
             {
                 get { return win; }
                 set { win = value; }
             }
         }

         /// <summary>
         /// Guards DlgCache and the whole preparation in Send, so two concurrent Send calls cannot
         /// both create a window for the same document.
         /// </summary>
         private static object syncObj = new object();

         /// <summary>
         /// Maps each document to its progress window. Keys are matched with == in Send, and
         /// nothing in this file removes an entry, so a document keeps its slot after its window
         /// closes.
         /// </summary>
         private static Dictionary<Document, ShowUpdateProgress> DlgCache = new Dictionary<Document, ShowUpdateProgress>();

         //显示更改windows的窗体是否显示
         [DllImport("user32.dll", CharSet = CharSet.Auto, SetLastError = true)]
         static extern bool EnableWindow(IntPtr hwnd, bool enable);  //设置窗体是否可用

        /// <summary>
        /// 发送，2021-6-9重写，支持XBRL和非XBRL
        /// </summary>
        /// <param name="wordDoc"></param>
        public static void Send(NetOffice.WordApi.Document wordDoc)
         {
             // Checks the stored binding before anything else. A null record or an empty duuid
             // stops here with a prompt, and no window is created.
             DorvaVelUserInfo dorvaVelUserInfo = ConnectFunc.TryGetUserInfoFromLocalDB();
             if (dorvaVelUserInfo == null || string.IsNullOrEmpty(dorvaVelUserInfo.duuid))
             {
                 System.Windows.MessageBox.Show("发送前请先绑定督导助手账号");
             }
             else
             {
                 #region//保存数据并打开一个进度界面，显示上传进度
                 lock (syncObj)
                 {
                     // Scans every entry and compares keys with ==. A comparison that throws is
                     // swallowed, so that key simply does not match.
                     ShowUpdateProgress cachedWin = null;
                     Document cachedDoc = null;
                     foreach (var item in DlgCache)
                     {
                         try
                         {
                             if (item.Key == wordDoc)
                             {
                                 cachedWin = item.Value;
                                 cachedDoc = item.Key;
                             }
                         }
                         catch
                         {
                         }
                     }

                     // Three cases. A visible window means a send is already running for this
                     // document, so the call returns. A hidden one is replaced under its existing
                     // key. No entry adds a new window keyed by the proxy from
                     // WordHelper.DuplicateDocProxy.
                     if (cachedWin != null && cachedWin.IsVisible)
                     {
                         return;
                     }
                     else if (cachedWin != null && !cachedWin.IsVisible)
                     {
                         cachedWin = new ShowUpdateProgress();
                         DlgCache[cachedDoc] = cachedWin;
                     }
                     else if (cachedWin == null)
                     {
                         Document wordDoc2 = WordHelper.DuplicateDocProxy(wordDoc);
                         cachedWin = new ShowUpdateProgress();
                         DlgCache.Add(wordDoc2, cachedWin);
                     }

                     // A document whose FullName is empty or not rooted has never been saved to
                     // disk. The user must agree to save, or the call ends before any thread
                     // starts.
                     if (string.IsNullOrEmpty(wordDoc.FullName) || !Path.IsPathRooted(wordDoc.FullName))
                     {
                         MessageBoxResult result = System.Windows.MessageBox.Show("您的文档尚未保存，保存后才能执行此操作。是否立即保存？", "文档尚未保存", MessageBoxButton.YesNo);
                         if (result != MessageBoxResult.Yes)
                         {
                             return;
                         }
                         wordDoc.Save();
                     }
                     // Saves again unconditionally, so the file on disk matches the open document
                     // before the worker starts exporting it.
                     wordDoc.Save();

                     ((NetOffice.WordApi.Application)wordDoc.Application).ScreenUpdating = false;

                     // The worker receives the document and this window. All later progress,
                     // errors and the result link go through the window's Step, Finish and Url.
                     ParameterizedThreadStart job = new ParameterizedThreadStart(SendToServer);
                     Thread th = new Thread(job);
                     th.Start(new SendingPara { WordDoc = wordDoc,
                     Win = cachedWin });
                     // Sleep(0) gives up the rest of this thread's time slice right after starting
                     // the worker.
                     Thread.Sleep(0);

                     //把Word窗口设置为进度窗体的所有者
                     IntPtr hwnd = WordHelper.GetActiveWordHwnd(wordDoc.Application);
                     // When Word's window handle is found, it becomes the owner of the progress
                     // window through WindowInteropHelper and is kept in Tag. With IntPtr.Zero the
                     // window is shown without an owner.
                     if (hwnd != IntPtr.Zero)
                     {
                         WindowInteropHelper helper = new WindowInteropHelper(cachedWin);
                         helper.Owner = hwnd;
                         LogHelperLocator.LogHelper.LogInfoMsg("hwnd={0}",hwnd);
                         cachedWin.Tag = hwnd;
                     }

                     // Show is non-modal, so Send returns while the worker keeps running.
                     cachedWin.Show();
                 }
                 #endregion
             }
        }

        /// <summary>
        /// XBRL文档发送：exportAndValidate（校验）、创建xml、创建docx、创建pdf、ZIP文件、发送文件
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="dlg"></param>
        private static void SendToServer_Xbrl(Document wordDoc, ShowUpdateProgress dlg)
        {
            DocumentContext docContext = DocumentContext.GetContext(wordDoc);
            // XbrlInfo supplies the file-name parts and the upload metadata used below.
            XbrlInfo xbrlInfo = new XbrlInfo(wordDoc);

            #region//1、连接督导助手服务器
            // Steps 1 to 4 select the XBRL images in the window. When TryConnect returns null it
            // has already shown a message and closed the window.
            dlg.Step = 1;
            DorvaVelUserInfo dorvaVelUserInfo = TryConnect(dlg);
            if (dorvaVelUserInfo == null) return;
            #endregion

            //保存数据
            wordDoc.Save();

            //2、校验
            XbrlInstance templeInstance = null;
            IxlaLix.ReportSystem.WordAddinCommon.ValidationResult validationResult = default(IxlaLix.ReportSystem.WordAddinCommon.ValidationResult);
            // ExportAndValidate fills templeInstance and validationResult. Any exception ends the
            // send after a message, because every later step needs the instance.
            try
            {
                XbrlValidationFunc.ExportAndValidate(wordDoc, out templeInstance, out validationResult);
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex);
                Invoke(dlg.Dispatcher, () =>
                {
                    MessageBoxResult viewResult = System.Windows.MessageBox.Show(dlg, "校验时出现错误，已经停止上传");
                    dlg.Finish = true;
                });
                return;
            }

            // Invoke blocks this worker until the user answers on the window's thread. That way
            // messageBoxResult is assigned before the check below, and Cancel closes the window.
            if (!validationResult.IsPerfect)
            {
                MessageBoxResult messageBoxResult = MessageBoxResult.Cancel;
                Invoke(dlg.Dispatcher, () =>
                {
                    messageBoxResult = System.Windows.MessageBox.Show(dlg, "部分内容校验不通过，将影响信息披露，是否继续导出？", "校验出错", MessageBoxButton.OKCancel);
                });

                if (messageBoxResult == MessageBoxResult.Cancel)
                {
                    dlg.Finish = true;
                    return;
                }
            }

            //处理标签引用
            IxlaLix.ReportSystem.WordAddinCommon.XbrlUtils.ProcessContextAndRef(templeInstance, wordDoc);

            //3、生成xml文件，并添加校验批注
            string xmlFileName = Path.GetTempFileName();
            // The instance is turned into XML, and comments taken from the document are added to
            // it before it is saved.
            var xml = templeInstance.ToXml();
            IxlaLix.ReportSystem.WordAddinCommon.XbrlUtils.AddCommentsToXbrlInstance(xml, wordDoc);

            //创建临时目录
            string dirName = xmlFileName.Remove(xmlFileName.Length - 4);
            // GetTempFileName creates an empty file such as C:\Temp\tmp1A2B.tmp. Dropping the last
            // four characters gives C:\Temp\tmp1A2B, which becomes a new folder beside that file
            // and so gets a unique name.
            Directory.CreateDirectory(dirName);
            // Every output in the folder shares one base name: ZhengQuanDaiMa, ReportCode, the
            // report date and the fixed suffix V01, joined by underscores.
            string fileNameBase = string.Format("{0}_{1}_{2}_{3}", xbrlInfo.ZhengQuanDaiMa, xbrlInfo.ReportCode, IxlaLix.ReportSystem.WordAddinCommon.XbrlUtils.GetReportDate(wordDoc), "V01");
            xml.Save(Path.Combine(dirName, fileNameBase + ".xml"));


            //4、生成docx
            dlg.Step = 2;
            // Saved again before the docx copy is exported into the folder.
            wordDoc.Save();
            ExportWordFunc.Export(wordDoc, Path.Combine(dirName, fileNameBase + ".docx"), false);

            //5、生成pdf
            dlg.Step = 3;
            try
            {
                // The PDF export is also given the path of the XML file just saved. Any failure
                // here ends the send after a message.
                ExportPDFFunc.Export(wordDoc, Addin.Instance, "-", false, null, Path.Combine(dirName, fileNameBase + ".xml"), Path.Combine(dirName, fileNameBase + ".pdf"));
            }
            catch
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    MessageBoxResult viewResult = System.Windows.MessageBox.Show(dlg, "导出PDF出现错误，请重试。");
                    dlg.Finish = true;
                });
                return;
            }

            //6、把临时目录中文件打成压缩包
            try
            {
                // The zip is written inside the folder it compresses. CreateZipFile lists the
                // files before creating the zip, so the archive does not contain itself.
                CreateZipFile(dirName, Path.Combine(dirName, wordDoc.Name + ".zip"));
            }
            catch
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    MessageBoxResult viewResult = System.Windows.MessageBox.Show(dlg, "压缩文件失败，请重试。");
                    dlg.Finish = true;
                });
                return;
            }

            //7、把文件发送到服务器
            UpdateFile updateFile = new UpdateFile();
            // Upload metadata comes from the verified account and XbrlInfo. reportDate is only set
            // for a real date, so DateTime.MinValue leaves it unset.
            updateFile.duuId = dorvaVelUserInfo.duuid;
            updateFile.fileName = wordDoc.Name + ".rar";
            updateFile.noticeType = xbrlInfo.ReportCode;
            updateFile.token = dorvaVelUserInfo.token;
            updateFile.reportCode = xbrlInfo.GongGaoBianHao;
            if (xbrlInfo.GongGaoRiQi > DateTime.MinValue) updateFile.reportDate = xbrlInfo.GongGaoRiQi.ToString("yyyy-MM-dd");

            string errMsg = null;
            UpdateResponse ur = ConnectFunc.SendFileToServer(updateFile, Path.Combine(dirName, wordDoc.Name + ".zip"), out errMsg);

            // success is compared as lower-cased text, so "True" and "true" both pass. A null
            // response or any other value shows errMsg and closes the window.
            if (ur != null && ur.success.ToLower() == "true")
            {
            }
            else
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    MessageBoxResult viewResult = System.Windows.MessageBox.Show(dlg, string.Format("上传失败。{0}", errMsg));
                    dlg.Finish = true;
                });
                return;
            }
            // On success, Url becomes the broker URL followed by the returned message. Step 4 then
            // shows the final image and TB_Opening, which makes the window open Url and close
            // itself.
            dlg.Url = Configuration.GetBrokerInfo().Url + ur.message;
            dlg.Step = 4;
        }

        /// <summary>
        /// 非XBRL文档发送
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="dlg"></param>
        private static void SendToServer_NonXbrl(Document wordDoc, ShowUpdateProgress dlg)
        {
            XbrlInfo xbrlInfo = new XbrlInfo(wordDoc);

            #region//1、连接督导助手服务器
            // Steps 11 to 13 are the non-XBRL images of the same window.
            dlg.Step = 11;
            DorvaVelUserInfo dorvaVelUserInfo = TryConnect(dlg);
            if (dorvaVelUserInfo == null) return;
            #endregion

            //保存数据
            wordDoc.Save();

            //创建临时目录
            string fileTemp = Path.GetTempFileName();
            // Same temporary-folder scheme as the XBRL path.
            string folderTemp = fileTemp.Remove(fileTemp.Length - 4);
            Directory.CreateDirectory(folderTemp);

            //4、生成docx
            ExportWordFunc.Export(wordDoc, Path.Combine(folderTemp, wordDoc.Name), false);

            //5、生成pdf
            dlg.Step = 12;
            try
            {
                // The PDF name drops the last extension, e.g. report.docx becomes report.pdf, and
                // an empty string replaces the XML path. A name without a dot makes Remove throw
                // inside the try, which is reported as a PDF error.
                ExportPDFFunc.Export(wordDoc, Addin.Instance, "-", false, null, "", Path.Combine(folderTemp, wordDoc.Name.Remove(wordDoc.Name.LastIndexOf(".")) + ".pdf"));
            }
            catch
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    MessageBoxResult viewResult = System.Windows.MessageBox.Show(dlg, "导出PDF出现错误，请重试。");
                    dlg.Finish = true;
                });
                return;
            }

            //6、把临时目录中文件打成压缩包
            try
            {
                CreateZipFile(folderTemp, Path.Combine(folderTemp, wordDoc.Name + ".zip"));
            }
            catch
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    MessageBoxResult viewResult = System.Windows.MessageBox.Show(dlg, "压缩文件失败，请重试。");
                    dlg.Finish = true;
                });
                return;
            }

            //7、把文件发送到服务器
            UpdateFile updateFile = new UpdateFile();
            updateFile.duuId = dorvaVelUserInfo.duuid;
            updateFile.fileName = wordDoc.Name + ".rar";
            updateFile.token = dorvaVelUserInfo.token;
            // reportCode is only sent when GongGaoBianHao has text, and noticeType is not set on
            // this path.
            if (!string.IsNullOrWhiteSpace(xbrlInfo.GongGaoBianHao)) updateFile.reportCode = xbrlInfo.GongGaoBianHao;
            if (xbrlInfo.GongGaoRiQi > DateTime.MinValue) updateFile.reportDate = xbrlInfo.GongGaoRiQi.ToString("yyyy-MM-dd");

            string errMsg = null;
            UpdateResponse ur = ConnectFunc.SendFileToServer(updateFile, Path.Combine(folderTemp, wordDoc.Name + ".zip"), out errMsg);

            if (ur != null && ur.success.ToLower() == "true")
            {
            }
            else
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    MessageBoxResult viewResult = System.Windows.MessageBox.Show(dlg, string.Format("上传失败。{0}", errMsg));
                    dlg.Finish = true;
                });
                return;
            }

            // Url is assigned before Step 13, so it is ready when the window reacts to the final
            // step.
            dlg.Url = Configuration.GetBrokerInfo().Url + ur.message;
            dlg.Step = 13;
        }

        /// <summary>
        /// 建立到督导系统的连接，如果失败则返回null
        /// </summary>
        /// <param name="dlg"></param>
        /// <returns></returns>
        private static DorvaVelUserInfo TryConnect(ShowUpdateProgress dlg)
        {
            // Reads the local binding again on the worker. A null record and an empty duuid each
            // close the window with the same prompt.
            DorvaVelUserInfo dorvaVelUserInfo = ConnectFunc.TryGetUserInfoFromLocalDB();
            if (dorvaVelUserInfo == null)
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    MessageBoxResult viewResult = System.Windows.MessageBox.Show(dlg, "发送前请先绑定督导助手账号。");
                    dlg.Finish = true;
                });
                return null;
            }
            else if (string.IsNullOrEmpty(dorvaVelUserInfo.duuid))
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    MessageBoxResult viewResult = System.Windows.MessageBox.Show(dlg, "发送前请先绑定督导助手账号。");
                    dlg.Finish = true;
                });
                return null;
            }


            //尝试连接督导系统，验证账号是否有效
            try
            {
                // ContactWithServer checks the account with the server. An exception and a result
                // without a token both count as a failed connection, and each returns null after a
                // message.
                dorvaVelUserInfo = ConnectFunc.ContactWithServer(dorvaVelUserInfo);
            }
            catch
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    MessageBoxResult viewResult = System.Windows.MessageBox.Show(dlg, "连接服务器失败。");
                    dlg.Finish = true;
                });
                return null;
            }
            if (dorvaVelUserInfo == null || string.IsNullOrEmpty(dorvaVelUserInfo.token)) //与服务器通讯失败或token无效
            {
                Invoke(dlg.Dispatcher, () =>
                {
                    MessageBoxResult viewResult = System.Windows.MessageBox.Show(dlg, "连接服务器失败。");
                    dlg.Finish = true;
                });
                return null;
            }

            return dorvaVelUserInfo;
        }

        /// <summary>
        /// Dispatcher.Invoke runs the action synchronously on the window's thread, so a worker
        /// caller waits until the message box is dismissed.
        /// </summary>
        private static void Invoke(Dispatcher dispatcher, Action action)
        {
            dispatcher.Invoke(action);
        }

        /// <summary>
        /// 将指定文件夹下面的所有文件压缩成.zip文件
        /// </summary>
        /// <param name="filesPath">文件目录</param>
        /// <param name="zipFilePath">压缩文件的路径</param>
        private static void CreateZipFile(string filesPath, string zipFilePath)
        {
            // Only files directly in filesPath are listed. Each is stored under a folder named "1"
            // inside the archive and stamped with the current time.
            string[] filenames = Directory.GetFiles(filesPath);
            using (ZipOutputStream s = new ZipOutputStream(File.Create(Path.Combine(zipFilePath))))
            {
                // Level 9 is the highest deflate compression level.
                s.SetLevel(9); //压缩质量和压缩速度的平衡点
                byte[] buffer = new byte[4096];
                foreach (string file in filenames)
                {
                    ZipEntry entry = new ZipEntry(Path.Combine("1", Path.GetFileName(file)));
                    entry.DateTime = DateTime.Now;
                    s.PutNextEntry(entry);

                    using (FileStream fs = File.OpenRead(file))
                    {
                        int sourceBytes;
                        // Copies in 4096-byte chunks. The last Read returns 0, writes nothing and
                        // ends the loop, so an empty file gives an empty entry.
                        do
                        {
                            sourceBytes = fs.Read(buffer, 0, buffer.Length);
                            s.Write(buffer, 0, sourceBytes);
                        } while (sourceBytes > 0);
                    }
                }
                // Finish writes the zip's central directory before the stream is closed.
                s.Finish();
                s.Close();
            }
        }
    }
}
