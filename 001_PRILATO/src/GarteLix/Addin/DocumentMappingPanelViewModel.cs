/*
 * Keeps a tree of HeaderModel items that mirrors the headers, sections and tuples of one Word
 * document, and updates it from Word events, a three-second timer, messenger messages and panel
 * commands. Refresh(Document) stores a duplicated document proxy, hooks content-control add and
 * delete events, the selection-change event and a drop target on the document area, and then
 * rebuilds Headers from DocumentMap while copying over expansion state. Between full rebuilds,
 * timer ticks re-read header texts and delete events mark or remove matching models. Add events
 * patch the tree in place for Regular reports and schedule a delayed full rebuild for other report
 * types. The flags skipRefreshTimer, skipNav and refreshing keep these paths from feeding back
 * into one another.
 */
#region usings

using PRILATO.Common;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using GalaSoft.MvvmLight.Messaging;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using WinForms = System.Windows.Forms;
using Section = PRILATO.Common.XbrlMapping.Section;

#endregion usings

namespace GarteLix.Addin
{
    /// <summary>
    /// View model behind DocumentMappingPanel. wordDoc and Headers start null, so timer ticks,
    /// events and commands have nothing to act on until Refresh(Document) is first given a
    /// document.
    /// </summary>
    public class DocumentMappingPanelViewModel : ViewModelBase
    {
        /// <summary>
        /// The proxy this view model holds. It is made by WordHelper.DuplicateDocProxy from the
        /// caller's document, and it is disposed here when another document replaces it or in
        /// Dispose.
        /// </summary>
        private Document wordDoc = null;
        private DocumentMappingPanel view;
        /// <summary>
        /// Thread-pool timer that calls RefreshMap, first three seconds after construction and then
        /// every three seconds.
        /// </summary>
        private Timer refreshTimer;
        /// <summary>
        /// True while Refresh(Document) is rebuilding, so timer ticks return without touching a
        /// half-built tree; the rebuild resets it in a finally block.
        /// </summary>
        private bool skipRefreshTimer = false;
        /// <summary>
        /// True while the panel moves the tree selection itself (selection sync, Headers
        /// replacement), so Navigate returns early instead of moving Word's cursor back.
        /// </summary>
        private bool skipNav = false;

        /// <summary>
        /// Drop target on the Word document working area; a new one is created each time a new
        /// document proxy is taken.
        /// </summary>
        private PRILATO.Common.WordAddin.DropTarget dropTarget = null;

        public DocumentMappingPanelViewModel(DocumentMappingPanel view)
        {
            this.view = view;
            InitCommands();
            // System.Threading.Timer fires on a thread-pool thread, so RefreshMap marshals its
            // work to the view's dispatcher.
            this.refreshTimer = new Timer(RefreshMap);
            refreshTimer.Change(new TimeSpan(0, 0, 3), new TimeSpan(0, 0, 3));
            // The default messenger delivers SectionSwitchedMessage from anywhere in the add-in;
            // OnSectionSwitched filters by document.
            Messenger.Default.Register<GarteLix.Addin.Messaging.SectionSwitchedMessage>(this, OnSectionSwitched);
        }

        private void OnSectionSwitched(Messaging.SectionSwitchedMessage msg)
        {
            // Only a section switch in the document this panel shows triggers a full rebuild;
            // messages for other documents are ignored.
            if (msg.WordDoc.EqualsOnServer(this.wordDoc))
            {
                Refresh(wordDoc);
            }
        }

        public RelayCommand<HeaderModel> SetSuitCommand { get; private set; }

        public RelayCommand<HeaderModel> SetNoSuitCommand { get; private set; }

        /// <summary>
        /// Binds each public command to its private handler; the SwitchToCaseN commands pick an
        /// index into the header's SwitchableSections.
        /// </summary>
        private void InitCommands()
        {
            this.SetNoSuitCommand = new RelayCommand<HeaderModel>(SetNoSuit);
            this.SetSuitCommand = new RelayCommand<HeaderModel>(SetSuit);
            this.DelSectionCommand = new RelayCommand<HeaderModel>(DelSection);
            this.RecoverSectionCommand = new RelayCommand<HeaderModel>(RecoverSection);
            this.InsertTupleAfterCommand = new RelayCommand<HeaderModel>(InsertTupleAfter);
            this.InsertTupleBeforeCommand = new RelayCommand<HeaderModel>(InsertTupleBefore);
            this.DelTupleCommand = new RelayCommand<HeaderModel>(DelTuple);
            this.ExpandAllCommand = new RelayCommand(ExpandAll);
            this.CollapseAllCommand = new RelayCommand(CollaspeAll);
            this.RefreshCommand = new RelayCommand(Refresh);
            this.SwitchToCase1Command = new RelayCommand<HeaderModel>(SwitchToCase1);
            this.SwitchToCase2Command = new RelayCommand<HeaderModel>(SwitchToCase2);
            this.SwitchToCase3Command = new RelayCommand<HeaderModel>(SwitchToCase3);
            this.SwitchToCase4Command = new RelayCommand<HeaderModel>(SwitchToCase4);
        }

        /// <summary>
        /// Target of RefreshCommand: a full rebuild of the held document, timed and logged through
        /// ProcessTimer.
        /// </summary>
        private void Refresh()
        {
            using (new ProcessTimer(Logger.LogHelper, "Refresh", 0))
            {
                this.Refresh(this.wordDoc);
            }
        }

        /// <summary>
        /// Timer callback doing the light refresh: it returns while a full rebuild runs or before
        /// any tree exists, and any exception from the dispatcher or the refresh is discarded, so a
        /// failed tick just waits for the next one.
        /// </summary>
        private void RefreshMap(object obj)
        {
            if (skipRefreshTimer) return;
            try
            {
                if (Headers == null) return;
                // Header models are bound to the view and read from Word, so the update runs
                // synchronously on the view's dispatcher thread and the timer thread waits for it.
                view.Dispatcher.Invoke(new Action(delegate
                {
                    Refresh(Headers);
                    view.UpdateLayout();
                }));
            }
            catch
            {
            }
        }

        /// <summary>
        /// Light refresh: for each non-deleted HeaderInfo it re-reads the text from its Range and
        /// calls h.Refresh, then recurses into SubHeaders. SectionInfo entries are not re-read
        /// here. A header whose Range fails is logged and skipped, so one bad header does not stop
        /// the rest.
        /// </summary>
        private void Refresh(IEnumerable<HeaderModel> headers)
        {
            foreach (HeaderModel h in headers)
            {
                if (!h.IsDeleted)
                {
                    if (h.Header is PRILATO.Common.WordAddin.DocumentMap.HeaderInfo headerInfo)
                    {
                        try
                        {
                            headerInfo.Text = headerInfo.Range.Text;
                            h.Refresh();
                        }
                        catch (Exception ex)
                        {
                            Logger.LogHelper.LogErrMsg(ex);
                        }
                    }
                }
                // Children are walked even when their parent is deleted or is not a HeaderInfo.
                if (h.SubHeaders != null) Refresh(h.SubHeaders);
            }

            // Runs once per recursion level, so a three-level tree lays out the view several times
            // per tick.
            view.UpdateLayout();
        }

        /// <summary>
        /// Full rebuild: takes over the document, then replaces Headers with fresh models from
        /// DocumentMap. Expansion state is carried over from the previous tree, and deleted-section
        /// visibility is recomputed.
        /// </summary>
        public void Refresh(Document wordDoc)
        {
            // A null document leaves the held proxy and the current tree unchanged.
            if (wordDoc == null) return;
            // When the held proxy itself is passed in (as Refresh() and the event handlers do), no
            // new duplicate is made; only the branch below the held-proxy check runs.
            if (this.wordDoc != null)
            {
                // When the held proxy is passed in again, only its child instances are released
                // and the events are registered again. Otherwise the old proxy is disposed.
                if (this.wordDoc != wordDoc) this.wordDoc.Dispose(); else { this.wordDoc.DisposeChildInstances(); RegisterEvents(); }
            }
            // A different document gets a fresh duplicate proxy, and the events and drop target
            // are registered on it; the drop target is not re-created when the same proxy is
            // refreshed.
            if (this.wordDoc != wordDoc)
            {
                this.wordDoc = WordHelper.DuplicateDocProxy(wordDoc);
                RegisterEvents();
                RegisterDragDrop();
            }

            // The previous tree is kept so RecoverExpandStatus can copy IsExpanded onto the new
            // models.
            ObservableCollection<HeaderModel> lastHeaders = this.Headers;
            try
            {
                // Set before DocumentInfo and DocumentMap are read, so a timer tick during the
                // rebuild skips; the finally block clears it even if reading fails.
                this.skipRefreshTimer = true;
                DocumentInfo docInfo = DocumentInfo.Get(this.wordDoc);
                Mapping mapping = docInfo.Mapping;
                using (new WordAppLockScreen())
                {
                    var headerAndSections = DocumentMap.GetHierarchicalHeadersAndSections(
                        this.wordDoc,
                        docInfo.Mapping,
                        null,
                        docInfo.DocumentMap,
                        3);
                    // Top-level models are built from the hierarchical result; a null result
                    // leaves an empty tree rather than a null one.
                    ObservableCollection<HeaderModel> newHeaders = new ObservableCollection<HeaderModel>();
                    if (headerAndSections != null)
                    {
                        foreach (var hs in headerAndSections) // 一级标题和表格
                        {
                            newHeaders.Add(new HeaderModel(hs, mapping));
                        }
                    }
                    // Replaced as a whole collection so the binding sees one property change; the
                    // setter guards that change with skipNav.
                    this.Headers = newHeaders;
                    // On the first load there is no previous tree, so everything starts collapsed;
                    // later loads copy each header's expansion state from its match.
                    if (lastHeaders != null) RecoverExpandStatus(lastHeaders, newHeaders);
                    else CollaspeAll();
                    // Visibility is recomputed because new models come with defaults that ignore
                    // ShowDeletedSections.
                    SwitchDeletedSectionsVisibility();
                }
            }
            finally
            {
                this.skipRefreshTimer = false;
            }
        }

        /// <summary>
        /// Matches each new HeaderInfo by Text and each new SectionInfo by Title against the old
        /// headers of the same level, copies IsExpanded, and recurses into matched children. The
        /// first old match wins. Example: old [A expanded, B collapsed] and new [A, C, B] give A
        /// expanded and B collapsed, while C keeps its default.
        /// </summary>
        private void RecoverExpandStatus(IEnumerable<HeaderModel> lastVersionHeaders, IEnumerable<HeaderModel> newVersionHeaders)
        {
            foreach (var header in newVersionHeaders)
            {
                if (header.Header is PRILATO.Common.WordAddin.DocumentMap.HeaderInfo hi)
                {
                    var lastHeader = lastVersionHeaders.FirstOrDefault(h => h.Header is PRILATO.Common.WordAddin.DocumentMap.HeaderInfo headerInfo && headerInfo.Text == hi.Text);
                    if (lastHeader != null)
                    {
                        header.IsExpanded = lastHeader.IsExpanded;
                        if (header.SubHeaders != null && lastHeader.SubHeaders != null) RecoverExpandStatus(lastHeader.SubHeaders, header.SubHeaders);
                    }
                }
                else if (header.Header is PRILATO.Common.WordAddin.DocumentMap.SectionInfo si)
                {
                    var lastHeader = lastVersionHeaders.FirstOrDefault(h => h.Header is PRILATO.Common.WordAddin.DocumentMap.SectionInfo sectionInfo && sectionInfo.Title == si.Title);
                    if (lastHeader != null)
                    {
                        header.IsExpanded = lastHeader.IsExpanded;
                        if (header.SubHeaders != null && lastHeader.SubHeaders != null) RecoverExpandStatus(lastHeader.SubHeaders, header.SubHeaders);
                    }
                }
            }
        }

        /// <summary>
        /// Unsubscribes before subscribing, so the repeated calls from Refresh with the same proxy
        /// never stack duplicate handlers.
        /// </summary>
        private void RegisterEvents()
        {
            UnregisterEvents();
            if (wordDoc != null)
            {
                wordDoc.ContentControlAfterAddEvent += WordDoc_ContentControlAfterAddEvent;
                wordDoc.ContentControlBeforeDeleteEvent += WordDoc_ContentControlBeforeDeleteEvent;
                // Selection changes are hooked on the Application object of this document, so they
                // fire for the Word application as a whole, not just this document's window.
                wordDoc.Application.WindowSelectionChangeEvent += Application_WindowSelectionChangeEvent;
            }
        }

        /// <summary>
        /// Syncs the tree to the Word cursor. At each level it takes the last non-deleted header
        /// whose range starts at or before the selection start, expands and selects its
        /// TreeViewItem, then descends into its SubHeaders. Example: siblings starting at 10, 200
        /// and 500 with the cursor at 350 pick the one at 200.
        /// </summary>
        private void Application_WindowSelectionChangeEvent(Selection sel)
        {
            // Disposes the Selection proxy that the event passes in once the sync is done.
            using (sel)
            {
                // Returns without syncing while screen updating is off in the Word application.
                if (!WordAddinBase.Instance.Application.ScreenUpdating) return;
                ObservableCollection<HeaderModel> headers = this.Headers;
                int selStart = sel.Start;
                ItemContainerGenerator generator = this.view.treeView.ItemContainerGenerator;
                // Selecting TreeViewItems here raises the tree's own selection handling; skipNav
                // keeps that from navigating Word back.
                this.skipNav = true;
                try
                {
                    while (headers != null)
                    {
                        HeaderModel hm = null;
                        // Scanning from the end finds the closest preceding header in one pass;
                        // headers whose Range throws are skipped.
                        for (int i = headers.Count - 1; i >= 0; i--)
                        {
                            var headerModel = headers[i];
                            if (headerModel.IsDeleted) continue;
                            try
                            {
                                if (headerModel.Header.Range.Start <= selStart)
                                {
                                    hm = headerModel;
                                    break;
                                }
                            }
                            catch (Exception)
                            {
                            }
                        }
                        if (hm != null)
                        {
                            // ContainerFromItem returns null when no container has been generated
                            // for the item yet; then the generator is not advanced, but the walk
                            // still descends into the model's children.
                            var item = generator.ContainerFromItem(hm) as TreeViewItem;
                            if (item != null)
                            {
                                generator = item.ItemContainerGenerator;
                                try
                                {
                                    item.IsExpanded = true;
                                    item.IsSelected = true;
                                    item.BringIntoView();
                                }
                                catch
                                {
                                }
                            }
                            headers = hm.SubHeaders;
                        }
                        else headers = null;
                    }
                }
                finally
                {
                    this.skipNav = false;
                }
            }
        }

        /// <summary>
        /// Finds the document working-area window of the active Word window, revokes any drop
        /// target already on it, and registers a new DropTarget that accepts DragingData payloads.
        /// </summary>
        private void RegisterDragDrop()
        {
            var wordHwnd = WordHelper.GetActiveWordHwnd(wordDoc.Application);
            var areaHwnd = WordHelper.GetWordDocWorkingAreaHwnd(wordHwnd);
            PRILATO.Common.WordAddin.DropTarget.RevokeDragDrop(areaHwnd);
            dropTarget = new PRILATO.Common.WordAddin.DropTarget(areaHwnd, typeof(DragingData));
            int result = PRILATO.Common.WordAddin.DropTarget.RegisterDragDrop(areaHwnd, dropTarget);
            dropTarget.OnDragDrop += dt_OnDragDrop;
            dropTarget.OnDragOver += dt_OnDragOver;
            dropTarget.OnDragEnter += dt_OnDragEnter;
        }

        /// <summary>
        /// Detaches this view model's handlers from the drop target; the window registration itself
        /// is left as it is.
        /// </summary>
        private void UnRegisterDragDrop()
        {
            if (dropTarget != null)
            {
                dropTarget.OnDragDrop -= dt_OnDragDrop;
                dropTarget.OnDragOver -= dt_OnDragOver;
                dropTarget.OnDragEnter -= dt_OnDragEnter;
            }
        }

        /// <summary>
        /// Offers the Copy effect for DragingData payloads; for other data the effect is left
        /// unchanged.
        /// </summary>
        private void dt_OnDragEnter(WinForms.DragEventArgs obj)
        {
            if (obj.Data.GetDataPresent(typeof(DragingData))) obj.Effect = WinForms.DragDropEffects.Copy;
        }

        /// <summary>
        /// Pointer position at which the Word selection was last moved during a drag; it starts at
        /// (0,0).
        /// </summary>
        private Point startPoint;

        /// <summary>
        /// Moves the Word selection under the pointer only after it has moved past the system
        /// minimum drag distance since the last move, which limits RangeFromPoint calls. Example:
        /// with a 4-pixel minimum, going from (100,100) to (103,102) does nothing, while going to
        /// (105,100) selects and becomes the new start point.
        /// </summary>
        private void dt_OnDragOver(WinForms.DragEventArgs obj)
        {
            Point currentPosition = new Point(obj.X, obj.Y);
            Vector diff = currentPosition - startPoint;
            if (Math.Abs(diff.X) > SystemParameters.MinimumHorizontalDragDistance || Math.Abs(diff.Y) > SystemParameters.MinimumVerticalDragDistance)
            {
                startPoint = currentPosition;
                using (NetOffice.WordApi.Window w = wordDoc.ActiveWindow)
                {
                    Range r = w.RangeFromPoint(obj.X, obj.Y) as Range;
                    if (r != null)
                    {
                        // Ranges inside a header or footer are not selected, so the drop point
                        // stays where it was in the body.
                        var inHeaderFooter = (bool)r.Information(NetOffice.WordApi.Enums.WdInformation.wdInHeaderFooter);
                        if (!inHeaderFooter) r.Select();
                    }
                }
            }
        }

        /// <summary>
        /// A drop recovers the dragged header's section. RecoverSection inserts at the current Word
        /// selection, which dt_OnDragOver has been moving to the pointer.
        /// </summary>
        private void dt_OnDragDrop(WinForms.DragEventArgs obj)
        {
            var data = obj.Data.GetData(typeof(DragingData)) as DragingData;
            if (data != null)
            {
                this.RecoverSection(data.Header);
            }
        }

        private void UnregisterEvents()
        {
            if (wordDoc != null)
            {
                wordDoc.ContentControlAfterAddEvent -= WordDoc_ContentControlAfterAddEvent;
                wordDoc.ContentControlBeforeDeleteEvent -= WordDoc_ContentControlBeforeDeleteEvent;
                wordDoc.Application.WindowSelectionChangeEvent -= Application_WindowSelectionChangeEvent;
            }
        }

        /// <summary>
        /// Updates the tree before a content control is deleted. A section-tagged control that maps
        /// to a SectionInfo model is handled in place and the method returns. Otherwise, if the
        /// parent control is section-tagged, the parent's suitability status is re-read in the
        /// background.
        /// </summary>
        private void WordDoc_ContentControlBeforeDeleteEvent(NetOffice.WordApi.ContentControl oldContentControl, bool inUndoRedo)
        {
            if (this.Headers == null) return;
            string strTag = oldContentControl.Tag;
            if (string.IsNullOrEmpty(strTag)) return;
            // Tags are matched by prefix, covering both section and tree-node section controls.
            if (strTag.StartsWith(XbrlSectionTags.XbrlSection) || strTag.StartsWith(XbrlSectionTags.XbrlTreeNodeSection)) // 章节
            {
                string id = oldContentControl.ID;
                Logger.LogHelper.LogDebugMsg("SectionDelete CC.ID:{0}", id);
                HeaderModel targetModel = null;
                try
                {
                    targetModel = GetHeaderByCCId(id, this.Headers);
                }
                catch (Exception)
                {
                    // 由于不同版本的后台管理中套改造过的大数据章节,此处开始出现对象实例找不到问题,暂时原因未知,目前不影响业务功能,这里先catch
                }
                if (targetModel != null && targetModel.Header is PRILATO.Common.WordAddin.DocumentMap.SectionInfo secInfo)
                {
                    // Type is a flag set; any FlexibleSection bit routes to the flexible branch.
                    if ((secInfo.Type & SectionType.FlexibleSection) > 0) // 灵活章节
                    {
                        IList<HeaderModel> subHeaders = null;
                        if (targetModel.Parent != null)
                        {
                            subHeaders = targetModel.Parent.SubHeaders;
                        }
                        else
                        {
                            subHeaders = Headers;
                        }
                        // The count includes the target itself. Example: three sibling copies with
                        // the same mapping give 3, so the model is removed; a single copy gives 1,
                        // so it stays in the tree marked deleted.
                        int cnt = subHeaders.Count(h => h.Header is PRILATO.Common.WordAddin.DocumentMap.SectionInfo s && s.Mapping == secInfo.Mapping);
                        if (cnt > 1) subHeaders.Remove(targetModel); // 如果有多个同类型的子项,则灵活章节必定是可以删档的,故直接移除子项即可
                        else
                        {
                            secInfo.Deleted = true;
                        }
                        targetModel.Refresh();
                        view.UpdateLayout();
                    }
                    else
                    {
                        // Non-flexible sections are not removed; they stay in the tree marked
                        // deleted, and visibility decides whether they show.
                        secInfo.Deleted = true;
                        if (this.ShowDeletedSections)
                        {
                            // Same rule as SwitchDeletedSectionsVisibility: when deleted sections
                            // are shown, a deleted one with switchable alternatives is still
                            // hidden.
                            if (targetModel.SwitchableSections == null || targetModel.SwitchableSections.Count == 0) targetModel.Visibility = Visibility.Visible; else targetModel.Visibility = Visibility.Collapsed;
                        }
                        else targetModel.Visibility = Visibility.Collapsed;
                        targetModel.Refresh(); // 因为章节标题前的序号需要重新排序
                        view.UpdateLayout();
                    }
                    return;
                }
            }
            // Also reached when a section-tagged control has no SectionInfo model, so its parent
            // can still be re-checked.
            var parentCC = oldContentControl.ParentContentControl;
            if (parentCC != null)
            {
                strTag = parentCC.Tag;
                if (!string.IsNullOrEmpty(strTag) && strTag.StartsWith(XbrlSectionTags.XbrlSection)) // 章节
                {
                    HeaderModel targetModel = null;
                    try
                    {
                        targetModel = GetHeaderByCCId(parentCC.ID, this.Headers);
                    }
                    catch (Exception)
                    {
                        // 由于不同版本的后台管理中套改造过的大数据章节,此处开始出现对象实例找不到问题,暂时原因未知,目前不影响业务功能,这里先catch
                    }
                    if (targetModel != null && targetModel.Header is PRILATO.Common.WordAddin.DocumentMap.SectionInfo secInfo)
                    {
                        // The status is re-read from a task that posts back to the dispatcher, not
                        // inside this before-delete handler.
                        UpdateHeaderSuitableAsync(targetModel);
                    }
                }
            }
        }

        /// <summary>
        /// Fire-and-forget re-read of a section's suitability status. header.Header must be a
        /// SectionInfo, which the callers check before calling.
        /// </summary>
        private void UpdateHeaderSuitableAsync(HeaderModel header)
        {
            Task.Factory.StartNew(() =>
            {
                this.view.Dispatcher.Invoke(new Action(() =>
                {
                    header.IsSuitable = FlexibleSectionHelper.GetCurrentStatus((header.Header as PRILATO.Common.WordAddin.DocumentMap.SectionInfo).ContentControl);
                    view.UpdateLayout();
                }));
            });
        }

        /// <summary>
        /// Reacts to an added content control. For Regular reports it patches the tree in place: it
        /// revives a deleted section or tuple model, or inserts a model for a new tuple copy. It
        /// then re-reads the status of a section-tagged parent. For other report types it schedules
        /// one delayed full rebuild.
        /// </summary>
        private void WordDoc_ContentControlAfterAddEvent(NetOffice.WordApi.ContentControl newContentControl, bool inUndoRedo)
        {
            string strTag = newContentControl.Tag;
            if (string.IsNullOrEmpty(strTag)) return;
            var docInfo = DocumentInfo.Get(wordDoc);
            // DocumentInfo is looked up again on each add, so the report type is read at event
            // time.
            if (docInfo.Config.Type == ReportType.Regular)
            {
                if (strTag.StartsWith(XbrlSectionTags.XbrlSection) || strTag.StartsWith(XbrlSectionTags.XbrlTreeNodeSection)) // 新增章节或套节点
                {
                    Logger.LogHelper.LogDebugMsg("WordDoc_ContentControlAfterAddEvent, ccId:{0}, tag:{1}", newContentControl.ID, newContentControl.Tag);
                    // The whole tag is used as the mapping id.
                    PRILATO.Common.XbrlMapping.MappingElementBase mapping = docInfo.Mapping.GetMappingById(strTag);
                    var tuple = MappingUtils.TryGetAncestorTuple(mapping); // 尝试获取套
                    // A section inside a tuple falls through with no tree change; only the parent
                    // status check below applies.
                    if (mapping is Section section)
                    {
                        if (tuple == null) // 未识模式下只有新增独立章节与独立灵活章节时,模板中只有一份映射,故此时相当于是已删模式下取消删除,找到模板中已删除的对应控件,恢复删除状态并调整位置即可
                        {
                            // Points the revived model at the new control and range, because the
                            // old ones belong to a control that no longer exists.
                            HeaderModel targetModel = GetHeaderByMappingId(mapping.Id, Headers);
                            if (targetModel != null)
                            {
                                targetModel.Header.Deleted = false;
                                var sectionHeader = (targetModel.Header as PRILATO.Common.WordAddin.DocumentMap.SectionInfo);
                                sectionHeader.ContentControl = newContentControl;
                                sectionHeader.Range = newContentControl.Range;
                                targetModel.Refresh(); // 因为章节标题前的序号需要重新排序
                                targetModel.Visibility = Visibility.Visible;
                                view.UpdateLayout();
                            }
                        }
                    }
                    else if (mapping is PRILATO.Common.XbrlMapping.Tuple tp)
                    {
                        // Row tuples are ignored entirely; the return also skips the parent status
                        // check below.
                        if (tp.Type == TupleType.Row) return;
                        HeaderModel targetModel = GetHeaderByMappingId(mapping.Id, Headers);
                        if (targetModel != null && targetModel.IsDeleted)
                        {
                            targetModel.Header.Deleted = false;
                            var sectionHeader = (targetModel.Header as PRILATO.Common.WordAddin.DocumentMap.SectionInfo);
                            sectionHeader.ContentControl = newContentControl;
                            sectionHeader.Range = newContentControl.Range;
                            targetModel.Refresh(); // 因为章节标题前的序号需要重新排序
                            targetModel.Visibility = Visibility.Visible;
                            view.UpdateLayout();
                        }
                        else // 已删除模式下的场景<资产负债表>套,可移动套所在段落(包含表格),找到移动后的新的套所在父节点,如父节点已存在则重排子节点,否则新增父节点Header
                        {
                            // Collects the models of the existing copies of this tuple (controls
                            // tagged with tp.Id) and orders them by start position, to find the
                            // new copy's neighbours.
                            var tableParents = new List<HeaderModel>();
                            using (var ccs = this.wordDoc.SelectContentControlsByTag(tp.Id))
                            {
                                foreach (NetOffice.WordApi.ContentControl cc in ccs)
                                {
                                    var targetTable = GetHeaderByCCId(cc.ID, this.Headers);
                                    if (targetTable != null) tableParents.Add(targetTable);
                                }
                            }
                            var parents = tableParents.OrderBy(b => b.Header.Range.Start);
                            int ccRangeStart = newContentControl.Range.Start;
                            // Example: copies starting at 100 and 400 and a new control at 250
                            // give lastItem 100 and firstItem 400; the new model goes right after
                            // the one at 100.
                            var  lastItem = parents.LastOrDefault(b => b.Header.Range.Start < ccRangeStart);
                            var firstItem = parents.FirstOrDefault(b => b.Header.Range.Start > ccRangeStart);
                            // No existing copy has a model, so the code climbs the parent controls
                            // to the first section-tagged ancestor with a mapping and adds the new
                            // tuple as its child.
                            if (lastItem == null && firstItem == null)
                            {
                                // 向上找父
                                NetOffice.WordApi.ContentControl tmp = newContentControl.ParentContentControl;
                                while (tmp != null)
                                {
                                    string tag = tmp.Tag;
                                    if (!string.IsNullOrEmpty(tag) && (tag.StartsWith(XbrlSectionTags.XbrlSection) || tag.StartsWith(XbrlSectionTags.XbrlTreeNodeSection)))
                                    {
                                        PRILATO.Common.XbrlMapping.MappingElementBase parentTuple = docInfo.Mapping.GetMappingById(tag);
                                        if (parentTuple != null)
                                        {
                                            HeaderModel parentHeaderModel = GetHeaderByMappingId(parentTuple.Id, Headers);
                                            if (parentHeaderModel != null)
                                            {
                                                PRILATO.Common.WordAddin.DocumentMap.HierarchicalHeaderInfo newHeader = new PRILATO.Common.WordAddin.DocumentMap.HierarchicalHeaderInfo()
                                                {
                                                    Header = new PRILATO.Common.WordAddin.DocumentMap.SectionInfo()
                                                    {
                                                        ContentControl = newContentControl,
                                                        Mapping = mapping,
                                                        Level = parentHeaderModel.Header.Level + 1,
                                                        Type = PRILATO.Common.WordAddin.SectionType.Tuple,
                                                        Range = newContentControl.Range,
                                                        RangeStart = newContentControl.Range.Start,
                                                        RangeEnd = newContentControl.Range.End
                                                    }
                                                };
                                                HeaderModel newHeaderModel = new HeaderModel(newHeader, docInfo.Mapping);
                                                newHeaderModel.Parent = parentHeaderModel;
                                                if (parentHeaderModel.SubHeaders == null) parentHeaderModel.SubHeaders = new ObservableCollection<HeaderModel>();
                                                if (parentHeaderModel.SubHeaders.Count == 0) parentHeaderModel.SubHeaders.Add(newHeaderModel);
                                                else
                                                {
                                                    // The new child goes before the first non-deleted
                                                    // sibling that starts after it; if there is none, it
                                                    // is appended.
                                                    var firstItem2 = parentHeaderModel.SubHeaders.FirstOrDefault(hm => !hm.IsDeleted && hm.Header != null && hm.Header.Range.Start > ccRangeStart);
                                                    if (firstItem2 != null)
                                                    {
                                                        int idx = parentHeaderModel.SubHeaders.IndexOf(firstItem2);
                                                        parentHeaderModel.SubHeaders.Insert(idx, newHeaderModel);
                                                    }
                                                    else // lastItem == null && firstItem == null
                                                    {
                                                        parentHeaderModel.SubHeaders.Add(newHeaderModel);
                                                    }
                                                }
                                            }
                                            // Climbing stops at the first ancestor whose tag
                                            // resolves to a mapping, even when no model exists for
                                            // it.
                                            break;
                                        }
                                        // An ancestor with a section tag but no mapping is passed
                                        // over and climbing continues.
                                        tmp = tmp.ParentContentControl;
                                    }
                                    else tmp = tmp.ParentContentControl;
                                }
                            }
                            else
                            {
                                // The new copy inherits mapping, level, list format and type from
                                // its neighbour, preferring the preceding one.
                                PRILATO.Common.WordAddin.DocumentMap.SectionInfo sInfo = null;
                                if (lastItem != null) sInfo = lastItem.Header as PRILATO.Common.WordAddin.DocumentMap.SectionInfo;
                                else sInfo = firstItem.Header as PRILATO.Common.WordAddin.DocumentMap.SectionInfo;
                                PRILATO.Common.WordAddin.DocumentMap.HierarchicalHeaderInfo newHeader = new PRILATO.Common.WordAddin.DocumentMap.HierarchicalHeaderInfo()
                                {
                                    Header = new PRILATO.Common.WordAddin.DocumentMap.SectionInfo()
                                    {
                                        ContentControl = newContentControl,
                                        Mapping = sInfo.Mapping,
                                        Level = sInfo.Level,
                                        ListFormat = sInfo.ListFormat,
                                        Type = sInfo.Type,
                                        Range = newContentControl.Range,
                                        RangeStart = newContentControl.Range.Start,
                                        RangeEnd = newContentControl.Range.End
                                    }
                                };
                                HeaderModel newHeaderModel = new HeaderModel(newHeader, docInfo.Mapping);
                                // Inserted into the neighbour's own sibling list (or the top
                                // level), after a preceding neighbour or before a following one,
                                // with the same Parent.
                                if (lastItem != null)
                                {
                                    IList<HeaderModel> subHeaders = null;
                                    if (lastItem.Parent != null) subHeaders = lastItem.Parent.SubHeaders; else subHeaders = Headers;
                                    int idx = subHeaders.IndexOf(lastItem);
                                    newHeaderModel.Parent = lastItem.Parent;
                                    subHeaders.Insert(idx + 1, newHeaderModel);
                                }
                                else
                                {
                                    IList<HeaderModel> subHeaders = null;
                                    if (firstItem.Parent != null) subHeaders = firstItem.Parent.SubHeaders; else subHeaders = Headers;
                                    int idx = subHeaders.IndexOf(firstItem);
                                    newHeaderModel.Parent = firstItem.Parent;
                                    subHeaders.Insert(idx, newHeaderModel);
                                }
                            }
                        }
                    }
                }
                // Re-reads at once the status of a section-tagged parent after additions, since
                // adding content may change whether the section counts as suitable.
                var parentCC = newContentControl.ParentContentControl;
                if (parentCC != null)
                {
                    strTag = parentCC.Tag;
                    if (!string.IsNullOrEmpty(strTag) && strTag.StartsWith(XbrlSectionTags.XbrlSection)) // 章节
                    {
                        HeaderModel targetModel = null;
                        try
                        {
                            targetModel = GetHeaderByCCId(parentCC.ID, this.Headers);
                        }
                        catch (Exception)
                        {
                            // 由于不同版本的后台管理中套改造过的大数据章节,此处开始出现对象实例找不到问题,暂时原因未知,目前不影响业务功能,这里先catch
                        }
                        if (targetModel != null && targetModel.Header is PRILATO.Common.WordAddin.DocumentMap.SectionInfo secInfo)
                        {
                            targetModel.IsSuitable = FlexibleSectionHelper.GetCurrentStatus((targetModel.Header as PRILATO.Common.WordAddin.DocumentMap.SectionInfo).ContentControl);
                            view.UpdateLayout();
                        }
                    }
                }
            }
            else
            {
                // Non-Regular reports: refreshing coalesces a burst of adds into one rebuild; it
                // is set before the task starts and cleared on the dispatcher after the rebuild.
                if (refreshing) return;
                if (strTag.StartsWith(XbrlSectionTags.XbrlSection) || strTag.StartsWith(XbrlSectionTags.XbrlTreeNodeSection))
                {
                    Logger.LogHelper.LogDebugMsg("WordDoc_ContentControlAfterAddEvent, ccId:{0}, tag:{1}", newContentControl.ID, newContentControl.Tag);
                    PRILATO.Common.XbrlMapping.MappingElementBase mapping = docInfo.Mapping.GetMappingById(strTag);
                    var tuple = mapping as PRILATO.Common.XbrlMapping.Tuple;
                    // Only Row tuple adds are skipped; untagged adds returned earlier, and other
                    // tags trigger a rebuild.
                    if (tuple != null && tuple.Type == TupleType.Row) return;
                }
                refreshing = true;
                Task.Factory.StartNew(() =>
                {
                    // Waits 50 ms before posting, so adds arriving in that window find refreshing
                    // set and are absorbed.
                    Thread.Sleep(50);
                    view.Dispatcher.Invoke(new Action(() =>
                    {
                        this.Refresh(this.wordDoc);
                        this.refreshing = false;
                    }));
                });
            }
        }

        /// <summary>
        /// Searches one whole level for a SectionInfo with this control id before recursing into
        /// each item's children in order, and returns the first match; null input gives null.
        /// </summary>
        private HeaderModel GetHeaderByCCId(string ccId, IEnumerable<HeaderModel> headers)
        {
            if (headers == null) return null;
            var targetHeader = headers.FirstOrDefault(h => h.Header is PRILATO.Common.WordAddin.DocumentMap.SectionInfo s && s.ContentControlId == ccId);
            if (targetHeader != null) return targetHeader;
            foreach (var h in headers)
            {
                targetHeader = GetHeaderByCCId(ccId, h.SubHeaders);
                if (targetHeader != null) return targetHeader;
            }

            return null;
        }

        /// <summary>
        /// Same search as GetHeaderByCCId but on the mapping id; SectionInfo entries without a
        /// Mapping are skipped.
        /// </summary>
        private HeaderModel GetHeaderByMappingId(string mappingId, IEnumerable<HeaderModel> headers)
        {
            if (headers == null) return null;
            var targetHeader = headers.FirstOrDefault(h => h.Header is PRILATO.Common.WordAddin.DocumentMap.SectionInfo s && s.Mapping != null && s.Mapping.Id == mappingId);
            if (targetHeader != null) return targetHeader;
            foreach (var h in headers)
            {
                targetHeader = GetHeaderByMappingId(mappingId, h.SubHeaders);
                if (targetHeader != null) return targetHeader;
            }

            return null;
        }

        /// <summary>
        /// Collects every SectionInfo model with this mapping id: the matches of a level come
        /// first, then those of each item's subtree in sibling order.
        /// </summary>
        private List<HeaderModel> GetHeadersByMappingId(string mappingId, IEnumerable<HeaderModel> headers)
        {
            List<HeaderModel> result = new List<HeaderModel>();
            GetHeadersByMappingId(mappingId, headers, result);
            return result;
        }

        private void GetHeadersByMappingId(string mappingId, IEnumerable<HeaderModel> headers, List<HeaderModel> result)
        {
            if (headers == null) return;
            var targetHeaders = headers.Where(h => h.Header is PRILATO.Common.WordAddin.DocumentMap.SectionInfo s && s.Mapping!=null && s.Mapping.Id == mappingId).ToList();
            if (targetHeaders.Count > 0) result.AddRange(targetHeaders);
            foreach (var h in headers)
            {
                GetHeadersByMappingId(mappingId, h.SubHeaders, result);
            }
        }

        /// <summary>
        /// Acts only when a document is held, and the timer is stopped only in that case too.
        /// Exceptions are discarded, and wordDoc is cleared only if every step before it succeeds.
        /// </summary>
        public void Dispose()
        {
            if (wordDoc != null)
            {
                try
                {
                    refreshTimer.Dispose();
                    UnregisterEvents();
                    UnRegisterDragDrop();
                    wordDoc.Dispose();
                    wordDoc = null;
                }
                catch
                {
                }
            }
        }

        /// <summary>
        /// Scrolls to and selects a collapsed range at the header's start, inside a
        /// WordAppLockScreen scope. Every call is logged first, then it returns during the panel's
        /// own selection changes and for deleted headers; Word errors are discarded.
        /// </summary>
        public void Navigate(HeaderModel header)
        {
            Logger.LogHelper.LogDebugMsg("Navigate, header.Text:{0}", header.Text);
            if (this.skipNav) return;
            if (header.IsDeleted) return;
            try
            {
                using (new WordAppLockScreen())
                {
                    var start = header.Header.Range.Start;
                    // A duplicate is collapsed so the header's stored Range keeps its full extent.
                    using (Range r = header.Header.Range.Duplicate)
                    {
                        r.SetRange(start, start);
                        using (NetOffice.WordApi.Window w = wordDoc.ActiveWindow)
                        {
                            w.ScrollIntoView(r, true);
                        }
                        r.Select();
                    }
                }
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// Acts only on SectionInfo headers with a Section mapping; IsSuitable is set only when the
        /// helper reports success.
        /// </summary>
        private void SetSuit(HeaderModel header)
        {
            if (header.Header is PRILATO.Common.WordAddin.DocumentMap.SectionInfo docMapInfo && docMapInfo.Mapping is Section section)
            {
                using (new TurnoffTrackVersion(wordDoc))
                {
                    FlexibleSectionHelper.SwitchToSuit(docMapInfo.ContentControl, out bool success, true);
                    if (success)
                    {
                        header.IsSuitable = true;
                    }
                }
            }
        }

        /// <summary>
        /// Asks for confirmation first; cancelling leaves both the document and IsSuitable
        /// unchanged.
        /// </summary>
        private void SetNoSuit(HeaderModel header)
        {
            if (header.Header is PRILATO.Common.WordAddin.DocumentMap.SectionInfo docMapInfo && docMapInfo.Mapping is Section section)
            {
                if (PRILATO.Common.WordAddin.MessageBoxHelper.Show("是否确定设为不适用?", "确认", WinForms.MessageBoxButtons.OKCancel, WinForms.MessageBoxIcon.Asterisk) != WinForms.DialogResult.OK)
                    return;
                using (new TurnoffTrackVersion(wordDoc))
                {
                    FlexibleSectionHelper.SwitchToNoSuit(docMapInfo.ContentControl, out bool success, true, null);
                    if (success)
                    {
                        header.IsSuitable = false;
                    }
                }
            }
        }

        /// <summary>
        /// Deletes a Section-mapped section after confirmation, wrapped in a lock-screen,
        /// TurnoffTrackVersion and CustomRecord scope. The tree is not edited here; it changes
        /// through the event handlers or a later refresh, and errors are only logged.
        /// </summary>
        private void DelSection(HeaderModel header)
        {
            if (header.Header is PRILATO.Common.WordAddin.DocumentMap.SectionInfo docMapInfo && docMapInfo.Mapping is Section section)
            {
                if (PRILATO.Common.WordAddin.MessageBoxHelper.Show("是否确定删除章节?", "确认", WinForms.MessageBoxButtons.OKCancel, WinForms.MessageBoxIcon.Asterisk) != WinForms.DialogResult.OK)
                    return;
                try
                {
                    using (new WordAppLockScreen())
                    {
                        using (new TurnoffTrackVersion(wordDoc))
                        {
                            using (new CustomRecord("DelSection"))
                            {
                                DeletableSectionHelper.DelSection(docMapInfo.ContentControl, section, true, true);
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogHelper.LogErrMsg(ex);
                }
            }
        }

        /// <summary>
        /// Unlike DelSection, this has no Section-type check, so tuple headers can be recovered
        /// too. The recovery is placed at the current Word selection, and errors are both logged
        /// and shown to the user.
        /// </summary>
        private void RecoverSection(HeaderModel header)
        {
            if (header.Header is PRILATO.Common.WordAddin.DocumentMap.SectionInfo docMapInfo)
            {
                if (PRILATO.Common.WordAddin.MessageBoxHelper.Show("是否确定恢复章节?", "确认", WinForms.MessageBoxButtons.OKCancel, WinForms.MessageBoxIcon.Asterisk) != WinForms.DialogResult.OK)
                    return;
                try
                {
                    using (new WordAppLockScreen())
                    {
                        using (new TurnoffTrackVersion(wordDoc))
                        {
                            using (new CustomRecord("RecoverSection"))
                            {
                                using (NetOffice.WordApi.Application app = wordDoc.Application)
                                {
                                    Range r = app.Selection.Range;
                                    // Recovery is keyed by mapping id, not by content control,
                                    // since a deleted section's control may no longer exist.
                                    DeletableSectionHelper.RecoverSectionOrTuple(docMapInfo.Mapping.Id, r, true, true);
                                }
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogHelper.LogErrMsg(ex);
                    PRILATO.Common.WordAddin.MessageBoxHelper.Show(ex.Message);
                }
            }
        }

        /// <summary>
        /// Adds one copy of the tuple's paragraphs above it; the tree is not edited here, so the
        /// add handler or a rebuild places the new model.
        /// </summary>
        private void InsertTupleBefore(HeaderModel header)
        {
            if (header.Header is PRILATO.Common.WordAddin.DocumentMap.SectionInfo docMapInfo && docMapInfo.Mapping is PRILATO.Common.XbrlMapping.Tuple tuple)
            {
                try
                {
                    using (new TurnoffTrackVersion(wordDoc))
                    {
                        using (new CustomRecord("DuplicateTuple"))
                        {
                            TupleHelper.DuplicateTupleParas(docMapInfo.ContentControl, DuplicateBlockPosition.Above, 1);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogHelper.LogErrMsg(ex);
                }
            }
        }

        /// <summary>
        /// Same as InsertTupleBefore, but the copy goes below the tuple.
        /// </summary>
        private void InsertTupleAfter(HeaderModel header)
        {
            if (header.Header is PRILATO.Common.WordAddin.DocumentMap.SectionInfo docMapInfo && docMapInfo.Mapping is PRILATO.Common.XbrlMapping.Tuple tuple)
            {
                try
                {
                    using (new TurnoffTrackVersion(wordDoc))
                    {
                        using (new CustomRecord("DuplicateTuple"))
                        {
                            TupleHelper.DuplicateTupleParas(docMapInfo.ContentControl, DuplicateBlockPosition.Below, 1);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogHelper.LogErrMsg(ex);
                }
            }
        }

        /// <summary>
        /// Passes the tuple's type so the helper can delete it in the way that type needs; errors
        /// are only logged.
        /// </summary>
        private void DelTuple(HeaderModel header)
        {
            if (header.Header is PRILATO.Common.WordAddin.DocumentMap.SectionInfo docMapInfo && docMapInfo.Mapping is PRILATO.Common.XbrlMapping.Tuple tuple)
            {
                try
                {
                    using (new TurnoffTrackVersion(wordDoc))
                    {
                        using (new CustomRecord("DelTuple"))
                        {
                            TupleHelper.DeleteTuple(docMapInfo.ContentControl, tuple.Type);
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogHelper.LogErrMsg(ex);
                }
            }
        }

        /// <summary>
        /// Expansion is driven through the view rather than the models' IsExpanded flags.
        /// </summary>
        private void ExpandAll()
        {
            view.ExpandAll(true);
        }

        private void CollaspeAll()
        {
            view.ExpandAll(false);
        }

        /// <summary>
        /// Sets IsExpanded on a subtree of models recursively; a null list is a no-op.
        /// </summary>
        private void SetExpanded(IEnumerable<HeaderModel> headers, bool value)
        {
            if (headers == null) return;
            foreach (HeaderModel h in headers)
            {
                h.IsExpanded = value;
                SetExpanded(h.SubHeaders, value);
            }
        }

        /// <summary>
        /// Setting the same reference does nothing. Otherwise skipNav is held true around the
        /// notification, so selection changes raised by rebinding do not navigate Word.
        /// </summary>
        public ObservableCollection<HeaderModel> Headers
        {
            get
            {
                return this.headers;
            }

            set
            {
                if (this.headers == value) return;
                this.headers = value;
                this.skipNav = true;
                this.RaisePropertyChanged(() => Headers);
                this.skipNav = false;
            }
        }

        /// <summary>
        /// Deleted sections are shown by default.
        /// </summary>
        private bool showDeletedSections = true;

        public bool ShowDeletedSections
        {
            get
            {
                return this.showDeletedSections;
            }

            // A change recomputes visibility for the whole tree straight away.
            set
            {
                if (this.showDeletedSections == value) return;
                this.showDeletedSections = value;
                this.RaisePropertyChanged(() => ShowDeletedSections);
                SwitchDeletedSectionsVisibility();
            }
        }

        private void SwitchDeletedSectionsVisibility()
        {
            SwitchDeletedSectionsVisibility(this.Headers);
        }

        /// <summary>
        /// With ShowDeletedSections on, every header is shown except deleted ones that have
        /// switchable sections; with it off, every deleted header is hidden. Example: a deleted
        /// header with two switchable cases is hidden either way, while one without cases shows
        /// only when the flag is on.
        /// </summary>
        private void SwitchDeletedSectionsVisibility(IEnumerable<HeaderModel> headers)
        {
            if (headers == null) return;
            if (this.ShowDeletedSections)
            {
                foreach (var h in headers)
                {
                    h.Visibility = Visibility.Visible;
                    if (h.IsDeleted && h.SwitchableSections != null && h.SwitchableSections.Count > 0)
                        h.Visibility = Visibility.Collapsed;
                    SwitchDeletedSectionsVisibility(h.SubHeaders);
                }
            }
            else
            {
                foreach (var h in headers)
                {
                    if (h.IsDeleted) h.Visibility = Visibility.Collapsed;
                    else h.Visibility = Visibility.Visible;
                    SwitchDeletedSectionsVisibility(h.SubHeaders);
                }
            }
        }

        public RelayCommand<HeaderModel> DelSectionCommand { get; private set; }

        public RelayCommand<HeaderModel> RecoverSectionCommand { get; private set; }

        public RelayCommand<HeaderModel> InsertTupleBeforeCommand { get; private set; }

        public RelayCommand<HeaderModel> InsertTupleAfterCommand { get; private set; }

        public RelayCommand<HeaderModel> DelTupleCommand { get; private set; }

        public RelayCommand ExpandAllCommand { get; private set; }

        public RelayCommand CollapseAllCommand { get; private set; }

        public RelayCommand RefreshCommand { get; private set; }

        public RelayCommand<HeaderModel> SwitchToCase1Command { get; private set; }

        public RelayCommand<HeaderModel> SwitchToCase2Command { get; private set; }

        public RelayCommand<HeaderModel> SwitchToCase3Command { get; private set; }

        public RelayCommand<HeaderModel> SwitchToCase4Command { get; private set; }

        /// <summary>
        /// The SwitchToCaseN handlers pass entries 0 to 3 of SwitchableSections, so case N needs at
        /// least N entries in the list.
        /// </summary>
        private void SwitchToCase1(HeaderModel header)
        {
            SwitchToCase(header, header.SwitchableSections[0]);
        }

        private void SwitchToCase2(HeaderModel header)
        {
            SwitchToCase(header, header.SwitchableSections[1]);
        }

        private void SwitchToCase3(HeaderModel header)
        {
            SwitchToCase(header, header.SwitchableSections[2]);
        }

        private void SwitchToCase4(HeaderModel header)
        {
            SwitchToCase(header, header.SwitchableSections[3]);
        }

        /// <summary>
        /// Switches the section's control to the chosen alternative with version tracking off, then
        /// does a full rebuild, because the switch replaces document content that the tree mirrors.
        /// Headers without a SectionInfo or a content control are ignored.
        /// </summary>
        private void SwitchToCase(HeaderModel header, HeaderModel.SwitchCase switchTo)
        {
            if (header.Header is PRILATO.Common.WordAddin.DocumentMap.SectionInfo docMapInfo
                        && docMapInfo.ContentControl != null)
            {
                using (new TurnoffTrackVersion(this.wordDoc))
                {
                    SwitchableSectionHelper.Switch(docMapInfo.ContentControl, switchTo.MappingEle);
                }
                this.Refresh(this.wordDoc);
            }
        }

        /// <summary>
        /// Backing field of Headers; it is null until the first full rebuild.
        /// </summary>
        private ObservableCollection<HeaderModel> headers;

        /// <summary>
        /// Set only by the non-Regular branch of the add handler, to hold back extra rebuilds until
        /// the scheduled one finishes.
        /// </summary>
        private bool refreshing = false;
    }
}
