/*
 * Helpers for a Word add-in built on NetOffice. They find Word's native window handles and collect
 * content controls from a document, selection or table row. They also read and write control
 * values, delete controls and rows, and export ranges as HTML. Writes start in SetCellValue, which
 * picks a target from where a control sits in a cell, and go to SetContentControlValue, which
 * unlocks the control, dispatches to a per-type writer and restores the lock. Hidden controls and
 * control subtypes are read from the Open XML package, subtypes through a per-document cache
 * filled in one pass.
 */
using PRILATO.Common.Utils;
using PRILATO.Common.XbrlMapping;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using ICSharpCode.SharpZipLib.Zip;
using HtmlAgilityPack;
using NetOffice;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using NetOffice.WordApi;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using NetOffice.WordApi.Enums;
using System.Xml.Linq;
using System.Xml.XPath;
using Document = NetOffice.WordApi.Document;
using Table = NetOffice.WordApi.Table;
using Shape = NetOffice.WordApi.Shape;
using Section = NetOffice.WordApi.Section;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// All members are static. Many of them catch COM errors, log them and return null, zero, false
    /// or an empty collection instead of throwing. Callers must check results rather than expect
    /// exceptions.
    /// </summary>
    internal static class WordHelper
    {
        /// <summary>
        /// Walks down Word's window tree one class at a time: NetUIHWND, then _WwF, then _WwB. Each
        /// search takes the first child of that class under the handle found at the step before.
        /// The result is whatever the last search returns, which is zero when that child is not
        /// found.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IntPtr GetWordDocWorkingAreaHwnd(IntPtr wordHwnd)
        {
            var handle = WinAPI.FindWindowEx(wordHwnd, IntPtr.Zero,
                    "NetUIHWND", null);
            handle = WinAPI.FindWindowEx(handle, IntPtr.Zero,
                "_WwF", null);
            handle = WinAPI.FindWindowEx(handle, IntPtr.Zero,
                "_WwB", null);
            return handle;
        }

        /// <summary>
        /// Returns the top-level handle of Word's active window, or zero. Any exception, including
        /// one from reading ActiveWindow when no document window is open, yields zero rather than
        /// an error.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IntPtr GetActiveWordHwnd(Application app)
        {
            try
            {
                // Disposing w releases the window proxy. The handle itself is a plain number, so
                // it is still valid after the using block ends.
                using (var w = app.ActiveWindow)
                {
                    // The version string is parsed with the invariant culture, so "15.0" reads as
                    // 15 whatever decimal separator the user's locale uses.
                    if (double.Parse(app.Version, System.Globalization.CultureInfo.InvariantCulture) >= 15)
                    {
                        try
                        {
                            // Window.Hwnd is read only from version 15 on. A throw while reading
                            // it gives zero.
                            return new IntPtr(w.Hwnd);
                        }
                        catch
                        {
                            return new IntPtr(0);
                        }
                    }
                    else
                    {
                        // Before version 15 the foreground window is used instead. It is accepted
                        // only when its title contains the active window's caption and one of the
                        // two Word title suffixes, so a foreground window of another program gives
                        // zero.
                        var fH = WinAPI.GetForegroundWindow();
                        var title = WinAPI.GetWindowTitle(fH);
                        if (title.Contains(w.Caption) && (title.Contains(" - Microsoft Word") || title.Contains(" - Word")))
                            return fH;
                    }

                    return new IntPtr(0);
                }
            }
            catch
            {
                return new IntPtr(0);
            }
        }

        /// <summary>
        /// Follows the same three-level child search as GetWordDocWorkingAreaHwnd, but through a
        /// _WwG child matched by the document caption as window name. It ends at a _WwB child named
        /// NUIPane. The result is zero if any level is missing.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IntPtr GetDocHwnd(IntPtr wordHwnd, string wordCaption)
        {
            var handle = WinAPI.FindWindowExW(wordHwnd, new IntPtr(0),
                    "NetUIHWND", "");
            handle = WinAPI.FindWindowExW(handle, new IntPtr(0),
                "_WwG", wordCaption);
            handle = WinAPI.FindWindowExW(handle, new IntPtr(0),
                "_WwB", "NUIPane");

            return handle;
        }

        /// <summary>
        /// Takes the same NetUIHWND and caption-named _WwG path, then looks for the _WwC child
        /// whose window name equals the literal below. Both class and window name must match, so a
        /// window with a different title leaves zero.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IntPtr GetWordVerticalScrollBarHwnd(IntPtr wordHwnd, string wordCaption)
        {
            var handle = WinAPI.FindWindowExW(wordHwnd, new IntPtr(0),
                     "NetUIHWND", "");
            handle = WinAPI.FindWindowExW(handle, new IntPtr(0),
                "_WwG", wordCaption);
            handle = WinAPI.FindWindowExW(handle, new IntPtr(0),
                    "_WwC", "垂直滚动条");

            return handle;
        }

        /// <summary>
        /// True when the backstage lookup for the active Word window finds a handle. A zero handle
        /// from GetActiveWordHwnd therefore also reads as false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsBackStageViewShowing(Application app)
        {
            return (IntPtr)TryGetBackStageViewHwnd(app) != IntPtr.Zero;
        }


        /// <summary>
        /// Resolves the active Word window first, so a failure there flows through as a search
        /// under a zero parent.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IntPtr TryGetBackStageViewHwnd(Application app)
        {
            var wordHwnd = GetActiveWordHwnd(app);
            return TryGetBackStageViewHwnd(wordHwnd);
        }

        /// <summary>
        /// The backstage view counts as shown when the given Word window has a
        /// NetUIScrollDropShadow child.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IntPtr TryGetBackStageViewHwnd(IntPtr wordHwnd)
        {
            return WinAPI.FindWindowExW(wordHwnd, new IntPtr(0),
                   "NetUIScrollDropShadow", "");
        }

        /// <summary>
        /// Returns null for a null or disposed application, and also when ActiveWindow throws, for
        /// example when no document window is open.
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
        /// Extension method. When the passed application is null or disposed, it falls back to the
        /// add-in's own Application, so callers may pass a stale proxy. It returns null when
        /// ActiveDocument throws.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Document TryGetActiveWordDocument(this Application app)
        {
            try
            {
                if (app == null || app.IsDisposed) app = WordAddinBase.Instance.Application;
                return app.ActiveDocument;
            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Controls.Add takes type, id, parameter, before-position and temporary flag. A null index
        /// passes Type.Missing so the button is appended at the end; otherwise the button goes
        /// before the control at that 1-based position, so index 2 makes it second. The final true
        /// marks the button temporary.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static CommandBarButton AddCommandBarButton(CommandBar commandBar, string tag, string caption, int faceId,
        int? index = null, MsoButtonStyle buttonStyle = MsoButtonStyle.msoButtonIconAndCaption)
        {
            var downIndex = Type.Missing;
            if (index != null)
                downIndex = index.Value;

            var comButton = (CommandBarButton)commandBar.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, downIndex, true);
            comButton.Tag = tag;//此标记可以保证Add-In控件被删除后不会再次出现
            comButton.Caption = caption;
            comButton.FaceId = faceId;
            comButton.Style = buttonStyle;
            comButton.Enabled = true;
            return comButton;
        }

        /// <summary>
        /// The name is passed as the Tag argument of FindControl, so it must equal the tag given in
        /// AddCommandBarButton, not the caption. The search is not recursive, and a control that is
        /// not found is ignored.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RemoveCommandBarButton(CommandBar commandBar, string btnName)
        {
            CommandBarControl toDelBtn = commandBar.FindControl(Type.Missing, Type.Missing, btnName, Type.Missing, false);

            if (toDelBtn != null)
                toDelBtn.Delete();
        }

        /// <summary>
        /// Looks the bar up by name in the application's CommandBars, deletes it and then deletes
        /// each of its controls, ignoring failures on single controls. Any other error, including a
        /// failed lookup, is logged together with the bar name.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DeleteCommandBar(Application app, string commandBarName)
        {
            try
            {
                using (var commondBars = app.CommandBars)
                {
                    var cmdbar = commondBars[commandBarName];
                    if (cmdbar != null)
                    {
                        cmdbar.Delete();
                        foreach (CommandBarControl item in cmdbar.Controls)
                        {
                            try { item.Delete(); }
                            catch { }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogHelper.LogErrMsg(ex, "Failed to delete commandbar [{0}]", commandBarName);
            }
        }


        /// <summary>
        /// Returns the content control that exactly covers the selection if there is one. Otherwise
        /// it returns the first control, in collection order, that lies fully inside the selection,
        /// or null. Example: a selection 10–20 whose parent also spans 10–20 returns that parent;
        /// if the parent spans 5–30, a child spanning 12–15 is returned. Errors are logged and give
        /// null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static ContentControl GetSelectedFirstContentControl(Range selRange)
        {
            try
            {
                // The bounds are captured once, so every candidate is compared against the
                // original selection.
                int start = selRange.Start;
                int end = selRange.End;
                var parentControl = selRange.ParentContentControl;
                if (parentControl != null)
                {
                    if (parentControl.Range.Start == selRange.Start && parentControl.Range.End == selRange.End) return parentControl;
                }


                using (var ccs = selRange.ContentControls)
                {
                    foreach (ContentControl item in ccs)
                    {
                        var r = item.Range;
                        if (r.Start >= start && r.End <= end)
                        {
                            // Moves the returned proxy under selRange, so disposing ccs at the end
                            // of the using block does not release it.
                            ResetParentObject(item, selRange);
                            return item;
                        }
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
        /// Finds the content control to treat as the container of the range. In a table, when the
        /// range starts in the last or the first column, the row's control is preferred unless the
        /// range's own parent lies inside it. Otherwise the direct parent is returned, stepping up
        /// one level when the parent covers the range exactly. Returns null when there is no parent
        /// or when an error occurs, which is logged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static ContentControl GetParentControl(Range range)
        {
            try
            {
                // Table membership and column positions come from Range.Information, which returns
                // object and must be cast to the expected type.
                var inTable = (bool)range.Information(WdInformation.wdWithInTable);
                bool parentExist = false;
                ContentControl parent = null;
                try
                {
                    // Reading ParentContentControl can throw. Such a failure counts as having no
                    // parent.
                    parent = range.ParentContentControl;
                }
                catch { }
                if (parent != null)
                    parentExist = true;
                if (inTable)
                {
                    // ci is the column where the range starts and ri is the table's column count,
                    // so equal values mean the range starts in the last column. Example: in a
                    // three-column row, a range starting in column 3 gives ci = 3 and ri = 3.
                    int ci = (int)range.Information(WdInformation.wdStartOfRangeColumnNumber);
                    int ri = (int)range.Information(WdInformation.wdMaximumNumberOfColumns);
                    if (ci == ri)
                    {
                        var ccs = GetContentControlsInSameRow(range);
                        ContentControl cc = null;
                        if (ccs != null)
                        {
                            foreach (ContentControl c in ccs)
                            {
                                // The first control whose range covers exactly one row is taken as
                                // the control wrapping this row.
                                if (c.Range.Rows.Count == 1)
                                {
                                    cc = c;
                                    break;
                                }
                            }
                        }

                        ContentControl cc2 = null;
                        if (cc != null)
                        {
                            int end = cc.Range.End;
                            // The row control counts only if it ends at or after the range start.
                            if (end >= range.Start) cc2 = cc;
                        }

                        if (cc2 != null && parentExist)
                        {
                            var realPatent = range.ParentContentControl;
                            // A parent nested inside the row control is more specific and wins.
                            // Otherwise the row control is returned, even though it is not the
                            // direct parent.
                            if (realPatent.Range.InRange(cc2.Range)) return realPatent;
                            return cc2;

                        }
                    }
                    else if (ci == 1)//选区部分在cell开始部分
                    {
                        var ccs = GetContentControlsInSameRow(range);
                        ContentControl cc = null;
                        if (ccs != null)
                        {
                            foreach (ContentControl c in ccs)
                            {
                                if (c.Range.Rows.Count == 1)
                                {
                                    cc = c;
                                    break;
                                }
                            }
                        }

                        ContentControl cc2 = null;
                        if (cc != null)
                        {
                            int end = cc.Range.End;
                            if (end >= range.End) cc2 = cc;
                        }

                        if (cc2 != null && parentExist)
                        {
                            if (parent.Range.InRange(cc2.Range)) return parent;
                            return cc2;
                        }
                    }
                }

                if (parentExist)
                {
                    if (parent != null)
                    {
                        // A parent that covers the range exactly is the selected control itself,
                        // so its own parent is used instead. For a top-level control that parent
                        // is null, and the method ends with the final null.
                        if (parent.Range.Start == range.Start && parent.Range.End == range.End) parent = parent.ParentContentControl;
                    }
                    else
                    {
                        if (inTable)
                        {
                            int ci = (int)range.Information(WdInformation.wdEndOfRangeRowNumber);
                            int ri = (int)range.Information(WdInformation.wdMaximumNumberOfRows);
                            if (ci == ri)
                            {
                                var end = range.Tables[1].Range.End;
                                if (range.End > (end - 4) && range.Start < (end - 4))
                                {
                                    range.End = end - 4;
                                    parent = range.ParentContentControl;
                                }
                            }
                        }
                    }

                    if (parent != null) return parent;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Logger.LogHelper.LogErrMsg(ex);
                return null;
            }

            return null;
        }

        /// <summary>
        /// Mirrors the Range overload step by step, reading Information and positions from the
        /// Selection and passing sel.Range to the row search. A change to one overload normally
        /// needs the same change in the other.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static ContentControl GetParentControl(Selection sel)
        {
            try
            {
                var inTable = (bool)sel.Information(WdInformation.wdWithInTable);
                bool parentExist = false;
                ContentControl parent = null;
                try
                {
                    parent = sel.ParentContentControl;
                }
                catch { }
                if (parent != null)
                    parentExist = true;
                if (inTable)
                {
                    int ci = (int)sel.Information(WdInformation.wdStartOfRangeColumnNumber);
                    int ri = (int)sel.Information(WdInformation.wdMaximumNumberOfColumns);
                    // As in the Range overload, a start column equal to the column count means the
                    // selection starts in the last column.
                    if (ci == ri)
                    {
                        var ccs = GetContentControlsInSameRow(sel.Range);
                        ContentControl cc = null;
                        if (ccs != null)
                        {
                            foreach (ContentControl c in ccs)
                            {
                                if (c.Range.Rows.Count == 1)
                                {
                                    cc = c;
                                    break;
                                }
                            }
                        }

                        ContentControl cc2 = null;
                        if (cc != null)
                        {
                            int end = cc.Range.End;
                            if (end >= sel.Start) cc2 = cc;
                        }

                        if (cc2 != null && parentExist)
                        {
                            // The parent is read again from the selection; it is kept when it lies
                            // inside the row control, and otherwise the row control wins.
                            var realPatent = sel.ParentContentControl;
                            if (realPatent.Range.InRange(cc2.Range)) return realPatent;
                            return cc2;

                        }
                    }
                    else if (ci == 1)//选区部分在cell开始部分
                    {
                        var ccs = GetContentControlsInSameRow(sel.Range);
                        ContentControl cc = null;
                        if (ccs != null)
                        {
                            foreach (ContentControl c in ccs)
                            {
                                if (c.Range.Rows.Count == 1)
                                {
                                    cc = c;
                                    break;
                                }
                            }
                        }

                        ContentControl cc2 = null;
                        if (cc != null)
                        {
                            int end = cc.Range.End;
                            // For a selection starting in the first column, the row control must
                            // extend to the selection end.
                            if (end >= sel.End) cc2 = cc;
                        }

                        if (cc2 != null && parentExist)
                        {
                            if (parent.Range.InRange(cc2.Range)) return parent;
                            return cc2;

                        }
                    }
                }



                if (parentExist)
                {
                    if (parent != null)
                    {
                        // A parent that exactly matches the selection is the selected control, so
                        // its own parent, possibly null, is taken.
                        if (parent.Range.Start == sel.Start && parent.Range.End == sel.End) parent = parent.ParentContentControl;
                    }
                    else
                    {
                        if (inTable)
                        {
                            int ci = (int)sel.Information(WdInformation.wdEndOfRangeRowNumber);
                            int ri = (int)sel.Information(WdInformation.wdMaximumNumberOfRows);
                            if (ci == ri)
                            {
                                var end = sel.Tables[1].Range.End;
                                if (sel.End > (end - 4) && sel.Start < (end - 4))
                                {
                                    sel.End = end - 4;
                                    parent = sel.ParentContentControl;
                                }
                            }
                        }
                    }

                    if (parent != null) return parent;
                }
                else
                {
                    return null;
                }
            }
            catch (Exception ex)
            {
                Logger.LogHelper.LogErrMsg(ex);
                return null;
            }

            return null;
        }

        /// <summary>
        /// Returns the content controls of the row that holds the range's first cell, or null when
        /// both ways fail. Direct row access is tried first. If it throws, the table's cells are
        /// scanned for those sharing the first cell's RowIndex, and a range from the first to the
        /// last of them is used. Example: a first cell in row 4 gives a range from that row's first
        /// cell start to its last cell end.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static ContentControls GetContentControlsInSameRow(Range range)
        {
            ContentControls result = null;
            try
            {
                // Rows[1] is the first row the range touches. When Word throws here for the table,
                // control goes to the cell scan.
                result = range.Rows[1].Range.ContentControls;
            }
            catch
            {
                try
                {
                    var cell = range.Cells[1];
                    var cls = new List<Cell>();
                    foreach (Cell item in range.Tables[1].Range.Cells)
                    {
                        if (item.RowIndex == cell.RowIndex) cls.Add(item);
                    }
                    // Cells come in document order, so First and Last bound the row. An empty list
                    // throws in First, which the empty catch turns into a null result.
                    var newrange = range.Document.Range(cls.First().Range.Start, cls.Last().Range.End);
                    result = newrange.ContentControls;
                }
                catch
                {
                }
            }
            return result;
        }

        /// <summary>
        /// 获取文档集合所有第一层Content-Control（关闭焦点文本框中的Content-Control）
        /// </summary>
        /// <param name="wordDocument">Word对象</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<ContentControl> GetAllContentControls(Document wordDocument)
        {
            // Throws ArgumentNullException for a null document rather than failing later on a COM
            // call.
            if (null == wordDocument)
                throw new ArgumentNullException("wordDocument");

            var result = new List<ContentControl>();
            Range nextStoryRange;
            // Set when any story chain starts with the primary header story. Headers are then
            // covered by the story walk, and the separate header scan is skipped.
            bool regionV4 = false;
            // StoryRanges yields only the first story of each type. NextStoryRange links to
            // further stories of that type, such as headers of later sections, and the do-while
            // follows each chain until it reaches null.
            foreach (Range storyRange in wordDocument.StoryRanges)
            {
                nextStoryRange = storyRange;
                if (storyRange.StoryType == WdStoryType.wdPrimaryHeaderStory) regionV4 = true;
                do
                {
                    try
                    {
                        // A failure while reading one story's controls is ignored, so the
                        // remaining stories are still collected.
                        foreach (ContentControl cc in nextStoryRange.ContentControls)
                        {
                            result.Add(cc);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    nextStoryRange = nextStoryRange.NextStoryRange;
                }
                while (nextStoryRange != null);
            }

            if (!regionV4)
            {
                // Without a primary header story in the walk, controls in section headers are
                // gathered directly.
                GetCCInHeaders(wordDocument, result);
            }


            return result;
        }

        /// <summary>
        /// 获取文档集合所有第一层Content-Control（关闭焦点文本框中的Content-Control）
        /// </summary>
        /// <param name="wordDocument">Word对象</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Dictionary<string, ContentControl> GetAllContentControlsDic(Document wordDocument)
        {
            // Performs the same story walk as GetAllContentControls inside a ProcessTimer scope,
            // but keyed by control ID. A duplicate ID makes Add throw, which is swallowed, so the
            // first control seen for each ID is kept.
            using (new ProcessTimer(Logger.LogHelper, "GetAllContentControlsDic", 0))
            {
                var result = new Dictionary<string, ContentControl>();
                bool regionV4 = false;
                Range nextStoryRange;
                foreach (Range storyRange in wordDocument.StoryRanges)
                {
                    nextStoryRange = storyRange;
                    if (storyRange.StoryType == WdStoryType.wdPrimaryHeaderStory) regionV4 = true;
                    do
                    {
                        try
                        {
                            foreach (ContentControl cc in nextStoryRange.ContentControls)
                            {
                                try { result.Add(cc.ID, cc); } catch { }

                            }
                        }
                        catch { }
                        nextStoryRange = nextStoryRange.NextStoryRange;
                    }
                    while (nextStoryRange != null);
                }

                if (!regionV4)
                {
                    // Header controls are added only under IDs not already present.
                    GetCCInHeaders(wordDocument, result);
                }
                return result;
            }
        }

        /// <summary>
        /// Adds the controls from every header of every section to the list. Footers are not
        /// visited.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void GetCCInHeaders(Document wordDoc, List<ContentControl> ccList)
        {
            foreach (Section section in wordDoc.Sections)
            {
                foreach (HeaderFooter hf in section.Headers)//页眉可能存在内部表格的cc
                {
                    foreach (ContentControl cc in hf.Range.ContentControls)
                    {
                        ccList.Add(cc);
                    }
                }
            }
        }

        /// <summary>
        /// Dictionary variant: the key is checked first, so controls already collected from the
        /// story walk are not replaced.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void GetCCInHeaders(Document wordDoc, Dictionary<string, ContentControl> ccDic)
        {
            foreach (Section section in wordDoc.Sections)
            {
                foreach (HeaderFooter hf in section.Headers)//页眉可能存在内部表格的cc
                {
                    foreach (ContentControl cc in hf.Range.ContentControls)
                    {
                        if (!ccDic.ContainsKey(cc.ID))
                            ccDic.Add(cc.ID, cc);
                    }
                }
            }
        }

        /// <summary>
        /// Returns the controls in the range keyed by ID. Duplicate IDs and enumeration failures
        /// are swallowed, so the worst case is an empty dictionary.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Dictionary<string, ContentControl> GetAllContentControlsDic(Range range)
        {
            var result = new Dictionary<string, ContentControl>();

            try
            {
                foreach (ContentControl cc in range.ContentControls)
                {
                    try { result.Add(cc.ID, cc); }
                    catch { }
                }
            }
            catch (Exception)
            {
            }
            return result;
        }

        /// <summary>
        /// Maps Word's version string to a release year, for example "14.0" gives "2010". A
        /// non-null string not in the list falls to the last branch, and a null version stays null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetVersion(Application app)
        {
            string ver = app.Version;
            if (ver != null)
            {
                if (ver == "15.0") return "2013";
                else if (ver == "14.0") return "2010";
                else if (ver == "12.0") return "2007";
                else if (ver == "11.0") return "2003";
                else if (ver == "10.0") return "2002";
                else return "1997";
            }
            else
                return null;
        }


        /// <summary>
        /// Returns the major version as an integer: "16.0" parses to 16.0 and the cast truncates it
        /// to 16. A missing or unparsable version string gives null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int? GetVersionInt(Application app)
        {
            string ver = app.Version;
            if (string.IsNullOrEmpty(ver))
                return null;
            double intVer;
            if (double.TryParse(ver, out intVer))
            {
                return (int)intVer;
            }
            return null;
        }



        /// <summary>
        /// 复制此文档，同时后面将从复制的文档内生成一个副本文档，用于创建副本文档
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Document DuplicateDocProxy(this Document doc)
        {

            // Returns a Document proxy for the same document, taken from its active window and
            // removed from that window's child list. Disposing w at the end of the using block
            // therefore does not release it. If the window cannot be read, the application's
            // documents are searched for one equal to doc, and that proxy is detached the same
            // way. Null is returned when none matches.
            try
            {
                using (var w = doc.ActiveWindow)
                {
                    // w.Document is a proxy created under w, which is why it must be detached
                    // before w is disposed.
                    var cDoc = w.Document;
                    cDoc.ParentObject.RemoveChildObject(cDoc);
                    return cDoc;
                }
            }
            catch (Exception ex)
            {
                try
                {
                    using (var app = doc.Application)
                    {
                        foreach (Document item in app.Documents)
                        {
                            if (item == doc)
                            {
                                item.ParentObject.RemoveChildObject(item);
                                return item;
                            }
                        }
                        return null;
                    }
                }
                catch
                {
                    // Only a failure of the fallback is logged, and it is logged with the first
                    // exception.
                    Logger.LogHelper.LogErrMsg(ex, "未知错误");
                    return null;
                }
            }

        }

        /// <summary>
        /// Delegates to the per-document cache. On a miss for any control, the cache parses the
        /// whole document once.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static ContentControlSubType GetCCSubType(ContentControl cc)
        {
            var doc = cc.Range.Document;
            var tagCache = ContentControlSubTypeCache.GetInstance(doc);
            var result = tagCache.TryGetType(cc);

            return result;
        }

        /// <summary>
        /// Finds the document a ribbon control was invoked from. The ribbon Context is dynamic:
        /// from version 15 it is matched by window handle against every open window, and before
        /// that by comparing each document's active-window caption with the context caption. The
        /// match is returned through DuplicateDocProxy so it outlives the disposed collection.
        /// Null, with the error logged, means nothing matched or a call failed.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Document GetHostingDoc(Application wordApp, IRibbonControl control)
        {
            try
            {

                dynamic context = control.Context;
                if (double.Parse(wordApp.Version, System.Globalization.CultureInfo.InvariantCulture) >= 15)
                {
                    int hwnd = context.Hwnd;
                    using (var ws = wordApp.Windows)
                    {
                        foreach (Window w in ws)
                        {
                            if (w.Hwnd == hwnd)
                            {
                                return WordHelper.DuplicateDocProxy(w.Document);
                            }
                        }
                    }
                }
                else
                {
                    using (var ds = wordApp.Documents)
                    {
                        foreach (Document d in ds)
                        {
                            // The first document whose active window caption equals the context
                            // caption wins.
                            if (d.ActiveWindow.Caption == context.Caption)
                            {
                                return WordHelper.DuplicateDocProxy(d);
                            }

                        }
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
        /// Returns the cell at the 1-based row and column, or null. When Table.Cell throws, every
        /// cell of the table range is scanned for a matching RowIndex and ColumnIndex. The hit is
        /// re-parented to the table, so disposing the cell enumeration does not release it. A
        /// failure of the scan is logged.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Cell GetCell(Table table, int rowIndex, int colIndex)
        {
            Cell cell = null;
            try
            {
                cell = table.Cell(rowIndex, colIndex);
            }
            catch
            {
                try
                {
                    using (table.Range)
                    {
                        foreach (Cell item in table.Range.Cells)
                        {
                            if (item.RowIndex == rowIndex && item.ColumnIndex == colIndex)
                            {
                                cell = item;
                                ResetParentObject(cell, table);
                                break;
                            }
                        }
                    }
                }
                catch (Exception ex)
                {
                    Logger.LogHelper.LogErrMsg(ex);
                }
            }
            return cell;
        }

        /// <summary>
        /// Cell text in Word ends with the end-of-cell marker "\r\a". Trimming both characters from
        /// each end turns "Revenue\r\a" into "Revenue"; paragraph marks between other text stay.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetCellValue(Cell cell)
        {
            var result = cell.Range.Text;
            if (!string.IsNullOrEmpty(result))
                result = result.Trim(new char[] { '\r', '\a' });
            return result;
        }

        /// <summary>
        /// Reads a yes/no answer from a control, or null when it cannot be decided. Dropdown lists
        /// map the shown text back to an entry value and parse it as a bool. Combo boxes compare
        /// the trimmed text with the first and second entries, and check boxes may be paired with
        /// an opposite box. Other control types give null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool? GetCCValueBoolean(ContentControl contentControl)
        {
            if (WdContentControlType.wdContentControlDropdownList == contentControl.Type)//下拉列表
            {
                using (contentControl.Range)
                {
                    // The shown text is compared with each entry's display text, ignoring case,
                    // and the matching entry's Value is what gets parsed. Example: entry text
                    // "Yes" with value "true" gives true. With no match selectValue stays null and
                    // TryParse rejects it.
                    var selectKey = contentControl.Range.Text;
                    string selectValue = null;
                    using (var entries = contentControl.DropdownListEntries)
                    {
                        foreach (ContentControlListEntry item in entries)
                        {
                            if (string.Equals(item.Text, selectKey, StringComparison.OrdinalIgnoreCase))
                            {
                                selectValue = item.Value;
                                break;
                            }
                        }
                    }

                    bool boolValue;
                    if (bool.TryParse(selectValue, out boolValue))
                        return boolValue;
                    return null;
                }
            }
            else if (WdContentControlType.wdContentControlComboBox == contentControl.Type)//CCType-COmboBox
            {
                using (var range = contentControl.Range)
                {
                    var str = range.Text;
                    if (!string.IsNullOrEmpty(str))
                    {
                        using (var entries = contentControl.DropdownListEntries)
                        {
                            try
                            {
                                // Entries are 1-based: the first entry means true and the second
                                // false, so with entries "Yes" then "No" the text " No " trims to
                                // "No" and gives false. A list with fewer than two entries throws;
                                // the error is logged and the method ends with the final null.
                                if (str.Trim() == entries[1].Text)
                                {
                                    return true;
                                }
                                else if (str.Trim() == entries[2].Text)
                                {
                                    return false;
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
                        }
                    }
                    else
                    {
                        return null;
                    }
                }
            }
            else if (WdContentControlType.wdContentControlCheckBox == contentControl.Type)
            {
                // For a pair, the answer comes from the partner. Both boxes unchecked means
                // unanswered and gives null. Otherwise the result is the inverse of the partner's
                // state, so this box unchecked and the partner checked gives false.
                var pairedCheckbox = CheckBoxHandler.GetPairedCheckbox(contentControl);
                if (pairedCheckbox == null)
                {
                    return contentControl.Checked;
                }
                else
                {
                    if (!contentControl.Checked && !pairedCheckbox.Checked) return null;
                    return !pairedCheckbox.Checked;
                }
            }

            return null;
        }

        #region Set CellRange Value

        /// <summary>
        /// Writes text into a table cell while respecting a content control inside it. With no
        /// control, the whole cell text is replaced. With a control, placeholder-tagged and locked
        /// controls are skipped unless the flags say otherwise, and the write target depends on how
        /// the control's range sits against the cell range.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetCellValue(Cell cell, string value, bool skipPlaceholder = true, bool skipLockedCC = true)
        {
            // Null becomes an empty string, so the Text setters below never receive null.
            if (string.IsNullOrEmpty(value)) value = "";
            using (var range = cell.Range)
            {
                // Only the first control in the cell is considered.
                var ccOfCell = range.ContentControls.FirstOrDefault();
                if (ccOfCell == null)
                {
                    range.Text = value;
                }
                else
                {
                    // A tag starting with the name of MappingElementType.Placeholder, ignoring
                    // case, marks a placeholder control, which is left untouched by default.
                    if (skipPlaceholder && ccOfCell.Tag != null && ccOfCell.Tag.StartsWith(MappingElementType.Placeholder.ToString(), StringComparison.OrdinalIgnoreCase))
                        return;

                    if (skipLockedCC && ccOfCell.LockContents) return;

                    var ccRange = ccOfCell.Range;
                    int ccStart = ccRange.Start;
                    int ccEnd = ccRange.End;

                    int cellRangeStart = range.Start;
                    int cellRangeEnd = range.End;
                    // The control starts inside the cell but ends past it, so the text from the
                    // control start to the cell end is replaced. If Word rejects that, the start
                    // moves one character right and the write is retried. Example: cell 50–60 and
                    // control 52–65 give 52–60, then 53–60.
                    if (ccStart > cellRangeStart && ccEnd > cellRangeEnd)
                    {
                        range.SetRange(ccStart, cellRangeEnd);
                        try
                        {
                            range.Text = value;
                        }
                        catch (Exception)
                        {
                            try
                            {
                                range.SetRange(range.Start + 1, range.End);
                                range.Text = value;
                            }
                            catch (Exception)
                            { }
                        }

                    }
                    else if (ccStart > cellRangeStart && ccEnd < cellRangeEnd)
                    {
                        // The control lies strictly inside the cell, so its type-aware writer is
                        // used: dropdowns select an entry and check boxes toggle instead of
                        // receiving raw text.
                        SetContentControlValue(ccOfCell, value);
                    }
                    else if (ccStart > cellRangeStart && ccEnd == cellRangeEnd)
                    {
                        // The control starts inside the cell and ends with it, so only the control
                        // span is replaced. A rejected write is ignored.
                        range.SetRange(ccStart, ccEnd);
                        try
                        {
                            range.Text = value;
                        }
                        catch (Exception)
                        {
                        }
                    }
                    else if (ccStart < cellRangeStart && ccEnd < cellRangeEnd)
                    {
                        // The control starts before the cell and ends inside it, so the text from
                        // the cell start to the control end is replaced, retrying with the last
                        // character excluded. A control whose start equals the cell start matches
                        // none of the four branches, and nothing is written.
                        range.SetRange(cellRangeStart, ccEnd);
                        try
                        {
                            range.Text = value;
                        }
                        catch (Exception)
                        {
                            try
                            {
                                range.SetRange(range.Start, range.End - 1);
                                range.Text = value;
                            }
                            catch (Exception)
                            { }
                        }
                    }
                }
            }
        }
        #endregion



        /// <summary>
        /// Unlocks the control's contents, dispatches on its type and restores the old lock in the
        /// finally block. oldLockValue stays null when reading the lock throws, so the finally
        /// block then leaves the lock as it is. Errors from the writers are logged and not
        /// rethrown.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetContentControlValue(ContentControl contentControl, string value)
        {
            bool? oldLockValue = null;
            try
            {
                oldLockValue = contentControl.LockContents;
                // A control with LockContents set cannot be edited, so the lock is lifted for the
                // duration of the write.
                contentControl.LockContents = false;


                if ((WdContentControlType.wdContentControlText == contentControl.Type))//CCType-Text
                {
                    SetContentControlValue_TextBox(contentControl, value);
                }

                if ((WdContentControlType.wdContentControlRichText == contentControl.Type))//CCType-RichText
                {
                    SetContentControlValue_RichText(contentControl, value);
                }
                else if (WdContentControlType.wdContentControlComboBox == contentControl.Type)//CCType-COmboBox
                {
                    SetContentControlValue_ComboBox(contentControl, value);
                }
                else if (WdContentControlType.wdContentControlDropdownList == contentControl.Type)//下拉列表
                {
                    SetContentControlValue_DropdownList(contentControl, value);
                }
                else if (WdContentControlType.wdContentControlCheckBox == contentControl.Type)
                {
                    SetContentControlValue_CheckBox(contentControl, value);
                }
                else
                {
                    SetContentControlValue_TextBox(contentControl, value);
                }
            }
            catch (Exception ex)
            {
                Logger.LogHelper.LogErrMsg(ex, "xbrl write contentcontrol error");
            }
            finally
            {
                try
                {
                    // Restoring the lock is best-effort; a failure here is swallowed.
                    if (oldLockValue != null) contentControl.LockContents = oldLockValue.Value;
                }
                catch { }
            }
        }

        /// <summary>
        /// CCType-RichText
        /// </summary>
        /// <param name="contentControl"></param>
        /// <param name="value"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void SetContentControlValue_RichText(ContentControl contentControl, string value)
        {
            using (var range = contentControl.Range)
            {
                // A rich text control that contains nested controls is first offered to
                // TrySetOptionsToRichTextBox. If it holds an option set, only the nested check
                // boxes change. Otherwise the nested controls are unlocked and deleted before the
                // content is replaced.
                if (range.ContentControls.Count != 0)
                {
                    if (TrySetOptionsToRichTextBox(contentControl, value))
                    {
                        return;
                    }
                    foreach (ContentControl item in range.ContentControls)
                    {
                        item.LockContentControl = false;
                        item.LockContents = false;
                        item.Delete();
                    }
                }
                try
                {
                    // Setting the content to a single paragraph mark empties the control before
                    // the new value goes in.
                    range.Text = "\r";
                }
                catch (Exception ex)
                {
                    Logger.LogHelper.LogErrMsg(ex, "failed to write rtf contentcontrol id:" + contentControl.ID);
                }
                if (string.IsNullOrEmpty(value)) value = "";
                // HTML values, bare or inside a CDATA opening, are written to a temporary file and
                // inserted with InsertFile so Word turns the markup into formatting. Any other
                // value is set as plain text.
                if (value.StartsWith("<html>") || value.StartsWith("<![CDATA[<html>"))
                {
                    var file = GenerateHtmlFile(value);
                    contentControl.Range.InsertFile(file, Type.Missing, false);
                    // After the insert, the last character of the range's final paragraph is
                    // deleted when it is a paragraph mark, so no empty trailing paragraph remains
                    // in the control.
                    var para = range.Paragraphs[range.Paragraphs.Count];
                    var temprange = para.Range;
                    temprange.SetRange(temprange.End - 1, temprange.End);
                    var str = temprange.Text;
                    if (str == "\r")
                    {
                        temprange.Delete();
                    }
                    // The temporary file is deleted on a best-effort basis; a failed delete is
                    // ignored.
                    if (!string.IsNullOrEmpty(file))
                    {
                        try { System.IO.File.Delete(file); }
                        catch { }
                    }

                }
                else
                {
                    range.Text = value;
                }
            }
        }

        /// <summary>
        /// 当被赋值的控件是选项集合时
        /// </summary>
        /// <param name="contentControl"></param>
        /// <param name="value"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool TrySetOptionsToRichTextBox(ContentControl contentControl, string value)
        {
            // Returns true when the control holds at least one nested control tagged as an option
            // set, even if no box in it could be set. The value is split into chosen options on
            // the ideographic comma and both semicolon forms, so "A;B；C" gives A, B and C. In each
            // option set the first inner control must be a check box.
            var optionsStr = new List<string>();
            if (!string.IsNullOrEmpty(value))
            {
                optionsStr.AddRange(value.Split(new char[] { '、', ';', '；' }));
            }
            bool result = false;
            try
            {
                using (var range = contentControl.Range)
                {
                    foreach (ContentControl item in range.ContentControls)
                    {
                        if (item.Tag == XbrlTags.TAG_OPTIONSET)
                        {
                            result = true;
                            using (var ccs_Rtf = item.Range.ContentControls)
                            {
                                // An option set without inner controls still counts toward the
                                // result but changes nothing.
                                if (ccs_Rtf.Count == 0) { continue; }
                                var checkboxcc = ccs_Rtf[(object)1];
                                if (checkboxcc.Type == WdContentControlType.wdContentControlCheckBox)
                                {

                                    if (ccs_Rtf.Count == 2)
                                    {
                                        // With two inner controls, the second one holds the option
                                        // label, which must match a chosen option as a whole or
                                        // part by part.
                                        var txt = ccs_Rtf[(object)2].Range.Text;
                                        checkboxcc.Checked = IsOptionMatch(txt, optionsStr);
                                    }
                                    else if (ccs_Rtf.Count == 3)
                                    {
                                        var txt = ccs_Rtf[(object)2].Range.Text;
                                        // With three inner controls, the box is checked when any
                                        // chosen option starts with the second control's text, so
                                        // a label "Other" is matched by a chosen "Other: details".
                                        var match = optionsStr.FirstOrDefault(o => o.StartsWith(txt));
                                        if (match != null)
                                        {
                                            checkboxcc.Checked = true;
                                        }
                                        else
                                        {
                                            checkboxcc.Checked = false;
                                        }
                                    }
                                }
                            }

                        }
                    }
                    return result;
                }
            }
            catch (Exception ex)
            {
                // On error, the flag found so far is returned, and boxes set before the failure
                // stay set.
                Logger.LogHelper.LogErrMsg(ex);
                return result;
            }
        }

        /// <summary>
        /// True when the label is one of the chosen options. A label that joins several parts with
        /// the ideographic comma matches only when every part is chosen. Example: label "A、B" with
        /// chosen A, B and C gives true; with only A chosen it gives false.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool IsOptionMatch(string option, List<string> options)
        {
            if (options.Contains(option))
            {
                return true;
            }
            else if (option.Contains("、"))
            {
                var optionArr = option.Split(new char[] { '、' }, StringSplitOptions.RemoveEmptyEntries);
                if (optionArr.All(a => options.Contains(a)))
                {
                    return true;
                }
                return false;
            }
            return false;
        }

        /// <summary>
        /// Writes the value to a fresh temporary file in UTF-8 and returns its path, and the caller
        /// must delete the file. For an empty value it returns null and creates no file.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string GenerateHtmlFile(string bodyStr)
        {
            if (string.IsNullOrEmpty(bodyStr)) return null;

            var filePath = System.IO.Path.GetTempFileName();
            System.IO.File.WriteAllText(filePath, bodyStr, Encoding.GetEncoding("UTF-8"));
            return filePath;
        }


        /// <summary>
        /// CCType-COmboBox
        /// </summary>
        /// <param name="contentControl"></param>
        /// <param name="value"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void SetContentControlValue_ComboBox(ContentControl contentControl, string value)
        {
            // Boolean strings, ignoring case, select the text of entry 1 for true and entry 2 for
            // false, matching how GetCCValueBoolean reads combo boxes back. Any other value, empty
            // included, is typed in as free text.
            if (string.IsNullOrEmpty(value)) value = "";
            if (string.Equals(value, "true", StringComparison.OrdinalIgnoreCase))
            {
                using (var range = contentControl.Range)
                {
                    using (var entries = contentControl.DropdownListEntries)
                    {
                        range.Text = entries[1].Text;
                    }
                }
            }
            else if (string.Equals(value, "false", StringComparison.OrdinalIgnoreCase))
            {
                using (var range = contentControl.Range)
                {
                    using (var entries = contentControl.DropdownListEntries)
                    {
                        range.Text = entries[2].Text;
                    }
                }
            }
            else
            {
                using (var range = contentControl.Range)
                {
                    range.Text = value;
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void SetContentControlValue_DropdownList(ContentControl contentControl, string value)
        {
            // A non-empty value selects the entry whose Value, not its display text, matches
            // ignoring case. With no match, the current selection is left as it was.
            if (!string.IsNullOrEmpty(value))
            {
                using (var entries = contentControl.DropdownListEntries)
                {
                    foreach (ContentControlListEntry item in entries)
                    {
                        if (string.Equals(item.Value, value, StringComparison.OrdinalIgnoreCase))
                        {
                            item.Select();
                            break;
                        }
                    }
                }
            }
            else
            {
                using (var entries = contentControl.DropdownListEntries)
                {
                    using (var devRefs = contentControl.PlaceholderText)
                    {
                        // For an empty value, the first entry is selected when its text equals the
                        // placeholder text. Otherwise a temporary entry holding the placeholder
                        // text, or "false" when there is none, is appended, selected and deleted
                        // again, so the entry list ends as it began.
                        if (devRefs != null && devRefs.Value == entries[1].Text)//占位符
                            entries[1].Select();
                        else
                        {
                            if (devRefs != null)
                                entries.Add(devRefs.Value);
                            else
                                entries.Add("false");
                            entries.Last().Select();
                            entries.Last().Delete();
                        }
                    }
                }
            }
        }

        /// <summary>
        /// CCType-Text
        /// </summary>
        /// <param name="contentControl"></param>
        /// <param name="value"></param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void SetContentControlValue_TextBox(ContentControl contentControl, string value)
        {
            // Null or empty becomes an empty string, and the whole control content is replaced
            // with the value.
            if (string.IsNullOrEmpty(value)) value = "";
            using (var range = contentControl.Range)
            {
                range.Text = value;
            }
        }

        /// <summary>
        /// CCType-CheckBox
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void SetContentControlValue_CheckBox(ContentControl contentControl, string value)
        {
            // Sets a check box and its optional partner to opposite states and writes both states
            // to their mapped XML nodes. Mappings are removed before Checked changes and
            // re-created in the finally block. A value that does not parse as bool unchecks both
            // boxes. Example: "True" checks this box, unchecks the partner, and writes "true" and
            // "false" to the two nodes.
            if (string.IsNullOrEmpty(value)) value = "";
            var mapping = contentControl.XMLMapping;
            CustomXMLNode nameNode = null;
            CustomXMLPart nodeParentChild = null;
            //根据contentcontrol自己的xbrl节点改变相应的值
            if (mapping.IsMapped)
            {
                nameNode = mapping.CustomXMLNode;
                nodeParentChild = mapping.CustomXMLPart;
                // The node and its part are kept before the mapping is deleted, so the mapping can
                // be re-created after the state change.
                mapping.Delete();
            }

            //根据与之配对的选项，改变xbrl节点，相应的值
            var pairedCheckbox = CheckBoxHandler.GetPairedCheckbox(contentControl);
            CustomXMLNode pairedNameNode = null;
            XMLMapping pairedMapping = null;
            if (pairedCheckbox != null)
            {
                pairedMapping = pairedCheckbox.XMLMapping;
                if (pairedMapping.IsMapped)
                {
                    pairedNameNode = pairedMapping.CustomXMLNode;
                    // The partner's part is used when this box was not mapped, so both re-mappings
                    // share one part.
                    if (nodeParentChild == null) nodeParentChild = pairedMapping.CustomXMLPart;
                    pairedMapping.Delete();
                }
            }



            try
            {
                bool boolV;
                // bool.TryParse ignores case, so "TRUE" and "true" both check this box.
                if (bool.TryParse(value, out boolV))
                {
                    contentControl.Checked = boolV;
                    if (pairedCheckbox != null)
                        pairedCheckbox.Checked = !boolV;

                }
                else
                {
                    contentControl.Checked = false;
                    if (pairedCheckbox != null)
                        pairedCheckbox.Checked = false;
                }
            }
            finally
            {
                // The prefix mapping for SetMapping is built from the prefix that the part's
                // namespace manager returns for the xbrli namespace. Without a part it is null.
                string eleXPath = nodeParentChild == null ? null : string.Format("/*[{0}:{1}]",
                                    nodeParentChild.NamespaceManager.LookupPrefix(XbrlConst.xbrli),
                                    XbrlConst.xbrli);
                // CheckBoxHandler.SkipEventHandle is raised while nodes and mappings are written,
                // and the inner finally resets it even if a write throws.
                CheckBoxHandler.SkipEventHandle = true;

                try
                {
                    if (nameNode != null)
                    {
                        // The boolean is lowered, so the node holds "true" or "false" rather than
                        // .NET's "True" or "False".
                        nameNode.NodeValue = contentControl.Checked.ToString().ToLower();
                        mapping.SetMapping(nameNode.XPath, eleXPath, nodeParentChild);
                    }
                    if (pairedNameNode != null)
                    {
                        pairedNameNode.NodeValue = pairedCheckbox.Checked.ToString().ToLower();
                        pairedMapping.SetMapping(pairedNameNode.XPath, eleXPath, nodeParentChild);
                    }
                }
                finally
                {
                    CheckBoxHandler.SkipEventHandle = false;
                }
            }
        }



        /// <summary>
        /// Every control in the range is unlocked first, because a control with LockContentControl
        /// or LockContents set blocks deleting the range that holds it.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DeleteRange(Range range)
        {
            using (var ccs = range.ContentControls)
            {
                foreach (ContentControl cc in ccs)
                {
                    cc.LockContentControl = false;
                    cc.LockContents = false;
                }

                range.Delete();
            }
        }
        /// <summary>
        /// Unlocks the controls in the row's range the same way DeleteRange does, then deletes the
        /// row.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DeleteRow(Row row)
        {
            using (var ccs = row.Range.ContentControls)
            {
                foreach (ContentControl cc in ccs)
                {
                    cc.LockContentControl = false;
                    cc.LockContents = false;
                }

                row.Delete();
            }
        }


        /// <summary>
        /// Unlocks the control itself, the controls in its range, and the controls inside text
        /// frames of shapes anchored in its range. It then deletes the control together with its
        /// contents.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DeleteContentControl(ContentControl contentControl)
        {

            contentControl.LockContents = false;
            contentControl.LockContentControl = false;
            using (var cr = contentControl.Range)
            {
                foreach (Shape shape in cr.ShapeRange)
                {
                    foreach (ContentControl item in shape.TextFrame.TextRange.ContentControls)
                    {
                        item.LockContentControl = false;
                        item.LockContents = false;
                    }
                }

                foreach (ContentControl item in contentControl.Range.ContentControls)
                {
                    item.LockContentControl = false;
                    item.LockContents = false;
                }
            }
            contentControl.Delete(true);
        }

        /// <summary>
        /// Removes the given controls while hidden text is shown. The view setting is restored in
        /// the finally block, and only if it was off before. Controls listed by GetHiddenCCs are
        /// removed with their content and surrounding characters; others are removed with
        /// Delete(false), which keeps their content. A failure on one control is logged and the
        /// rest continue.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DeleteContentControls(List<ContentControl> contentControls, Document wordDoc)
        {
            // The hidden IDs are read once, before any control is deleted.
            var vanishCCIDs = GetHiddenCCs(wordDoc);
            var oldShowState = false;
            try
            {
                oldShowState = wordDoc.ActiveWindow.View.ShowHiddenText;
                if (!oldShowState)
                {
                    try
                    {
                        wordDoc.ActiveWindow.View.ShowHiddenText = true;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogHelper.LogErrMsg(ex, "切换隐藏文字显示失败");
                    }

                }

                foreach (ContentControl item in contentControls)
                {
                    try
                    {
                        item.LockContentControl = false;
                        item.LockContents = false;
                        // Matching is by control ID string, as produced by GetHiddenCCs.
                        if (vanishCCIDs.Contains(item.ID))
                        {
                            using (var range = item.Range)
                            {
                                UnlockRangeControl(range);
                                // The span is widened by one character before the content and two
                                // after it, then deleted as a whole. Example: a content range
                                // 100–120 becomes 99–122.
                                range.SetRange(range.Start - 1, range.End + 2);
                                range.Delete();
                            }
                        }
                        else
                        {
                            if (item.ShowingPlaceholderText)//占位文本不能直接删除，需先插入文本后删除
                            {
                                using (var rg = item.Range)
                                {
                                    // The range text is inserted before the range. A failed insert
                                    // is ignored, and Delete(false) still runs.
                                    try { rg.InsertBefore(rg.Text); }
                                    catch { }
                                }
                            }
                            item.Delete(false);
                        }

                    }
                    catch (Exception ex)
                    {
                        Logger.LogHelper.LogErrMsg(ex);
                    }
                }
            }
            finally
            {
                // The setting is switched back only if this method turned it on.
                if (!oldShowState)
                {
                    try
                    {
                        wordDoc.ActiveWindow.View.ShowHiddenText = false;
                    }
                    catch (Exception ex)
                    {
                        Logger.LogHelper.LogErrMsg(ex, "切换隐藏文字显示失败");
                    }
                }
            }
        }

        /// <summary>
        /// Returns the IDs of content controls whose own properties carry the vanish mark. The main
        /// document part is read with the Open XML SDK, and only body controls are seen there. If
        /// that read fails, every control from GetAllContentControls is checked through the object
        /// model instead.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<string> GetHiddenCCs(Document wordDoc)
        {
            var result = new List<string>();

            try
            {
                using (new ProcessTimer(Logger.LogHelper, "获取隐藏cc", 0))
                {
                    using (var stream = OpcHelper.GetPackageStreamFromDoc(wordDoc))
                    {
                        using (var doc = WordprocessingDocument.Open(stream, true))
                        {
                            var sdtElements = doc.MainDocumentPart.RootElement.Descendants<SdtElement>();
                            foreach (var item in sdtElements)
                            {
                                // Only a Vanish element inside the sdt's properties counts, not
                                // hidden runs in its content.
                                if (item.SdtProperties.Descendants<Vanish>().Any())
                                {
                                    var sdtId = item.Descendants<SdtId>().FirstOrDefault();
                                    // The Open XML sdt ID is turned into the string ID that the
                                    // object model reports.
                                    result.Add(SdtIdHelper.ConvertSdtIdValToCCId((int)sdtId.Val));
                                }
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.LogHelper.LogErrMsg(ex, "通过Open XML Sdk获取隐藏content control失败");
                try
                {
                    var ccs = GetAllContentControls(wordDoc);
                    foreach (ContentControl item in ccs)
                    {
                        // Font.Hidden is -1 when the whole range is hidden and 9999999 when it is
                        // mixed. Any non-zero value counts, so partly hidden controls are
                        // included.
                        if (item.Range.Font.Hidden != 0)//代表该cc已经被隐藏
                        {
                            result.Add(item.ID);
                        }
                    }
                }
                catch (Exception eox)
                {
                    Logger.LogHelper.LogErrMsg(eox, "枚举获取隐藏content control失败");
                }
            }

            return result;
        }

        /// <summary>
        /// Clears both locks on every control in the range, so the range can be edited or deleted.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void UnlockRangeControl(Range range)
        {
            foreach (ContentControl item in range.ContentControls)
            {
                item.LockContents = false;
                item.LockContentControl = false;
            }
        }

        /// <summary>
        /// Looks up a building block by name in the document's attached template. When templatePath
        /// is given and differs, ignoring case, from the current template path, that template is
        /// attached first, which changes the document itself. A missing entry or a lookup error is
        /// logged and gives null. A document without an attached Template also gives null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static BuildingBlock GetBuildingBlock(Document wordDoc, string name, string templatePath = null)
        {
            var attchedTemplate = wordDoc.AttachedTemplate as Template;
            BuildingBlock result = null;
            if (attchedTemplate != null)
            {
                if (!string.IsNullOrEmpty(templatePath))
                {
                    Logger.LogHelper.LogDebugMsg("当前模板：{0},更新模板为{1}", attchedTemplate.FullName, templatePath);

                    var currentTmpPath = attchedTemplate.FullName;
                    if (!string.Equals(currentTmpPath, templatePath, StringComparison.OrdinalIgnoreCase))
                    {
                        wordDoc.AttachedTemplate = templatePath;
                        attchedTemplate = wordDoc.AttachedTemplate as Template;
                        Logger.LogHelper.LogDebugMsg("当前模板：{0},更新模板为{1}", attchedTemplate.FullName, templatePath);
                    }
                }
                // A name not found in BuildingBlockEntries throws, which is logged and leaves
                // result null.
                try { result = attchedTemplate.BuildingBlockEntries[name]; }
                catch (Exception ex)
                {
                    Logger.LogHelper.LogErrMsg(ex, "从当前文档模板“{0}”获取Building Block 出错", name);
                }
            }
            else
            {
                Logger.LogHelper.LogErrMsg("文档{0}无附加模板，无法获取Building Block", wordDoc.Path);
            }

            return result;
        }

        /// <summary>
        /// NetOffice disposes child proxies together with their parent. Moving obj from its old
        /// parent's child list to newParent ties its lifetime to newParent instead.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ResetParentObject(this COMObject obj, COMObject newParent)
        {
            if (obj.ParentObject != null)
                obj.ParentObject.RemoveChildObject(obj);
            obj.ParentObject = newParent;
            newParent.AddChildObject(obj);
        }

        /// <summary>
        /// Exports the range as filtered HTML through a temporary file, reads it back as UTF-8 and
        /// deletes the file on a best-effort basis. Comment markup is stripped only when the range
        /// has comments.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetHtmlContent(Range range, bool htmlEncode = true)
        {
            using (new ProcessTimer(Logger.LogHelper, "准备附注内容", 0))
            {
                var filePath = System.IO.Path.GetTempFileName();
                bool commentExist = false;
                if (range.Comments.Any())
                {
                    commentExist = true;
                }
                // ExportFragment writes only this range, not the whole document.
                range.ExportFragment(filePath, WdSaveFormat.wdFormatFilteredHTML);
                var html = System.IO.File.ReadAllText(filePath, Encoding.GetEncoding("UTF-8"));

                if (commentExist)
                {
                    html = RemoveComments(html);
                }
                // HtmlEncode turns the markup into text, e.g. "<p>" becomes "&lt;p&gt;".
                if (htmlEncode)
                    html = System.Web.HttpUtility.HtmlEncode(html);
                try
                {
                    System.IO.File.Delete(filePath);
                }
                catch { }
                return html;
            }
        }

        /// <summary>
        /// Removes Word comment markup from exported HTML. It deletes the style element directly
        /// under body, any element with an attribute containing "#_msocom_", named anchors inside
        /// MsoCommentReference spans, and divs whose id starts with "msocom_". Nodes are collected
        /// while the XPath iterators run and removed afterwards, so the tree does not change during
        /// iteration.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string RemoveComments(string html)
        {
            var htmlDocument = new HtmlDocument();
            htmlDocument.LoadHtml(html);

            var bodyNode = htmlDocument.DocumentNode.Descendants("body").FirstOrDefault();
            // A body element with a style child is required: when either is missing, the member
            // access throws NullReferenceException.
            var styleNode = bodyNode.Element("style");
            styleNode.Remove();


            var doc = htmlDocument.CreateNavigator();
            var nh = doc.Select("//@*[contains(., '#_msocom_')]");

            var toDeletes = new List<HtmlAgilityPack.HtmlNode>();


            while (nh.MoveNext())
            {
                // The XPath match is an attribute, so its parent element, the one carrying the
                // link, is what gets removed.
                var h = nh.Current.SelectSingleNode("parent::node()") as HtmlNodeNavigator;
                toDeletes.Add(h.CurrentNode);
            }
            var nErr = doc.Select("//span[contains(@class, 'MsoCommentReference')]/a[@name]");
            while (nErr.MoveNext())
            {
                var h = nErr.Current as HtmlNodeNavigator;
                toDeletes.Add(h.CurrentNode);
            }
            var errAttchs = doc.Select("//div[starts-with(@id, 'msocom_')]");
            while (errAttchs.MoveNext())
            {
                var h = errAttchs.Current as HtmlNodeNavigator;
                toDeletes.Add(h.CurrentNode);
            }
            foreach (var item in toDeletes)
            {
                item.Remove();
            }

            // The inner HTML of the document node is the full page without the removed nodes.
            return htmlDocument.DocumentNode.InnerHtml;
        }

        /// <summary>
        /// True when the document-level Revisions collection has any entry. When it is null or
        /// empty, every story chain is checked too, following NextStoryRange as in
        /// GetAllContentControls. Any story with revisions returns true, and errors on single
        /// stories are ignored.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool HasRevisions(Document wordDoc)
        {
            if (wordDoc.Revisions == null || !wordDoc.Revisions.Any())
            {
                foreach (Range storyRange in wordDoc.StoryRanges)
                {
                    var nextStoryRange = storyRange;
                    do
                    {
                        try
                        {
                            if ((nextStoryRange.Revisions != null) && nextStoryRange.Revisions.Any()) return true;//retrieve a nul object if the word version is below 2007
                        }
                        catch (Exception)
                        {
                        }
                        nextStoryRange = nextStoryRange.NextStoryRange;
                    }
                    while (nextStoryRange != null);
                }
                return false;
            }
            return true;
        }

        /// <summary>
        /// Scans the built-in document properties for one named "TemplateName", ignoring case. Its
        /// value is returned when it is a string; otherwise, or when no property matches, the
        /// result is null.
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetTemplateName(Document wordDoc)
        {
            using (var p = wordDoc.BuiltInDocumentProperties as DocumentProperties)
            {
                foreach (DocumentProperty item in p)
                {
                    if (string.Equals(item.Name, "TemplateName", StringComparison.OrdinalIgnoreCase))
                        return item.Value as string;
                }
            }
            return null;
        }

        /// <summary>
        /// Caches content control subtypes per document, keyed by control ID. DocumentTags keeps
        /// one instance per document. A miss on any ID triggers a parse of the document's
        /// WordOpenXML that records every control in it, so later lookups for other controls hit
        /// the map.
        /// </summary>
        public class ContentControlSubTypeCache
        {
            /// <summary>
            /// Maps control ID to subtype. It is filled in bulk by GetCCSubType and written again
            /// by TryGetType.
            /// </summary>
            private Dictionary<string, ContentControlSubType> cache;
            /// <summary>
            /// Holds a detached proxy of the owning document, obtained through DuplicateDocProxy.
            /// </summary>
            private Document doc;

            /// <summary>
            /// Returns the instance stored for doc, creating and storing one on first use, so later
            /// calls for the same document share one map.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public static ContentControlSubTypeCache GetInstance(Document doc)
            {
                var cache = DocumentTags<ContentControlSubTypeCache>.Get(doc);
                if (cache == null)
                {
                    cache = new ContentControlSubTypeCache(doc);
                    DocumentTags<ContentControlSubTypeCache>.Set(doc, cache);
                }
                return cache;
            }


            /// <summary>
            /// Keeps a detached proxy of the document, so disposing the caller's proxy tree does
            /// not release it.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public ContentControlSubTypeCache(Document doc)
            {
                cache = new Dictionary<string, ContentControlSubType>();
                this.doc = WordHelper.DuplicateDocProxy(doc);
            }

            /// <summary>
            /// A cache hit returns at once. A miss runs the full parse, and the result is stored
            /// again under the control's ID.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            public ContentControlSubType TryGetType(ContentControl cc)
            {
                ContentControlSubType result;
                if (cache.TryGetValue(cc.ID, out result))
                {
                    return result;
                }

                result = GetCCSubType(cc);
                cache[cc.ID] = result;
                return result;
            }

            /// <summary>
            /// Parses the whole document, not just cc's range, and records a subtype for every sdt
            /// ID found, then returns the entry for cc's ID.
            /// </summary>
            [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
            private ContentControlSubType GetCCSubType(ContentControl cc)
            {
                using (new ProcessTimer(Logger.LogHelper, "获取Content Control 子类型", 0))
                {
                    using (var range = cc.Range)
                    {
                        // The Document's WordOpenXML is the whole package as flat XML, so every
                        // control in the body is seen in one parse.
                        var wordOpenXml = range.Document.WordOpenXML;
                        using (var stream = OpcHelper.GetPackageStreamFromRange(wordOpenXml))
                        {
                            using (var doc = WordprocessingDocument.Open(stream, false))
                            {
                                var sdtIds = doc.MainDocumentPart.Document.Descendants<SdtId>();
                                foreach (var element in sdtIds)
                                {
                                    var sdtParent = element.Parent;
                                    // Walks up from the SdtId to the nearest sdt element, which is
                                    // the control that owns this ID.
                                    while (sdtParent != null)
                                    {
                                        if (sdtParent is SdtElement)
                                        {
                                            break;
                                        }
                                        sdtParent = sdtParent.Parent;
                                    }

                                    var ccId = SdtIdHelper.ConvertSdtIdValToCCId((int)element.Val);

                                    // A row-level sdt maps to RichTextTableRow, cell-level to
                                    // RichTextTableCell and block-level to RichTextParagraphs;
                                    // anything else, such as run-level, maps to Other. Example: a
                                    // control wrapping whole paragraphs is an SdtBlock and maps to
                                    // RichTextParagraphs.
                                    ContentControlSubType subType = ContentControlSubType.Other;
                                    if (sdtParent != null)
                                    {
                                        if (sdtParent is SdtRow)
                                        {
                                            subType = ContentControlSubType.RichTextTableRow;
                                        }
                                        else if (sdtParent is SdtCell)
                                        {
                                            subType = ContentControlSubType.RichTextTableCell;
                                        }
                                        else if (sdtParent is SdtBlock)
                                        {
                                            subType = ContentControlSubType.RichTextParagraphs;
                                        }
                                        else
                                            subType = ContentControlSubType.Other;
                                    }
                                    // Later IDs overwrite earlier entries, so an ID seen again in
                                    // the parse takes the last subtype found.
                                    cache[ccId] = subType;
                                }
                            }

                            return cache[cc.ID];
                        }
                    }
                }
            }
        }
    }
}
