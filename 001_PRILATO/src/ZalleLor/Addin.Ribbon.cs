/*
 * Answers the Word ribbon for this add-in. Click callbacks take the active document and hand it to
 * the shared WordAddinCommon functions (send, contact, financial indicators, comments, deletions
 * view, compare), logging failures instead of letting them reach Word. Getter callbacks decide
 * enabled and pressed states from the document that hosts the ribbon control, mainly through
 * DocumentContext's report flag and XbrlUtils.IsValidReport. Once AttachAppEvents has run, opening
 * or creating a document calls UpdateRibbon. UpdateRibbon invalidates the ribbon so Office asks
 * those getters again, and it switches to the DorvaVel tab for reports. The constructor publishes
 * the instance statically and starts the version check timer.
 */
using System;
using System.Runtime.Remoting;
using NetOffice;
using IxlaLix.ReportSystem.WordAddinCommon;
using IxlaLix.ReportSystem.WordAddinCommon.Funcs;
using IxlaLix.ReportSystem.Common;
using XBRLKernel;
using Word = NetOffice.WordApi;
using OfficeApi = NetOffice.OfficeApi;

namespace ZalleLor
{
    public partial class Addin : WordAddinBase
    {
        /// <summary>
        /// Set by every constructor call, so it refers to the most recently created add-in.
        /// </summary>
        public static Addin Instance { get; private set; }


        public Addin()
        {
            OnConnection += Addin_OnConnection;
            OnDisconnection += Addin_OnDisconnection;
            Instance = this;
            // The timer is built from the Word application and started at once, before any
            // connection event.
            CheckVersionTimer chker = new CheckVersionTimer(this.Application);
            chker.StartTimer();
        }

        private void AttachAppEvents()
        {
            // Both events lead to UpdateRibbon. DetattachAppEvents removes exactly these two
            // handlers and runs on disconnection.
            this.Application.DocumentOpenEvent += Application_DocumentOpenEvent;
            this.Application.NewDocumentEvent += Application_NewDocumentEvent;
        }

        private void DetattachAppEvents()
        {
            this.Application.DocumentOpenEvent -= Application_DocumentOpenEvent;
            this.Application.NewDocumentEvent -= Application_NewDocumentEvent;
        }

        private void Application_DocumentOpenEvent(Word.Document wordDoc)
        {
            UpdateRibbon(wordDoc);
        }

        private void Application_NewDocumentEvent(Word.Document wordDoc)
        {
            UpdateRibbon(wordDoc);
        }

        private void Addin_OnDisconnection(NetOffice.Tools.ext_DisconnectMode RemoveMode, ref Array custom)
        {
            DetattachAppEvents();
        }

        /// <summary>
        /// Image callback that returns a new Bitmap copied from the resource for Btn_Send and
        /// Btn_Connect. Any other Id, or a control that fails the cast, gives null.
        /// </summary>
        public System.Drawing.Bitmap GetImage(object control)
        {
            OfficeApi.IRibbonControl selectedControl = null;

            try
            {
                selectedControl = (OfficeApi.IRibbonControl)control;

                switch (selectedControl.Id)
                {
                    case "Btn_Send":
                        return new System.Drawing.Bitmap(ZalleLor.Properties.Resources.Send);
                    case "Btn_Connect":
                        return new System.Drawing.Bitmap(ZalleLor.Properties.Resources.Connect);
                }
            }
            catch { }

            return null;
        }

        /// <summary>
        /// Points the XBRL library at the cache directory. A failure is logged with the directory
        /// and not rethrown, so callers carry on.
        /// </summary>
        public static void SetTaxonomyDirectory()
        {
            string dir = ApplicationHelper.GetCacheDirectory();

            try
            {
                XbrlUtilities.SetTaxonomyDirectory(dir);
                LogHelperLocator.LogHelper.LogInfoMsg("设置分类目录成功 Dir={0}", dir);
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex, "设置分类目录异常 Dir={0}", dir);
            }
        }

        //联系
        public void Btn_Connect_Click(OfficeApi.IRibbonControl control)
        {
            ContactWindow dlg = new ContactWindow();
            dlg.ShowDialog();
        }

        public void Btn_Send_Click(OfficeApi.IRibbonControl control)
        {
            try
            {
                // Click handlers use the active document, whereas the getters below use the
                // document hosting the control.
                Word.Document wordDoc = WordHelper.TryGetActiveWordDocument(this.Application);
                SendReportFunc.Send(wordDoc);
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex);
            }
        }

        //财务指标
        public void Btn_FinancialIndicator_Click(OfficeApi.IRibbonControl control)
        {
            try
            {
                Word.Document wordDoc = WordHelper.TryGetActiveWordDocument(this.Application);
                DlgFinancialIndicatorCal dlgFinancialIndicatorCal = new DlgFinancialIndicatorCal(wordDoc);
                dlgFinancialIndicatorCal.ShowDialog();
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex);
            }
        }


        // 批注差异功能

        public void Btn_AddComment_Click(OfficeApi.IRibbonControl control)
        {
            try
            {
                Word.Document wordDoc = WordHelper.TryGetActiveWordDocument(this.Application);
                // Screen updates are off while the comment is inserted. The finally turns them
                // back on even when insertion throws, so Word is not left without redraws.
                this.Application.ScreenUpdating = false;
                CommentsFunc.AddNewComment(wordDoc);
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex);
            }
            finally
            {
                this.Application.ScreenUpdating = true;
            }
        }

        public void Btn_ShowComments_Click(OfficeApi.IRibbonControl control, bool pressed)
        {
            try
            {
                Word.Document wordDoc = WordHelper.TryGetActiveWordDocument(this.Application);
                CommentsFunc.Update(wordDoc, pressed);
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex);
            }
        }

        public void Btn_ShowDeleteView_Click(OfficeApi.IRibbonControl control, bool pressed)
        {
            try
            {
                Word.Document wordDoc = WordHelper.TryGetActiveWordDocument(this.Application);
                DelesFunc.Update(wordDoc, pressed);
            }
            catch (Exception ex)
            {
                // Unlike the other handlers, this one also shows the full exception text to the
                // user before logging it.
                System.Windows.MessageBox.Show(ex.ToString());
                LogHelperLocator.LogHelper.LogErrMsg(ex);
            }
        }

        public void Btn_Compare_Click(OfficeApi.IRibbonControl control)
        {
            try
            {
                // The using disposes the document wrapper once the comparison returns.
                using (Word.Document wordDoc = WordHelper.TryGetActiveWordDocument(this.Application))
                {
                    CompareDocFunc.Compare(wordDoc);
                }
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex);
            }
        }

        /// <summary>
        /// Office hands the ribbon over here when it loads the ribbon XML. Until then RibbonUI is
        /// null and UpdateRibbon returns at once.
        /// </summary>
        public void OnLoadRibonUI(OfficeApi.IRibbonUI ribbonUI) { this.RibbonUI = ribbonUI; }

        public override void UpdateRibbon(Word.Document wordDoc)
        {
            if (this.RibbonUI == null)
                return;

            // Invalidate makes Office call the getter callbacks again, so enabled and pressed
            // states follow the current document.
            this.RibbonUI.Invalidate();

            try
            {
                if (wordDoc != null)
                {
                    var cxt = DocumentContext.GetContext(wordDoc);

                    // Only a document whose context marks it as a report switches to the DorvaVel
                    // tab; others leave the selected tab alone.
                    if (cxt != null && cxt.IsReport)
                    {
                        this.RibbonUI.ActivateTab("DorvaVel");
                    }
                }
            }
            catch
            {
                // Any failure while reading the context is logged with a fixed message and not
                // rethrown, so the document event returns normally.
                LogHelperLocator.LogHelper.LogErrMsg(new Exception("开启了一个捕获不到ActiveDocument的文档，或许是未启用编辑的网络文档。"));
            }
        }

        public bool GetTabButtonEnable(OfficeApi.IRibbonControl control)
        {
            try
            {
                // The financial indicator button needs all five conditions, checked left to right,
                // so validation runs only on reports that have a config. For example, a merged
                // report with code "GB0101" that passes IsValidReport is enabled, while the same
                // report with any other code is not.
                if (control.Id == "Btn_FinancialIndicator")
                {
                    Word.Document wordDoc = WordHelper.GetHostingDoc(this.Application, control);

                    try
                    {
                        if (wordDoc != null)
                        {
                            // A null context makes the next line throw; the outer catch logs that
                            // and returns false.
                            var cxt = DocumentContext.GetContext(wordDoc);
                            return cxt.IsReport 
                                && cxt.ReportConfig != null
                                && XbrlUtils.IsValidReport(wordDoc)
                                && cxt.ReportConfig.Type == IxlaLix.ReportSystem.Common.ReportType.Merged
                                && cxt.ReportConfig.Code == "GB0101";
                        }
                        return false;
                    }
                    finally
                    {
                        // The hosting document wrapper is disposed on every path out of this
                        // branch, including the early returns.
                        if (wordDoc != null)
                            wordDoc.Dispose();
                    }
                }
                else if (control.Id == "Btn_AddComment" || control.Id == "Btn_ShowComments" || control.Id == "Btn_Compare")
                {
                    Word.Document wordDoc = WordHelper.GetHostingDoc(this.Application, control);

                    try
                    {
                        if (wordDoc != null)
                        {
                            var cxt = DocumentContext.GetContext(wordDoc);
                            // The comment and compare buttons only need a report that passes
                            // XbrlUtils.IsValidReport.
                            return cxt.IsReport && XbrlUtils.IsValidReport(wordDoc);
                        }
                        return false;
                    }
                    finally
                    {
                        if (wordDoc != null)
                            wordDoc.Dispose();
                    }
                }
                // Any other control Id that uses this callback is disabled.
                return false;
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex);
                return false;
            }
        }

        public bool GetShowCommentsPressed(OfficeApi.IRibbonControl control)
        {
            // The pressed state mirrors whether the comments task pane is showing for the hosting
            // document. Exceptions here are not caught.
            using (var wordDoc = WordHelper.GetHostingDoc(this.Application, control))
            {
                return CommentsFunc.IsShowingTaskPane(wordDoc);
            }
        }

        public bool GetShowDelesPressed(OfficeApi.IRibbonControl control)
        {
            using (var wordDoc = WordHelper.GetHostingDoc(this.Application, control))
            {
                return DelesFunc.IsShowingTaskPane(wordDoc);
            }
        }

        /// <summary>
        /// Virtual, so a derived add-in can supply other pane holders.
        /// </summary>
        protected virtual Type CommentsPanelType { get { return typeof(CommentsPanelHolder); } }
        protected virtual Type ComparesPanelType { get { return typeof(ComparePanelHolder); } }
        /// <summary>The pane of the deletions view (Btn_ShowDeleteView).</summary>
        protected virtual Type DelesPanelType { get { return typeof(IxlaLix.ReportSystem.WordAddinCommon.DeleteView.DeleteViewHolder); } }
    }
}
