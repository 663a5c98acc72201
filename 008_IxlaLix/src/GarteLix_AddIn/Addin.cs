/*
 * Wires the shared WordAddinCommon functions into Word when the add-in connects, and routes each
 * ribbon callback to one of them. Addin_OnConnection sets the taxonomy directory, registers the
 * functions with the pane types from the virtual methods, starts the version check timer and hooks
 * UpdateRibbon to document opening and creation. Addin_OnDisconnection removes those hooks first
 * and then unregisters functions in the order they were registered. Click callbacks go through
 * Run, which picks a document and logs failures. GetPressed and GetEnabled go through Get, which
 * answers false when no hosting document is found or a check throws.
 */
using System;
using IxlaLix.ReportSystem.Common;
using IxlaLix.ReportSystem.WordAddinCommon;
using IxlaLix.ReportSystem.WordAddinCommon.Funcs;
using NetOffice.OfficeApi;
using NetOffice.Tools;
using XBRLKernel;
using Word = NetOffice.WordApi;

namespace GarteLix_AddIn
{
    /// <summary>
    /// The Word add-in of the IxlaLix line: on connection it registers the WordAddinCommon functions
    /// and document event handlers with the task pane types its subclass names; its ribbon callbacks
    /// (GarteLix_AddIn_x64.Ribbon.xml) run each function on the document the ribbon belongs to.
    /// </summary>
    public class Addin : WordAddinBase
    {
        /// <summary>The process name of the desktop program told about saved reports (RecentFileSavingFunc).</summary>
        private const string MainProgramProcessName = "GarteLix";

        /// <summary>What exported PDFs and filled controls show for an empty value.</summary>
        private const string EmptyValueSign = "-";

        /// <summary>
        /// Created and started in Addin_OnConnection and kept in this field.
        /// </summary>
        private CheckVersionTimer checkVersionTimer;

        /// <summary>
        /// Only event subscriptions happen here; all registration waits for Addin_OnConnection.
        /// </summary>
        public Addin()
        {
            OnConnection += Addin_OnConnection;
            OnDisconnection += Addin_OnDisconnection;
        }

        /// <summary>The controls of the task panes, one type each; the x64 add-in names its holders.</summary>
        protected virtual Type GetTaskPaneType_DataVerification()
        {
            // With null here, XbrlValidationFunc.Register, the XBRL exports and validation display
            // all get no pane type unless a subclass overrides this.
            return null;
        }

        protected virtual Type GetTaskPaneType_CCPrompt()
        {
            return null;
        }

        protected virtual Type DelesPanelType()
        {
            // DelesFunc.Register therefore gets null in this base class.
            return null;
        }

        protected virtual Type CommentsPanelType()
        {
            return typeof(CommentsPanelHolder);
        }

        protected virtual Type ComparesPanelType()
        {
            return typeof(ComparePanelHolder);
        }

        private void Addin_OnConnection(object application, ext_ConnectMode connectMode, object addInInst, ref Array custom)
        {
            try
            {
                // A failure is logged and connection goes on, so the registrations below still
                // run.
                XbrlUtilities.SetTaxonomyDirectory(ApplicationHelper.GetCacheDirectory());
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex, "设置分类目录异常");
            }

            XbrlValidationFunc.Register(this, GetTaskPaneType_DataVerification());
            ContentControlPromptFunc.Register(this, GetTaskPaneType_CCPrompt());
            DelesFunc.Register(this, DelesPanelType());
            CommentsFunc.Register(this, CommentsPanelType());
            CompareDocFunc.Register(this, ComparesPanelType());
            ForbidContentControlAddFunc.Register(this);
            InputValidationAndOptionalParaUpdateFunc.Register(this);
            ToggleContentControlLockFunc.Register(this);
            OverrideRowOperationFunc.Register(this);
            OverrideReviewNewCommentFunc.Register(this);
            DocSavingDefaultNameFunc.Register(this);
            ChangeViewSettingFunc.Register(this);
            // Gets "GarteLix", the same name OnOpenProgram turns into GarteLix.exe.
            RecentFileSavingFunc.Register(this, MainProgramProcessName);
            CheckBoxHandler.RegisterEvent(MyApplication);
            checkVersionTimer = new CheckVersionTimer(MyApplication);
            checkVersionTimer.StartTimer();

            // UpdateRibbon takes a document, so it serves directly as the handler for both events.
            MyApplication.DocumentOpenEvent += UpdateRibbon;
            MyApplication.NewDocumentEvent += UpdateRibbon;
        }

        private void Addin_OnDisconnection(ext_DisconnectMode removeMode, ref Array custom)
        {
            // Event hooks come off before the functions are unregistered, the reverse of the order
            // used on connection.
            MyApplication.DocumentOpenEvent -= UpdateRibbon;
            MyApplication.NewDocumentEvent -= UpdateRibbon;
            XbrlValidationFunc.Unregister();
            ContentControlPromptFunc.Unregister();
            DelesFunc.Unregister();
            CommentsFunc.Unregister();
            CompareDocFunc.Unregister();
            ForbidContentControlAddFunc.Unregister();
            InputValidationAndOptionalParaUpdateFunc.Unregister();
            ToggleContentControlLockFunc.Unregister();
            OverrideRowOperationFunc.Unregister();
            DocSavingDefaultNameFunc.Unregister();
            RecentFileSavingFunc.Unregister();
        }

        public void OnLoadRibbonUI(IRibbonUI ribbonUI)
        {
            RibbonUI = ribbonUI;
        }

        public override void UpdateRibbon(Word.Document wordDoc)
        {
            if (RibbonUI != null)
            {
                // Invalidating makes Office call GetPressed and GetEnabled again for the controls,
                // so button states follow the newly opened or created document.
                RibbonUI.Invalidate();
            }
        }

        #region Ribbon callbacks

        /// <summary>
        /// Each callback hands Run a command for the chosen document; the pane type and
        /// EmptyValueSign come from this class.
        /// </summary>
        public void OnExportXbrl(IRibbonControl control) => Run(control, doc => ExportXbrlFunc.Export(doc, GetTaskPaneType_DataVerification()));

        public void OnExportPdfAndXbrl(IRibbonControl control) => Run(control, doc => ExportPDFAndXbrl.Export(doc, GetTaskPaneType_DataVerification(), EmptyValueSign));

        /// <summary>
        /// The PDF export is told whether deleted paragraphs are currently shown in this document.
        /// </summary>
        public void OnExportPdf(IRibbonControl control) => Run(control, doc => ExportPDFFunc.Export(doc, this, EmptyValueSign, ShowDeletedParaFunc.IsShowingDeletedPara(doc)));

        public void OnExportWord(IRibbonControl control) => Run(control, doc => ExportWordFunc.Export(doc));

        public void OnImportXbrl(IRibbonControl control) => Run(control, doc => ImportXbrlFunc.ImportToCurrentDoc(doc));

        public void OnImportXlsx(IRibbonControl control) => Run(control, ImportXlsxFunc.ImportXlsx);

        public void OnExportXlsxTemplate(IRibbonControl control) => Run(control, ImportXlsxFunc.ExportXlsxTemplate);

        public void OnCombineReport(IRibbonControl control) => Run(control, doc =>
        {
            // CheckFileExists keeps the dialog from accepting a file that does not exist, and
            // cancelling combines nothing.
            var dialog = new System.Windows.Forms.OpenFileDialog { Title = "选择要合并的报告", Filter = "Word文档(*.docx)|*.docx", CheckFileExists = true };
            if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                CombineReportFunc.Combine(doc, dialog.FileName, null);
            }
        });

        public void OnGenerateSummary(IRibbonControl control) => Run(control, doc => GenerateSummaryFunc.GenerateSummary(this, doc));

        public void OnParseCleanDoc(IRibbonControl control) => Run(control, ParseCleanDocFunc.Parse);

        public void OnPasteTable(IRibbonControl control) => Run(control, doc => PasteTableFunc.PasteTable(this));

        /// <summary>
        /// Clearing works on Word's current selection; the document Run finds only has to exist for
        /// the command to run.
        /// </summary>
        public void OnClearValues(IRibbonControl control) => Run(control, doc => ClearCCValuesFunc.ClearSelectedCCs(MyApplication.Selection));

        public void OnFillValues(IRibbonControl control) => Run(control, doc => ClearCCValuesFunc.FillCC(doc, EmptyValueSign, false));

        /// <summary>
        /// Toggle callbacks receive the new pressed state from Office and apply it to the document.
        /// </summary>
        public void OnHighlightUnfilled(IRibbonControl control, bool pressed) => Run(control, doc => HighlightUnfilledContentControlFunc.Update(doc, pressed));

        public void OnShowDeletedPara(IRibbonControl control, bool pressed) => Run(control, doc => ShowDeletedParaFunc.Update(doc, pressed));

        public void OnContentControlRelation(IRibbonControl control, bool pressed) => Run(control, doc => ContentControlRelationFunc.Update(doc, pressed));

        public void OnShowPrompt(IRibbonControl control, bool pressed) => Run(control, doc => ContentControlPromptFunc.Update(doc, pressed));

        /// <summary>
        /// Toggling the lock does not use the document, but Run still calls it only when it finds
        /// one.
        /// </summary>
        public void OnToggleContentControlLock(IRibbonControl control) => Run(control, doc => ToggleContentControlLockFunc.ToggleLock());

        public void OnFixMissingMapping(IRibbonControl control) => Run(control, MissingMappingFixFunc.Fix);

        public void OnFixDocument(IRibbonControl control) => Run(control, doc =>
        {
            // The two fixes run in this order; an exception in the first skips the second and is
            // logged by Run.
            DocFixFunc.TryFixFenCengQingKuang(doc);
            DocFixFunc.TryFixShiFouCunZaiZhongDaSuSongZhongCaiShiXiang(doc);
        });

        public void OnValidateXbrl(IRibbonControl control) => Run(control, doc =>
        {
            // The instance and result from export and validation feed the display, which is tied
            // to the active Word window handle.
            XbrlValidationFunc.ExportAndValidate(doc, out var xbrlInstance, out var validationResult);
            XbrlValidationFunc.ShowValidationResult(doc, xbrlInstance, validationResult, GetTaskPaneType_DataVerification(), WordHelper.GetActiveWordHwnd(MyApplication), true);
        });

        public void OnShowComments(IRibbonControl control, bool pressed) => Run(control, doc => CommentsFunc.Update(doc, pressed));

        public void OnAddComment(IRibbonControl control) => Run(control, CommentsFunc.AddNewComment);

        public void OnCompareDoc(IRibbonControl control) => Run(control, CompareDocFunc.Compare);

        public void OnShowDeles(IRibbonControl control, bool pressed) => Run(control, doc => DelesFunc.Update(doc, pressed));

        public void OnFinancialIndicator(IRibbonControl control) => Run(control, doc => new DlgFinancialIndicatorCal(doc).ShowDialog());

        public void OnOpenProgram(IRibbonControl control) => Run(control, doc => OpenProgramFunc.OpenProgram(MainProgramProcessName + ".exe"));

        public void OnReviewNewComment(IRibbonControl control) => Run(control, doc => OverrideReviewNewCommentFunc.AddComment(MyApplication.Selection));

        /// <summary>
        /// Maps each toggle button Id to its current state; unknown Ids read as not pressed.
        /// </summary>
        public bool GetPressed(IRibbonControl control)
        {
            return Get(control, doc =>
            {
                switch (control.Id)
                {
                    case "btnHighlightUnfilled": return HighlightUnfilledContentControlFunc.IsHighlighted(doc);
                    case "btnShowDeletedPara": return ShowDeletedParaFunc.IsShowingDeletedPara(doc);
                    case "btnContentControlRelation": return ContentControlRelationFunc.IsContentControlRelation(doc);
                    case "btnShowPrompt": return ContentControlPromptFunc.IsShowingPrompt(doc);
                    case "btnShowComments": return CommentsFunc.IsShowingTaskPane(doc);
                    case "btnShowDeles": return DelesFunc.IsShowingTaskPane(doc);
                    default: return false;
                }
            });
        }

        /// <summary>
        /// Unlisted buttons are enabled, but only while Get finds a hosting document; with none,
        /// every control reads as disabled.
        /// </summary>
        public bool GetEnabled(IRibbonControl control)
        {
            return Get(control, doc =>
            {
                switch (control.Id)
                {
                    // The lock button is enabled when either locking or unlocking is possible, and
                    // neither check looks at the document.
                    case "btnContentControlLock": return ToggleContentControlLockFunc.CanLock || ToggleContentControlLockFunc.CanUnlock;
                    case "btnShowDeletedPara": return ShowDeletedParaFunc.IsEnabled(doc);
                    case "btnGenerateSummary": return GenerateSummaryFunc.CanGenerateSummary(doc);
                    case "btnImportXlsx":
                    case "btnExportXlsxTemplate": return ImportXlsxFunc.ContainsXlsxTemplate(doc);
                    case "btnFixMissingMapping": return MissingMappingFixFunc.NeedFix(doc);
                    default: return true;
                }
            });
        }

        #endregion

        /// <summary>Runs a command on the document the ribbon belongs to; a failure is logged, as Word ignores it.</summary>
        private void Run(IRibbonControl control, Action<Word.Document> command)
        {
            try
            {
                // The control's hosting document comes first and the active document is the
                // fallback. With neither, the command is skipped without any message.
                var wordDoc = WordHelper.GetHostingDoc(MyApplication, control) ?? WordHelper.TryGetActiveWordDocument(MyApplication);
                if (wordDoc != null)
                {
                    // The document wrapper is passed on and is not disposed here.
                    command(wordDoc);
                }
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex);
            }
        }

        private bool Get(IRibbonControl control, Func<Word.Document, bool> state)
        {
            try
            {
                // Unlike Run, this does not fall back to the active document, so without a hosting
                // document every state reads as false.
                var wordDoc = WordHelper.GetHostingDoc(MyApplication, control);
                return wordDoc != null && state(wordDoc);
            }
            catch (Exception ex)
            {
                // A failing check is logged and reported as false, meaning disabled or not
                // pressed.
                LogHelperLocator.LogHelper.LogErrMsg(ex);
                return false;
            }
        }
    }
}
