/*
 * Drives Word through NetOffice COM proxies for a report add-in: it opens or creates documents,
 * collects and locks content controls, removes or shows them, exports ranges as HTML, reads and
 * writes custom properties and finds Word's native windows. Content controls are gathered in one
 * of two ways. The COM route walks every story and its linked NextStoryRange chain; the Open XML
 * route reads the document package and sees only the main document part. Lock handling works in
 * pairs: an Unlock method returns the previous LockContents and LockContentControl flags keyed by
 * control ID, and the matching Restore method puts them back and then clears the undo stack.
 * Several calls branch on the Word major version parsed from Application.Version, using window
 * handles from version 15 on and captions or the foreground window before that. Many methods catch
 * COM failures, log them through Logger.LogHelper and return null, false or an empty collection
 * instead of throwing.
 */
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using IxlaLix.ReportSystem.WordAddinCommon;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using HtmlAgilityPack;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using NetOffice.OfficeApi.Tools;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using NetOffice.WordApi.Tools;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Web;
using System.Windows.Forms;
using System.Xml.XPath;
using Application = NetOffice.WordApi.Application;
using Document = NetOffice.WordApi.Document;
using Rng = NetOffice.WordApi.Range;
using Table = NetOffice.WordApi.Table;
using Win32 = PRILATO.Common.Utils.WinAPI;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// word帮助类
    /// </summary>
    class WordHelper0
    {
        /// <summary>
        /// 在word中打开模板文件
        /// </summary>
        /// <param name="wordApp">word application</param>
        /// <param name="fileName">打开的文件名</param>
        /// <param name="hideWin">是否隐藏窗口</param>
        /// <returns>返回word文档对象</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Document OpenWordDocument(Application wordApp, string fileName, bool hideWin)
        {
            // A null or empty path returns null before any application setting is touched, so
            // callers must check the result for null.
            if (string.IsNullOrEmpty(fileName))
                return null;
            // Visible is set straight from hideWin, so passing true makes the Word window visible.
            // The caption is then blanked for the whole application, not just this document.
            wordApp.Visible = hideWin;//显示word界面
            wordApp.Caption = "";
            // Turning off as-you-type spelling and grammar checks changes application-wide
            // Options, so every open document is affected. The Options proxy is disposed right
            // after.
            using (var op = wordApp.Options)
            {
                op.CheckSpellingAsYouType = false;
                op.CheckGrammarAsYouType = false;
            }
            // Documents.Open takes COM variant arguments, hence the cast to object. A missing or
            // unreadable file makes Word throw here, and nothing in this method catches it.
            Document tmp = wordApp.Documents.Open(
              (object)fileName);

            // The new document's active window is switched to print layout. Only the window proxy
            // is released here; the document proxy is returned and belongs to the caller.
            using (var win = tmp.ActiveWindow)
            {
                win.View.Type = WdViewType.wdPrintView;
            }
            return tmp;
        }

        /// <summary>
        /// 根据模板初始化一个文档
        /// </summary>
        /// <param name="wordApp">word application</param>
        /// <param name="templateFileName">模板文件名</param>
        ///<param name="hideWin">是否隐藏窗口</param>
        /// <returns>返回word文档对象</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Document CreateWordDocument(Application wordApp, string templateFileName, bool hideWin)
        {
            // Same guard and application-wide settings as OpenWordDocument; only the way the
            // document is obtained differs.
            if (string.IsNullOrEmpty(templateFileName))
                return null;
            wordApp.Visible = hideWin;//显示word界面
            wordApp.Caption = "";
            using (var op = wordApp.Options)
            {
                op.CheckSpellingAsYouType = false;
                op.CheckGrammarAsYouType = false;
            }
            object templte = templateFileName; // 通过外部指定模板文件路径初始化                
            // Documents.Add with a template path creates a new, unsaved document based on that
            // template, so the template file itself is not opened for editing.
            Document tmp = wordApp.Documents.Add(templte);
            using (var win = tmp.ActiveWindow)
            {
                win.View.Type = WdViewType.wdPrintView;
            }
            return tmp;
        }

        /// <summary>
        /// 列出所有内容控件
        /// </summary>
        /// <param name="wordDocument">word文档</param>
        /// <returns>返回所有的content control</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<ContentControl> GetAllContentControls(Document wordDocument)
        {
            // Walks every story type Word reports, such as main text, headers, footers and text
            // boxes. Within each type it follows NextStoryRange to reach the linked stories of
            // later sections.
            if (null == wordDocument) throw new ArgumentNullException(nameof(wordDocument));
            List<ContentControl> allContentControls = new List<ContentControl>();
            // existHeader records whether Word listed a primary header story at all. If it did
            // not, headers are scanned section by section after the walk.
            bool existHeader = false;
            foreach (Range storyRange in wordDocument.StoryRanges)
            {
                Range storyRangeCC = storyRange;
                if (storyRange.StoryType == WdStoryType.wdPrimaryHeaderStory)
                    existHeader = true;
                do
                {
                    // A story whose ContentControls cannot be read is skipped without logging, and
                    // the loop still moves on to its next linked story.
                    try
                    {
                        foreach (ContentControl c in storyRangeCC.ContentControls)
                        {
                            allContentControls.Add(c);
                        }
                    }
                    catch (Exception)
                    {

                    }
                    // NextStoryRange gives null at the end of a chain, which ends the do-while.
                    // The first story of each type is visited once in every case.
                    storyRangeCC = storyRangeCC.NextStoryRange;
                } while (storyRangeCC != null);
            }
            // The list is not deduplicated; whatever Word enumerates is appended in visiting
            // order.
            if (!existHeader)
            {
                GetCCInHeaders(wordDocument, allContentControls);
            }
            return allContentControls;
        }

        /// <summary>
        /// Fallback used when StoryRanges exposed no primary header story. It visits every header
        /// of every section and appends their controls to ccList in place. Footers are not visited
        /// here, and unlike the story walk a failure here is not caught.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void GetCCInHeaders(Document wordDoc, List<ContentControl> ccList)
        {
            foreach (Section section in wordDoc.Sections)
            {
                foreach (HeaderFooter headerFooter in section.Headers)
                {
                    foreach (ContentControl c in headerFooter.Range.ContentControls)
                    {
                        ccList.Add(c);
                    }
                }
            }
        }

        /// <summary>
        /// 列出所有内容控件放到一个字典中,key为ID值
        /// </summary>
        /// <param name="wordDocument">word文档</param>
        /// <returns>返回包含id和ccobject的字典</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Dictionary<string, ContentControl> GetAllContentControlsDic(Document wordDocument)
        {
            // Same story walk as GetAllContentControls, but the results are keyed by control ID so
            // that callers can look controls up directly.
            using (new ProcessTimer(Logger.LogHelper, nameof(GetAllContentControlsDic), 0))
            {
                Dictionary<string, ContentControl> allContentControlsDict = new Dictionary<string, ContentControl>();

                bool existHeader = false;
                foreach (Range storyRange in wordDocument.StoryRanges)
                {
                    Range storyRangeCC = storyRange;
                    if (storyRange.StoryType == WdStoryType.wdPrimaryHeaderStory)
                        existHeader = true;
                    do
                    {
                        try
                        {
                            foreach (ContentControl c in storyRangeCC.ContentControls)
                            {
                                try
                                {
                                    // Dictionary.Add throws on a repeated ID and the exception is
                                    // swallowed, so the first control seen with a given ID is kept
                                    // and later ones are dropped.
                                    allContentControlsDict.Add(c.ID, c);
                                }
                                catch
                                {
                                }

                            }
                        }
                        catch
                        {

                        }
                        storyRangeCC = storyRangeCC.NextStoryRange;
                    } while (storyRangeCC != null);
                }
                if (!existHeader)
                {
                    // Resolves to the dictionary overload below, which checks ContainsKey instead
                    // of relying on a caught exception.
                    GetCCInHeaders(wordDocument, allContentControlsDict);
                }
                return allContentControlsDict;
            }
        }

        /// <summary>
        /// Header fallback for the dictionary form. An ID already present keeps its existing entry,
        /// so controls found by the story walk are never replaced.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void GetCCInHeaders(Document wordDoc, Dictionary<string, ContentControl> ccDic)
        {
            foreach (Section section in wordDoc.Sections)
            {
                foreach (HeaderFooter headerFooter in section.Headers)
                {
                    foreach (ContentControl c in headerFooter.Range.ContentControls)
                    {
                        if (!ccDic.ContainsKey(c.ID))
                            ccDic.Add(c.ID, c);
                    }
                }
            }
        }

        /// <summary>
        /// 列出内容控件放到一个字典中,key为ID值
        /// </summary>
        /// <param name="range">word range</param>
        /// <returns>返回包含id和ccobject的字典</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Dictionary<string, ContentControl> GetAllContentControlsDic(Range range)
        {
            // Range form: only controls inside the given range, first occurrence per ID kept. A
            // failure while reading the collection returns what was gathered so far, which may be
            // an empty dictionary.
            Dictionary<string, ContentControl> allContentControlsDict = new Dictionary<string, ContentControl>();
            try
            {
                foreach (ContentControl c in range.ContentControls)
                {
                    try
                    {
                        allContentControlsDict.Add(c.ID, c);
                    }
                    catch
                    {
                    }
                }
            }
            catch (Exception)
            {

            }
            return allContentControlsDict;
        }

        /// <summary>
        /// 当前选中区域是否占据至少一行
        /// </summary>
        /// <param name="range">word range</param>
        /// <returns>bool</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsWholeRowSelected(Range range)
        {
            // Answers whether the range covers exactly one table row completely. Any failure
            // outside the inner fallback is logged and reported as false.
            try
            {
                using (var rows = range.Rows)
                using (var cells = range.Cells)
                {
                    // More than one row, or none, rules out a single whole row straight away. So
                    // does a range with no cells.
                    if (rows.Count != 1)
                        return false;
                    if (cells.Count <= 0)
                        return false;
                    try
                    {
                        // Normal case: compare the row's own cell count with the selected cell
                        // count. For example, a four-cell row with four cells selected gives true,
                        // and with three selected gives false.
                        if (rows[1].Cells.Count == cells.Count)
                            return true;
                        return false;
                    }
                    catch
                    {
                        // Rows[1] can throw when the table has vertically merged cells. The
                        // fallback takes the RowIndex of the first selected cell, counts the cells
                        // in the range's first table that share that RowIndex, and compares that
                        // count with the selection.
                        int rowIndex = cells[1].RowIndex;
                        int cellCount = 0;
                        using (var tables = range.Tables)
                        {

                            foreach (Cell cell in tables[1].Range.Cells)
                            {
                                if (cell.RowIndex == rowIndex)
                                    cellCount++;
                            }
                        }
                        if (cellCount == cells.Count)
                            return true;
                        return false;
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogHelper.LogErrMsg(ex);
                return false;
            }
        }

        /// <summary>
        /// 根据ID删除内容控件
        /// </summary>
        /// <param name="contentControl">word content control</param>
        /// <param name="adjustRange">是否复位range的大小</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void HideContentControl(ContentControl contentControl, bool adjustRange = true)
        {
            // Locks on the control and on its nested controls are cleared first, because a locked
            // control cannot be deleted. At the end the control is removed from the document
            // together with one character on each side; it is not just given hidden formatting.
            var dicLockInfo = UnlockContentControl(contentControl);
            using (var storeRange = contentControl.Range)
            {
                if (adjustRange)
                {
                    // Widens storeRange by one character before and two after. storeRange is not
                    // the range deleted further down.
                    AdjustRangeForSwitchCCVisibility(storeRange);
                }             
                {
                    var doc = storeRange.Document;
                    var cc = contentControl;
                    // The report configuration for this document supplies the template file name.
                    // A loaded template whose full path contains that name is used if one exists.
                    DocumentContext dc = DocumentContext.GetContext(doc);
                    Template template = doc.Application.Templates.FirstOrDefault(t => t.FullName.Contains(dc.ReportConfig.WordTemplateFileName));
                    if (template == null)
                    {
                        // If no such template is loaded, the copy in the Template folder next to
                        // the add-in assembly is attached to the document and then read back as
                        // the template.
                        doc.AttachedTemplate = Path.Combine(DllPathHelper.GetDllLocation(), "Template", dc.ReportConfig.WordTemplateFileName);
                        template = doc.AttachedTemplate as Template;
                    }
                    if (template == null)
                    {
                        // Without a template the user is shown a message, and the method returns
                        // before anything is recorded or deleted.
                        System.Windows.Forms.MessageBox.Show("非常奇怪，居然找不到模板，隐藏会有问题，请联系开发人员");
                        return;
                    }
                    BuildingBlock bb = null;
                    try
                    {
                        // The building block is looked up with the control's ID as its name. A
                        // missing entry makes the indexer throw, which leaves bb null.
                        bb = template.BuildingBlockEntries[cc.ID];
                    }
                    catch
                    {
                    }
                    // The deletion is recorded only when a matching building block exists;
                    // otherwise the control is still deleted below, but without a record.
                    if (bb == null)
                    {

                    }
                    else
                    {
                        // Loads the deletion log stored in the document, or starts a new one, and
                        // adds one entry with the control ID, its current text and a local
                        // timestamp to the minute. The log is then written back to the document.
                        DeteleViewInfo dvInfo = DeteleViewInfo.GetCommentInfo(doc);
                        if (dvInfo == null)
                        {
                            dvInfo = new DeteleViewInfo();
                        }
                        DeteleViewInfo.DeteleView dv = new DeteleViewInfo.DeteleView();
                        dv.Id = cc.ID;
                        dv.Content = cc.Range.Text;
                        dv.DateStr = DateTime.Now.ToString("yyyy年M月d日H时m分");
                        dvInfo.DeteleViews.Add(dv);
                        DeteleViewInfo.SaveToDoc(doc, dvInfo);

                        // Places a zero-length bookmark named DelOprInfo_ plus the ID one
                        // character before the control's content. For example, for ID 12345 with
                        // content starting at 100, DelOprInfo_12345 sits at 99.
                        using (Range rng = cc.Range)
                        { 
                            rng.Start--;
                            rng.End = rng.Start;
                            rng.Bookmarks.Add("DelOprInfo_" + cc.ID);
                        }
                    }
                }
                // UpdateView runs before the deletion, while both the control and the new record
                // are still in the document.
                DelesFunc.UpdateView(contentControl.Range.Document);

                // The delete range runs from one character before to one character after the
                // control's content, so 100..120 becomes 99..121. Controls inside that range are
                // unlocked first so that Delete is not blocked.
                using (Range rng2 = contentControl.Range)
                {
                    rng2.Start--;
                    rng2.End++;
                    UnlockRangeControl(rng2);
                    rng2.Delete();
                }
            }

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ShowContentControl(ContentControl contentControl, bool adjustRange = true)
        {
            // Shows the control's text by clearing hidden formatting. The locks are lifted, the
            // range is optionally widened, Font.Hidden is set to 0 (false), and the saved locks
            // are put back.
            var dicLockInfo = UnlockContentControl(contentControl);
            using (var seBackup = contentControl.Range)
            {
                if (adjustRange) AdjustRangeForSwitchCCVisibility(seBackup);

                seBackup.Font.Hidden = 0;
                //restore lock
                RestoreContentControlLock(contentControl, dicLockInfo);
            }
        }

        /// <summary>
        /// 调整range以切换ContentControl的显示或隐藏
        /// </summary>
        /// <param name="range"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void AdjustRangeForSwitchCCVisibility(Range range)
        {
            // Moves the start back one and the end forward two, so a range of 10..20 becomes
            // 9..22. Font changes then also cover the characters just outside the control's
            // content range.
            range.SetRange(range.Start - 1, range.End + 2);
        }

        /// <summary>
        /// 为word content control设置文本，设置之前会解锁，设置完成后会重新锁定
        /// </summary>
        /// <param name="contentControl">word content control</param>
        /// <param name="text">欲设置的字符串</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetContentControlText(ContentControl contentControl, string text)
        {
            // The original LockContents is captured so that the finally block restores it whether
            // or not the text assignment succeeds. LockContentControl is left as it is, since it
            // only blocks deleting the control, not editing its text.
            bool lockContents = contentControl.LockContents;
            try
            {
                contentControl.LockContents = false;
                using (Rng range1 = contentControl.Range)
                {
                    // Assigning Range.Text replaces the control's whole content; an empty string
                    // clears it.
                    range1.Text = text;
                }
            }
            catch (Exception ex)
            {
                try
                {
                    // Failures are logged together with the control ID. If logging itself fails,
                    // for example because the ID cannot be read, that failure is swallowed too.
                    Logger.LogHelper.LogErrMsg(ex, "failed when set content control: the details are {0}", contentControl.ID);
                }
                catch
                { }

            }
            finally
            {
                contentControl.LockContents = lockContents;
            }
        }

        /// <summary>
        /// Records each control's two lock flags by ID and then clears both. The returned
        /// dictionary must be handed to RestoreRangeControlLock for the same range. If two controls
        /// report the same ID, the later one overwrites the earlier entry.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Dictionary<string, ContentControlLockInfo> UnlockRangeControl(Range range)
        {
            Dictionary<string, ContentControlLockInfo> lockInfo = new Dictionary<string, ContentControlLockInfo>();
            foreach (ContentControl c in range.ContentControls)
            {
                lockInfo[c.ID] = new ContentControlLockInfo { LockContents = c.LockContents, LockContentControl = c.LockContentControl };
                c.LockContents = false;
                c.LockContentControl = false;
            }

            return lockInfo;
        }

        /// <summary>
        /// Puts back the flags captured by UnlockRangeControl. Every control now in the range must
        /// have an entry or the indexer throws KeyNotFoundException, so no controls may be added to
        /// the range between the two calls.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RestoreRangeControlLock(Range range, Dictionary<string, ContentControlLockInfo> lockInfo)
        {
            using (var contentControls = range.ContentControls)
            {
                foreach (ContentControl c in contentControls)
                {
                    var info = lockInfo[c.ID];
                    c.LockContents = info.LockContents;
                    c.LockContentControl = info.LockContentControl;
                }
            }
            using (var doc = range.Document)
            {
                // UndoClear empties the document's undo stack. After it, neither these lock
                // changes nor any earlier edits can be undone.
                doc.UndoClear();
            }
        }

        /// <summary>
        /// Locking overload that needs no saved state: every control in the range gets
        /// LockContentControl set to true, and LockContents is left unchanged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RestoreRangeControlLock(Range range)
        {
            using (var contentControls = range.ContentControls)
            {
                foreach (ContentControl c in contentControls)
                {
                    c.LockContentControl = true;
                }
            }
            using (var doc = range.Document)
            {
                doc.UndoClear();
            }
        }

        /// <summary>
        /// Captures and clears the locks of the control itself and of every control inside its
        /// range, keyed by ID. RestoreContentControlLock is the matching call.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Dictionary<string, ContentControlLockInfo> UnlockContentControl(ContentControl contentControl)
        {
            Dictionary<string, ContentControlLockInfo> lockInfo = new Dictionary<string, ContentControlLockInfo>();
            lockInfo[contentControl.ID] = new ContentControlLockInfo { LockContents = contentControl.LockContents, LockContentControl = contentControl.LockContentControl };

            contentControl.LockContents = false;
            contentControl.LockContentControl = false;
            using (var range = contentControl.Range)
            {
                foreach (ContentControl c in range.ContentControls)
                {
                    lockInfo[c.ID] = new ContentControlLockInfo { LockContents = c.LockContents, LockContentControl = c.LockContentControl };

                    c.LockContents = false;
                    c.LockContentControl = false;
                }
            }
            return lockInfo;
        }


        /// <summary>
        /// Restores the outer control first, then each nested control, from the dictionary built by
        /// UnlockContentControl. A nested control with no entry throws KeyNotFoundException. The
        /// undo stack is cleared at the end.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RestoreContentControlLock(ContentControl contentControl, Dictionary<string, ContentControlLockInfo> lockInfo)
        {
            contentControl.LockContents = lockInfo[contentControl.ID].LockContents;
            contentControl.LockContentControl = lockInfo[contentControl.ID].LockContentControl;
            using (var range = contentControl.Range)
            {
                foreach (ContentControl c in range.ContentControls)
                {
                    var info = lockInfo[c.ID];
                    c.LockContents = info.LockContents;
                    c.LockContentControl = info.LockContentControl;
                }
                range.Document.UndoClear();
            }
        }

        /// <summary>
        /// 设置对应ID的word content control为只读属性
        /// </summary>
        /// <param name="range">word range</param>
        /// <param name="value">设置的值</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetLockContentControl(Range range, bool value)
        {
            // Sets only LockContentControl, which keeps a control from being deleted, on every
            // control in the range. The collection is indexed from 1, as COM collections are.
            using (new ProcessTimer(Logger.LogHelper, "SetLockContentControl", 0))
            {
                using (var contentControls = range.ContentControls)
                {
                    for (int i = 1; i <= contentControls.Count; i++)
                    {
                        var cc = contentControls[i];
                        cc.LockContentControl = value;
                    }
                }
                using (var doc = range.Document)
                {
                    doc.UndoClear();
                }
            }


        }

        /// <summary>
        /// Sets the flag on the control itself, then on every control within its range. Undo is
        /// cleared again here after the range overload has already cleared it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetLockContentControl(ContentControl contentControl, bool value)
        {
            contentControl.LockContentControl = value;
            using (var range = contentControl.Range)
            {
                SetLockContentControl(range, value);
                range.Document.UndoClear();
            }
        }

        /// <summary>
        /// Table counterpart of UnlockRangeControl, working on the table's whole range; pair it
        /// with RestoreTableLock.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Dictionary<string, ContentControlLockInfo> UnlockTableControl(Table table)
        {
            Dictionary<string, ContentControlLockInfo> lockInfo = new Dictionary<string, ContentControlLockInfo>();
            using (var range = table.Range)
            {
                foreach (ContentControl c in range.ContentControls)
                {
                    lockInfo[c.ID] = new ContentControlLockInfo { LockContents = c.LockContents, LockContentControl = c.LockContentControl };

                    c.LockContents = false;
                    c.LockContentControl = false;
                }
            }
            return lockInfo;
        }
        /// <summary>
        /// Restores from the dictionary returned by UnlockTableControl. As with the other restore
        /// methods, a control missing from the dictionary throws.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RestoreTableLock(Table table, Dictionary<string, ContentControlLockInfo> lockInfo)
        {
            using (var range = table.Range)
            {
                foreach (ContentControl c in range.ContentControls)
                {
                    var info = lockInfo[c.ID];
                    c.LockContents = info.LockContents;
                    c.LockContentControl = info.LockContentControl;
                }
                range.Document.UndoClear();
            }
        }

        /// <summary>
        /// 根据ID值搜索对应的content control
        /// </summary>
        /// <param name="contentControls">content control集合</param>
        /// <param name="ccId">指定搜索ID</param>
        /// <returns>比配的content control</returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static ContentControl GetContentControlById(List<ContentControl> contentControls, string ccId)
        {
            // Linear scan that returns the first control with an equal ID, or null if none
            // matches. A control whose ID cannot be read is skipped.
            foreach (ContentControl cc in contentControls)
            {
                try
                {
                    if (cc.ID == ccId)
                        return cc;
                }
                catch
                {

                }
            }
            return null;
        }

        /// <summary>
        /// Exports the range as filtered HTML to a temporary file and reads it back. When the range
        /// has comments, their markup is stripped, and by default the whole HTML string is then
        /// HTML-encoded.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetHtmlContent(Range range, bool htmlEncode = true)
        {
            using (new ProcessTimer(Logger.LogHelper,nameof(GetHtmlContent),0))
            {
                var tempFile = Path.GetTempFileName();
                bool needRenaming = false;
                if (range.Comments.Any())
                {
                    needRenaming = true;
                }
                // ExportFragment writes the range alone into the file created by GetTempFileName,
                // overwriting its empty content.
                range.ExportFragment(tempFile, WdSaveFormat.wdFormatFilteredHTML);
                // The exported file is decoded with the GB2312 code page.
                var html = File.ReadAllText(tempFile, Encoding.GetEncoding("GB2312"));
                if (needRenaming)
                {
                    html = RemoveComments(html);
                }
                // With htmlEncode true, markup characters become entities, so <p> turns into
                // &lt;p&gt; and the result is no longer parseable markup.
                if (htmlEncode)
                    html = HttpUtility.HtmlEncode(html);
                try
                {
                    // Removing the temp file is best effort: a failure leaves the file behind but
                    // does not change the returned HTML.
                    File.Delete(tempFile);
                }
                catch
                {
                }
                return html;
            }

        }



        /// <summary>
        /// Parses the exported HTML, removes body's child element named #root, then collects three
        /// kinds of comment-related spans and removes them. It returns the whole modified page.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string RemoveComments(string html)
        {
            HtmlAgilityPack.HtmlDocument htmlDoc = new HtmlAgilityPack.HtmlDocument();
            htmlDoc.LoadHtml(html);
            HtmlNode body = htmlDoc.DocumentNode.Descendants("body").FirstOrDefault();

            HtmlNode word = body.Element("#root");
            word.Remove();
            // XPath 1.0 has no case-insensitive comparison, so translate lowercases the first 11
            // characters of style, which is the length of mso-comment. For example, a style of
            // MSO-COMMENT-CONTINUATION:1 yields mso-comment and matches.
            XPathNavigator rootNode = htmlDoc.CreateNavigator();
            //删除批注开始节点/批注锚定节点/批注结束节点
            XPathNodeIterator ns = rootNode.Select("//span[translate(substring(@style,1,11),'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz') = 'mso-comment']");
            List<HtmlNode> delNodes = new List<HtmlNode>();
            while (ns.MoveNext())
            {
                // For these spans only their first child span is removed, not the outer span.
                // Spans without a child span are left in place.
                HtmlNodeNavigator span = ns.Current.SelectSingleNode("span") as HtmlNodeNavigator;
                if (span != null)
                    delNodes.Add(span.CurrentNode);
            }

            // Spans whose id equals commentanchor in any letter case are removed whole.
            ns = rootNode.Select("//span[translate(@id,'ABCDEFGHIJKLMNOPQRSTUVWXYZ','abcdefghijklmnopqrstuvwxyz') = 'commentanchor']");
            while (ns.MoveNext())
            {
                HtmlNodeNavigator span = ns.Current as HtmlNodeNavigator;
                delNodes.Add(span.CurrentNode);
            }

            // Spans of class MsoCommentReference are matched case-sensitively and removed whole.
            ns = rootNode.Select("//span[@class='MsoCommentReference']");
            while (ns.MoveNext())
            {
                HtmlNodeNavigator span = ns.Current as HtmlNodeNavigator;
                delNodes.Add(span.CurrentNode);
            }
            // Removal waits until all three queries have finished, so the tree does not change
            // while the navigators are still walking it.
            foreach (HtmlNode node in delNodes)
            {
                node.Remove();
            }
            // The document node's InnerHtml is the full page, not just the body.
            return htmlDoc.DocumentNode.InnerHtml;
        }

        /// <summary>
        /// Builds the model from the custom XML part in the XbrlBookmark namespace only when
        /// exactly one such part exists. With none or several, the default-constructed model is
        /// returned.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static XbrlBookmark GetXbrlBookmarkFromCustomXML(Document wordDocument)
        {
            XbrlBookmark model = new XbrlBookmark();
            using (var customXmlParts = wordDocument.CustomXMLParts)
            {
                var docCustomParts = customXmlParts.SelectByNamespace(XbrlBookmark.SchemNamespace);
                if (docCustomParts.Count == 1)
                {
                    foreach (CustomXMLPart item in docCustomParts)
                    {
                        model = new XbrlBookmark(item.XML);
                    }
                }
            }
            return model;
        }

        /// <summary>
        /// Returns null for a null or disposed application, and whenever ActiveDocument throws, as
        /// it does when no document is open.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Document TryGetActiveWordDocument(Application app)
        {
            try
            {
                if (app == null || app.IsDisposed) return null;
                return app.ActiveDocument;
            }
            catch
            {
                return null;
            }
        }


        /// <summary>
        /// Same pattern as TryGetActiveWordDocument, for the active window.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Window TryGetActiveWordWindow(Application app)
        {
            try
            {
                if (app == null || app.IsDisposed) return null;
                return app.ActiveWindow;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// 判断是否后台放映已经打开
        /// </summary>
        /// <param name="app"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsBackStageViewShowing(Application app)
        {
            // True when a child window of class Backstage Workspace exists under the active Word
            // frame. A zero handle from either lookup means it is not showing.
            return TryGetBackStageViewHwnd(app) != IntPtr.Zero;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IntPtr TryGetBackStageViewHwnd(Application app)
        {
            var wordHwnd = GetActiveWordHwnd(app);
            return Win32.FindWindowExW(wordHwnd, IntPtr.Zero, "Backstage Workspace", "");

        }

        /// <summary>
        /// Overload for when the frame handle is already known, skipping the version-dependent
        /// lookup.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IntPtr TryGetBackStageViewHwnd(IntPtr wordHwnd)
        {
            return Win32.FindWindowExW(wordHwnd, IntPtr.Zero, "Backstage Workspace", "");

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IntPtr GetActiveWordHwnd(Application app)
        {
            try
            {
                using (var window = app.ActiveWindow)
                {
                    // The major version comes from Application.Version, so "16.0" gives 16.
                    // InvariantCulture makes the dot parse as a decimal point on every locale.
                    if ((int)double.Parse(app.Version, System.Globalization.CultureInfo.InvariantCulture) >= 15)
                    {
                        try
                        {
                            // From version 15 on, the window's own Hwnd is used; a failure reading
                            // it yields IntPtr.Zero.
                            return (IntPtr)window.Hwnd;
                        }
                        catch
                        {
                            return IntPtr.Zero;
                        }
                    }
                    else
                    {
                        // For older versions the foreground window is accepted only if its title
                        // contains this window's caption and also Microsoft Word or Excel;
                        // otherwise zero is returned.
                        IntPtr hwnd = Win32.GetForegroundWindow();
                        string text = Win32.GetWindowTitle(hwnd);
                        if (text.Contains(window.Caption) && (text.Contains("Microsoft Word") || text.Contains("Excel"))) return hwnd;
                        return IntPtr.Zero;
                    }


                }
            }
            catch
            {
                return IntPtr.Zero;
            }

        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IntPtr GetWordVerticalScrollBarHwnd(IntPtr wordHwnd, string wordCaption)
        {
            // Descends three levels of child windows by class name: XLDESK, then EXCEL7 with the
            // given caption, then the NetUIScrollBar titled Vertical Scroll Bar.
            IntPtr h = Win32.FindWindowExW(wordHwnd, IntPtr.Zero, "XLDESK", "");

            h = Win32.FindWindowExW(h, IntPtr.Zero, "EXCEL7", wordCaption);

            //获得滚动条句柄
            h = Win32.FindWindowExW(h, IntPtr.Zero, "NetUIScrollBar", "Vertical Scroll Bar");

            return h;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IntPtr GetDocHwnd(IntPtr wordHwnd, string wordCaption)
        {
            // Same first two levels as the scroll-bar lookup, ending at the _WwB child titled
            // Microsoft Word Document.
            IntPtr h = Win32.FindWindowExW(wordHwnd, IntPtr.Zero, "XLDESK", "");

            h = Win32.FindWindowExW(h, IntPtr.Zero, "EXCEL7", wordCaption);

            //获得Word文档窗口句柄
            h = Win32.FindWindowExW(h, IntPtr.Zero, "_WwB", "Microsoft Word Document");
            return h;
        }

        /// <summary>
        /// 获取文档副本
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Document DuplicateDocProxy(Document doc)
        {
            // Reading Document through the active window yields a new proxy. Removing it from its
            // parent's child table means disposing the window at the end of the using block does
            // not dispose the document too. The caller owns the returned document and must dispose
            // it.
            try
            {
                using (var win = doc.ActiveWindow)
                {
                    var resDoc = win.Document;
                    ((NetOffice.ICOMObjectTable)resDoc.ParentObject).RemoveChildObject(resDoc);
                    return resDoc;
                }
            }
            catch (Exception ex)
            {
                Logger.LogHelper.LogErrMsg(ex, "error when get 2010 doc copy");
                return null;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SaveCopyAs(Document wordDoc, string fileName)
        {
            // Opens the package stream from OpcHelper as a writable WordprocessingDocument. It
            // then writes that stream's bytes, cast to MemoryStream, in one piece to fileName,
            // which FileMode.Create creates or truncates.
            using (Stream docPackageStream = OpcHelper.GetPackageStreamFromDoc(wordDoc))
            using (WordprocessingDocument documentPackage = WordprocessingDocument.Open(docPackageStream, true))
            using (FileStream fileStream = new FileStream(fileName, FileMode.Create))
            {
                BinaryWriter writer = new BinaryWriter(fileStream);
                writer.Write((docPackageStream as MemoryStream).ToArray());
                fileStream.Close();
            }
        }

        /// <summary>
        /// 删除指定的内容控件，隐藏的内容控件连同内容一起删除
        /// </summary>
        /// <param name="contentControls"></param>
        /// <param name="wordDoc"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DeleteContentControls(List<ContentControl> contentControls, Document wordDoc)
        {

            // Hidden IDs are read once, before any control is removed.
            var hiddenCCs = GetHiddenCCs(wordDoc);

            bool origValue=false;
            try
            {
                // origValue starts as false, so if reading ShowHiddenText fails, the finally block
                // still tries to turn it off.
                origValue = ((Document)wordDoc).ActiveWindow.View.ShowHiddenText;
                // Hidden text stays visible for the whole loop, and the finally block switches it
                // off again only if it was off before.
                if (!origValue)
                {
                    try
                    {
                        ((Document)wordDoc).ActiveWindow.View.ShowHiddenText = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogHelper.LogErrMsg(ex, "failed to active window show hidden text");
                    }
                }
                foreach (ContentControl c in contentControls)
                {
                    try
                    {
                        // Both locks are cleared first because a locked control can be neither
                        // deleted nor emptied.
                        c.LockContentControl = false;
                        c.LockContents = false;
                        Range rng;
                        // A hidden control is deleted together with its content. Nested controls
                        // are unlocked, and the range is widened as
                        // AdjustRangeForSwitchCCVisibility does, so 50..60 becomes 49..62, before
                        // Delete.
                        if (hiddenCCs.Contains(c.ID))
                        {
                            using (rng = c.Range)
                            {
                                UnlockRangeControl(rng);
                                rng.SetRange(rng.Start - 1, rng.End + 2);
                                rng.Delete();
                            }

                        }
                        else
                        {
                            // For a visible control showing placeholder text, that text is
                            // inserted at the start of its range first. Delete(false) then removes
                            // only the control and keeps its content.
                            if (c.ShowingPlaceholderText)
                            {
                                using (rng = c.Range)
                                {
                                    try
                                    {
                                        rng.InsertBefore(rng.Text);
                                    }
                                    catch
                                    {
                                    }
                                }
                            }
                            c.Delete(false);
                        }

                        ((Document)wordDoc).UndoClear();

                    }
                    catch (Exception ex)
                    {
                        // A failure on one control is logged, and the loop continues with the
                        // next.
                        Logger.LogHelper.LogErrMsg(ex);
                    }
                }
            }
            finally
            {
                if (!origValue)
                {
                    try
                    {
                        ((Document)wordDoc).ActiveWindow.View.ShowHiddenText = false;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogHelper.LogErrMsg(ex, "failed to active window show hidden text");
                    }
                }
            }
        }




        /// <summary>
        /// Reads the document package through Open XML and reports every content control in the
        /// main document part whose properties contain Vanish, the hidden-text property. Each
        /// control's w:id value is converted to the ID form used by the COM object model.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<string> GetHiddenCCs(Document wordDoc)
        {
            List<string> result = new List<string>();
            try
            {
                using (new ProcessTimer(Logger.LogHelper, nameof(GetHiddenCCs), 0))
                {
                    using (Stream docPackageStream = OpcHelper.GetPackageStreamFromDoc(wordDoc))
                    using (var wordDocument = WordprocessingDocument.Open(docPackageStream, true))
                    {
                        var content = wordDocument.MainDocumentPart.RootElement;
                        var sdtElements = content.Descendants<SdtElement>();
                        foreach (var sdt in sdtElements)
                        {
                            // Vanish is searched anywhere under the control's properties,
                            // including the run properties stored there.
                            if (sdt.SdtProperties.Descendants<Vanish>().Any())
                            {
                                var sdtId = sdt.Descendants<SdtId>().FirstOrDefault();
                                result.Add(SdtIdHelper.ConvertSdtIdValToCCId(sdtId.Val));
                            }

                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogHelper.LogErrMsg(ex, "判断是否content control是否隐藏时失败");
                try
                {
                    // If the Open XML route fails, a COM walk over all controls is used instead. A
                    // control counts as hidden when Font.Hidden is nonzero, which includes the
                    // mixed value Word reports for partly hidden text.
                    var ccs = GetAllContentControls(wordDoc);
                    foreach (var cc in ccs)
                    {
                        if (cc.Range.Font.Hidden != 0)
                        {
                            result.Add(cc.ID);
                        }
                    }
                }
                catch (Exception ex2)
                {
                    Logger.LogHelper.LogErrMsg(ex2, "判断是否content control是否隐藏时失败");
                }
            }
            return result;
        }

        /// <summary>
        /// 判断是否存在正在修订的内容
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool HasRevisions(Document wordDoc)
        {
            // Checks the document-level Revisions collection first. Only when it is null or empty
            // are all stories and their NextStoryRange chains scanned, returning true at the first
            // story that has revisions.
            if (wordDoc.Revisions == null || (!wordDoc.Revisions.Any()))
            {
                Range storyRangeCC;
                foreach (Range storyRange in wordDoc.StoryRanges)
                {
                    storyRangeCC = storyRange;
                    do
                    {
                        try
                        {
                            // A story that throws is skipped, and the walk continues along its
                            // chain.
                            if (storyRangeCC.Revisions != null && storyRangeCC.Revisions.Any()) return true;
                        }
                        catch (Exception)
                        {

                        }
                        storyRangeCC = storyRangeCC.NextStoryRange;
                    } while (storyRangeCC != null);
                }
                return false;
            }
            return true;
        }


        /// <summary>
        /// 隐藏文档的修订和批注，并记录原有的状态
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="wordVersion"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static RevisionsMarkupInfo HideRevisionsAndComments(Document wordDoc, int wordVersion)
        {
            //记录现有状态
            RevisionsMarkupInfo markupInfo = new RevisionsMarkupInfo();
            //获取批注隐藏状态
            if (wordVersion >= 15)
                markupInfo.Markup = wordDoc.ActiveWindow.View.RevisionsFilter.Markup;
            else if (wordVersion == 12 || wordVersion == 14)
                markupInfo.ShowRevisionsAndComments = wordDoc.ActiveWindow.View.ShowRevisionsAndComments;

            //将批注全部隐藏
            if (markupInfo.Markup != NetOffice.WordApi.Enums.WdRevisionsMarkup.wdRevisionsMarkupNone)
                wordDoc.ActiveWindow.View.RevisionsFilter.Markup = NetOffice.WordApi.Enums.WdRevisionsMarkup.wdRevisionsMarkupNone;
            // Only one setting is recorded, depending on wordVersion: Markup from version 15 on,
            // ShowRevisionsAndComments for 12 and 14, and neither for other values. Each setting
            // is then switched off only if the recorded value shows it was on.
            if (markupInfo.ShowRevisionsAndComments)
                wordDoc.ActiveWindow.View.ShowRevisionsAndComments = false;
            // Pass the returned info unchanged to RestoreRevisionsAndComments to put the view
            // back.
            return markupInfo;


        }

        /// <summary>
        /// 还原之前被隐藏的修订和批注
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="markupInfo"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RestoreRevisionsAndComments(Document wordDoc, RevisionsMarkupInfo markupInfo)
        {
            //还原相关设置
            if (markupInfo.Markup != NetOffice.WordApi.Enums.WdRevisionsMarkup.wdRevisionsMarkupNone)
                wordDoc.ActiveWindow.View.RevisionsFilter.Markup = markupInfo.Markup;
            // Only a non-None Markup and a true ShowRevisionsAndComments are written back, so a
            // setting that was already off is left as it currently stands.
            if (markupInfo.ShowRevisionsAndComments)
                wordDoc.ActiveWindow.View.ShowRevisionsAndComments = markupInfo.ShowRevisionsAndComments;
        }


        /// <summary>
        /// 获取到对应属性的值
        /// </summary>
        /// <param name="propertyName"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string TryGetCustomPropertyValue(NetOffice.WordApi.Document wordDoc, string propertyName)
        {
            // The custom properties object is cast to DocumentProperties. If the cast gives null
            // there is nothing to search, and null is returned.
            using (var document = wordDoc.CustomDocumentProperties as NetOffice.OfficeApi.DocumentProperties)
            {
                if (document != null)
                {
                    foreach (NetOffice.OfficeApi.DocumentProperty property in document)
                    {
                        // Names are compared with ==, so the match is exact and case-sensitive.
                        // The first match's value is returned through ToString.
                        if (property.Name == propertyName)
                        {
                            return property.Value.ToString();
                        }
                    }

                    return null;
                }
                else
                {
                    return null;
                }
            }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void TrySetCustomPropertyValue(NetOffice.WordApi.Document wordDoc, string propertyName, string value)
        {
            // A null or empty value deletes an existing property and does nothing if none exists.
            // Otherwise the first property with that exact name gets the new value, or a new
            // string property, not linked to content, is added.
            using (var document = wordDoc.CustomDocumentProperties as NetOffice.OfficeApi.DocumentProperties)
            {
                if (document != null)
                {
                    foreach (NetOffice.OfficeApi.DocumentProperty property in document)
                    {
                        if (property.Name == propertyName)
                        {
                            if (string.IsNullOrEmpty(value))
                            {
                                property.Delete();
                            }
                            else
                            {
                                property.Value = value;
                            }
                            return;
                        }
                    }
                    if (!string.IsNullOrEmpty(value))
                        document.Add(propertyName, false, NetOffice.OfficeApi.Enums.MsoDocProperties.msoPropertyTypeString, value);
                }
                else
                {
                    // A missing properties collection is only logged, and the value is not stored.
                    Logger.LogHelper.LogErrMsg("ActiveDocument CustomDocumentProperties is null");

                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int GetWordVersion(Document wordDoc)
        {
            using (var wordApp = wordDoc.Application)
            {
                // Parses the major version, so "15.0" gives 15. Unlike GetVersionInt, this throws
                // on an unparseable string.
                return (int)double.Parse(wordApp.Version, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int? GetVersionInt(Application app)
        {
            string version = app.Version;
            // Null or empty version text, or text that double.TryParse cannot read, gives null.
            // Otherwise the fractional part is dropped.
            if (string.IsNullOrEmpty(version)) return null;
            double v;
            if (double.TryParse(version, out v))
            {
                return (int)v;
            }
            return null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string ConvertVersion(int versionInt)
        {
            // Known major versions map to product names, so 14 gives Word 2010. Any other number,
            // such as 17 or 0, gives plain Word.
            if (versionInt == 11) return "Word 7";
            else if (versionInt == 12) return "Word 2007";
            else if (versionInt == 14) return "Word 2010";
            else if (versionInt == 15) return "Word 2013";
            else if (versionInt == 16) return "Word 2016";
            else return "Word";
        }

        /// <summary>
        /// 得到的docTmp是副本视窗
        /// </summary>
        /// <param name="wordApp"></param>
        /// <param name="control"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Document GetHostingDoc(Application wordApp, IRibbonControl control)
        {
            try
            {
                // The ribbon control's Context is read dynamically and must expose Hwnd or
                // Caption. A missing member throws, ends in the catch and returns null.
                dynamic ctx = control.Context;
                //没有考虑一个窗口打开多个文档的情况

                //2013环境
                if ((int)double.Parse(wordApp.Version, System.Globalization.CultureInfo.InvariantCulture) >= 15)
                {
                    // From version 15, the window whose handle equals the context's handle is
                    // found, and its document is returned as a detached proxy through
                    // DuplicateDocProxy.
                    var hwnd = (int)ctx.Hwnd;
                    using (Windows windows = wordApp.Windows)
                        foreach (Window w in windows)
                        {
                            if (w.Hwnd == hwnd)
                            {
                                return DuplicateDocProxy(w.Document);
                            }

                        }
                    return null;
                }
                else
                {
                    // Before 15, documents are matched by comparing each one's active window
                    // caption with the context's caption; the first match wins.
                    using (Documents documents = wordApp.Documents)
                        foreach (Document doc in documents)
                        {
                            if (doc.ActiveWindow.Caption == ctx.Caption)
                                return DuplicateDocProxy(doc);
                        }
                    return null;
                }
            }
            catch (Exception ex)
            {
                Logger.LogHelper.LogErrMsg(ex);
                return null;
            }
        }

        /// <summary>
        /// 获取doc使用的模板
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetTemplateName(NetOffice.WordApi.Document wordDoc)
        {
            // Scans built-in properties for Template, ignoring case. A value that is not a string,
            // or no such property, gives null.
            using (var doc = wordDoc.BuiltInDocumentProperties as NetOffice.OfficeApi.DocumentProperties)
            {
                foreach (NetOffice.OfficeApi.DocumentProperty property in doc)
                {
                    if (string.Equals(property.Name, "Template", StringComparison.OrdinalIgnoreCase)) return property.Value as string;
                }
            }
            return null;

        }
        /// <summary>
        /// 取得当前range的content control,如果没有返回null
        /// </summary>
        /// <param name="range"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static ContentControl TryGetWrappingContentControl(Range range)
        {
            try
            {
                // Word reports whether the range lies inside a content control. If it does,
                // ParentContentControl is returned; if not, null is returned without trying the
                // fallback.
                var val = (bool)range.Information(WdInformation.wdInContentControl);

                if (val)
                {
                    return range.ParentContentControl;
                }
                else
                {
                    return null;

                }
            }
            catch (Exception ex)
            {
                Logger.LogHelper.LogErrMsg(ex);
            }
            // Reached only when the Information call threw. It searches the controls in the
            // range's first paragraph for one whose range holds the start position, ends included,
            // so start 15 and start 20 both match a control spanning 10..20.
            try
            {
                var start = range.Start;
                Range rng = range.Paragraphs[1].Range;
                var list = rng.ContentControls.ToList();
                foreach (var cc in list)
                {
                    if (cc.Range.Start <= start && cc.Range.End >= start)
                    {
                        return cc;
                    }
                }
                return null;
            }
            catch (Exception ex)
            {
                Logger.LogHelper.LogErrMsg(ex);
                return null;
            }
        }

        /// <summary>
        /// 通过OpenXML的方式获取CC Id
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static HashSet<string> GetAllCCIds(Document doc)
        {
            using (new ProcessTimer(Logger.LogHelper, nameof(GetAllCCIds), 0))
            {
                HashSet<string> result = new HashSet<string>();
                // WordOpenXML gives the document as flat XML, which the helper turns into a
                // package stream that Open XML reads read-only. Only SdtId elements in the body
                // are collected, so headers and footers are left out.
                using (Stream docPackageStream = OpcHelper.GetPackageStreamFromRange(doc.WordOpenXML))
                using (var wordDocument = WordprocessingDocument.Open(docPackageStream, false))
                {
                    var body = wordDocument.MainDocumentPart.Document.Body;
                    var sdtIds = body.Descendants<SdtId>();
                    foreach (var sdtId in sdtIds)
                    {
                        var id = SdtIdHelper.ConvertSdtIdValToCCId(sdtId.Val);
                        // Each value is converted to the COM ID form before it is added, and the
                        // set keeps one copy per ID.
                        if (sdtId.Val.HasValue && !result.Contains(id))
                        {
                            result.Add(id);
                        }
                    }
                }
                return result;
            }
        }


        /// <summary>
        /// 获取构建块库中指定docpart,比如权益变动报告书中所有的cc对象
        /// </summary>
        /// <param name="templateFile"></param>
        /// <param name="docPartName"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static HashSet<string> GetCCIdsInDocPart(string templateFile, string docPartName)
        {
            HashSet<string> result = new HashSet<string>();

            try
            {
                // The template is opened read-only, and FileShare.ReadWrite lets it be read while
                // another process, such as Word, holds it open.
                using (FileStream openXmlStream = new FileStream(templateFile, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                {
                    WordprocessingDocument wordDocument = WordprocessingDocument.Open(openXmlStream, false);
                    GlossaryDocumentPart glossaryDocumentPart = wordDocument.MainDocumentPart.GlossaryDocumentPart;
                    // The glossary part holds the building blocks. The first docPart whose name
                    // exactly equals docPartName is used.
                    DocPartName specialDocPart =
                        glossaryDocumentPart.GlossaryDocument.DocParts.Descendants<DocPartName>()
                        .FirstOrDefault(n => (string)n.Val == docPartName);
                    if (specialDocPart != null)
                    {
                        // The name element sits inside the docPart properties, which sit inside
                        // the docPart. Two Parent steps therefore reach the whole building block,
                        // and its SdtId elements are collected.
                        var docPart = specialDocPart.Parent.Parent;
                        var sdtIds = docPart.Descendants<SdtId>();
                        foreach (var sdtId in sdtIds)
                        {
                            var id = SdtIdHelper.ConvertSdtIdValToCCId(sdtId.Val);
                            if (sdtId.Val.HasValue && !result.Contains(id))
                            {
                                result.Add(id);
                            }
                        }
                    }


                }

            }
            catch (Exception ex)
            {
                // Any failure, including a template with no glossary part, is logged and returns
                // the IDs collected so far, which may be an empty set.
                Logger.LogHelper.LogErrMsg(ex);
            }
            return result;
        }

    }


}
