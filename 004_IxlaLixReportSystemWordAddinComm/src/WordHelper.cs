/*
 * Drives Word through NetOffice for a report add-in: it opens or creates documents, gathers
 * content controls from every story, hides, shows or deletes them, and reads parts of the
 * document's Open XML package. The lock helpers come in pairs. An Unlock* call records each
 * control's LockContents and LockContentControl flags in a dictionary keyed by control ID, and the
 * matching Restore* call reads that dictionary back, so the same IDs must still be in the range
 * between the two calls. Several steps read the package through OpcHelper instead of the object
 * model: finding hidden controls, listing control IDs, saving a copy and scanning a template's doc
 * parts. The rest covers command bar buttons, window handles found with FindWindowExW, revision
 * markup view state, custom document properties and parsing the Word version string.
 */
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Windows.Forms;
using NetOffice.WordApi;
using NetOffice.OfficeApi;
using NetOffice.OfficeApi.Enums;
using System.Xml.XPath;
using System.Web;
using HtmlAgilityPack;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using System.Linq;
using System.Text;
using System.IO;
using Office = NetOffice.OfficeApi;
using Word = NetOffice.WordApi;
using Document = NetOffice.WordApi.Document;
using Table = NetOffice.WordApi.Table;
using NetOffice.WordApi.Enums;
using IxlaLix.ReportSystem.Common;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public partial class WordHelper
    {
        /// <summary>
        /// 传入文件名，返回对应的WORD文档
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Word.Document OpenWordDocument(Word.Application wordApp, string fileName, bool hideWin)
        {
            // A null or empty name returns null before the application is touched, so callers must
            // handle a null document, unlike GetAllContentControls, which throws on a null
            // argument.
            if (string.IsNullOrEmpty(fileName))
            {
                return null;
            }

            // Visible is set straight from hideWin, so passing true makes the Word window visible
            // and false hides it.
            wordApp.Visible = hideWin;
            wordApp.Caption = "";
            // These options apply to the whole Word application, not only to this document; the
            // using block disposes the Options proxy once the two flags are written.
            using (Word.Options options = wordApp.Options)
            {
                options.CheckSpellingAsYouType = false;
                options.CheckGrammarAsYouType = false;
            }

            // The file is opened with Word's default arguments; a missing or unreadable file
            // surfaces as an exception from Word, not as a null return.
            Word.Document doc = wordApp.Documents.Open(fileName);

            // The new document's active window is switched to print layout, and the Window proxy
            // is released by the using block.
            using (Word.Window window = doc.ActiveWindow)
            {
                window.View.Type = Word.Enums.WdViewType.wdPrintView;
            }

            return doc;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Word.Document CreateWordDocument(Word.Application wordApp, string templateFileName, bool hideWin)
        {
            // Same guard as OpenWordDocument: an empty template name yields null instead of an
            // exception.
            if (string.IsNullOrEmpty(templateFileName))
            {
                return null;
            }

            wordApp.Visible = hideWin;
            wordApp.Caption = "";

            using (Word.Options options = wordApp.Options)
            {
                options.CheckSpellingAsYouType = false;
                options.CheckGrammarAsYouType = false;
            }

            // The template path is passed as an object to Documents.Add, which creates a new
            // untitled document based on that template instead of opening the template file
            // itself.
            object templateObj = templateFileName;

            Word.Document doc = wordApp.Documents.Add(templateObj);

            using (Word.Window window = doc.ActiveWindow)
            {
                window.View.Type = Word.Enums.WdViewType.wdPrintView;
            }
            return doc;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<ContentControl> GetAllContentControls(Document wordDocument)
        {
            // Unlike the open and create helpers, a missing document is an argument error here
            // rather than a null result.
            if (null == wordDocument)
            {
                throw new ArgumentNullException("wordDocument");
            }

            List<ContentControl> ccList = new List<ContentControl>();

            // hasMainBody becomes true only when a story of type wdPrimaryHeaderStory is
            // enumerated; if none is seen, the section header scan at the end runs as a second
            // pass.
            bool hasMainBody = false;
            Range storyRange;
            foreach (Range rng in wordDocument.StoryRanges)
            {
                storyRange = rng;
                if (storyRange.StoryType == WdStoryType.wdPrimaryHeaderStory)
                {
                    hasMainBody = true;
                }

                // Each story can be linked to further stories of the same kind through
                // NextStoryRange (for example headers of later sections); the loop follows that
                // chain until it returns null.
                do
                {
                    // A story whose ContentControls cannot be read is skipped by the empty catch,
                    // so that story adds nothing and the walk continues with the next link.
                    try
                    {

                        foreach (ContentControl cc in storyRange.ContentControls)
                        {
                            ccList.Add(cc);
                        }
                    }
                    catch (Exception)
                    {
                    }
                    // NextStoryRange is read outside the try, so an error here is not swallowed
                    // and propagates to the caller.
                    storyRange = storyRange.NextStoryRange;
                } while (storyRange != null);
            }

            //兼容老版本模板
            if (!hasMainBody)
            {
                // The list overload adds header controls without checking IDs, so a control
                // reached both by the story walk and by the header scan can appear twice in the
                // result.
                GetCCInHeaders(wordDocument, ccList);
            }
            return ccList;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void GetCCInHeaders(Document wordDoc, List<ContentControl> ccList)
        {
            // Every header of every section is visited, and all controls in each header range are
            // appended in order.
            foreach (Section sec in wordDoc.Sections)
            {
                foreach (HeaderFooter header in sec.Headers)
                {
                    foreach (ContentControl cc in header.Range.ContentControls)
                    {
                        ccList.Add(cc);
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Dictionary<string, ContentControl> GetAllContentControlsDic(Document wordDocument)
        {
            // The whole scan runs inside a ProcessTimer built from the log helper and this
            // method's name, and the timer is disposed when the method returns.
            using (ProcessTimer timer = new ProcessTimer(LogHelperLocator.LogHelper, nameof(GetAllContentControlsDic)))
            {
                // Controls are keyed by ID, so when the same ID is reached more than once only the
                // first control seen is kept.
                var dic = new Dictionary<string, ContentControl>();

                bool hasMainBody = false;
                Range storyRange;
                foreach (Range rng in wordDocument.StoryRanges)
                {
                    storyRange = rng;
                    if (storyRange.StoryType == WdStoryType.wdPrimaryHeaderStory)
                    {
                        hasMainBody = true;
                    }

                    do
                    {
                        try
                        {
                            foreach (ContentControl cc in storyRange.ContentControls)
                            {
                                try
                                {
                                    // Dictionary.Add throws on a duplicate key; the empty catch
                                    // keeps the earlier entry and also skips a control whose ID
                                    // cannot be read.
                                    dic.Add(cc.ID, cc);
                                }
                                catch
                                {
                                }
                            }
                        }
                        catch
                        {
                        }
                        storyRange = storyRange.NextStoryRange;
                    } while (storyRange != null);
                }

                //兼容老版本模板
                if (!hasMainBody)
                {
                    // This resolves to the dictionary overload below, which checks ContainsKey, so
                    // controls already collected by the story walk are not added again.
                    GetCCInHeaders(wordDocument, dic);
                }
                return dic;
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void GetCCInHeaders(Document wordDoc, Dictionary<string, ContentControl> ccDic)
        {
            foreach (Section sec in wordDoc.Sections)
            {
                foreach (HeaderFooter header in sec.Headers)
                {
                    foreach (ContentControl cc in header.Range.ContentControls)
                    {
                        // An explicit key check replaces the try/catch used above; the first
                        // control with a given ID stays in the dictionary.
                        if (!ccDic.ContainsKey(cc.ID))
                        {
                            ccDic.Add(cc.ID, cc);
                        }
                    }
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Dictionary<string, ContentControl> GetAllContentControlsDic(Range range)
        {
            // Only the controls Word reports for this range are collected; IDs go in as keys, with
            // the first occurrence kept.
            var ccDic = new Dictionary<string, ContentControl>();
            try
            {
                // If the enumeration fails partway, the outer catch returns what was gathered so
                // far, so the caller can receive a partial dictionary with no sign of the error.
                foreach (ContentControl cc in range.ContentControls)
                {
                    try
                    {
                        ccDic.Add(cc.ID, cc);
                    }
                    catch
                    {
                    }
                }
                return ccDic;
            }
            catch (Exception)
            {
                return ccDic;
            }
        }

        /// <summary>
        /// 检查一个Range中是否是完整的整行
        /// </summary>
        /// <param name="range"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsWholeRowSelected(Range range)
        {
            // Example: a range covering all 3 cells of a 3-cell row gives rows.Count 1,
            // cells.Count 3 and rows[1].Cells.Count 3, so it returns true; covering 2 of the 3
            // gives false.
            try
            {
                using (Rows rows = range.Rows)
                {
                    using (Cells cells = range.Cells)
                    {
                        // A range that spans more than one row, or none, can never be exactly one
                        // whole row.
                        if (rows.Count != 1)
                        {
                            return false;
                        }
                        // A range outside any table has no cells and is rejected here before any
                        // row is indexed.
                        if (cells.Count <= 0)
                        {
                            return false;
                        }

                        try
                        {
                            // Rows and Cells are 1-based COM collections; if reading rows[1]
                            // throws, for instance in a table with vertically merged cells, the
                            // catch below counts the row's cells by hand.
                            if (rows[1].Cells.Count == cells.Count)
                            {
                                return true;
                            }
                            return false;
                        }
                        catch
                        {
                            // The fallback takes the row index of the first selected cell and
                            // counts cells of the first table in the range that share that row
                            // index. Example: row 2 holds 4 cells and 4 are selected, so it
                            // returns true.
                            int rowIndex = cells[1].RowIndex;
                            int rowCellCount = 0;
                            using (Tables tables = range.Tables)
                            {
                                foreach (Cell cell in tables[1].Range.Cells)
                                {
                                    if (cell.RowIndex == rowIndex)
                                    {
                                        rowCellCount++;
                                    }
                                }
                            }
                            if (rowCellCount == cells.Count)
                            {
                                return true;
                            }
                            return false;
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Any other failure, including in the fallback count, is logged and treated as not
                // a whole row.
                LogHelperLocator.LogHelper.LogErrMsg(ex);
                return false;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void HideContentControl(ContentControl contentControl, bool adjustRange = true)
        {
            // The control and every control nested inside it are unlocked; the returned lock info
            // is not kept, because the control is deleted at the end of this method.
            UnlockContentControl(contentControl);

            using (Range range = contentControl.Range)
            {
                if (adjustRange)
                {
                    // When adjustRange is true the local range is widened by one character before
                    // and two after; the later steps read cc.Range again rather than this local
                    // range.
                    AdjustRangeForSwitchCCVisibility(range);
                }

                Document doc = range.Document;
                ContentControl cc = contentControl;
                // DocumentContext for this document supplies ReportConfig, whose
                // WordTemplateFileName names the template that holds the building blocks.
                var dc = DocumentContext.GetContext(doc);

                // A loaded template matches when its full path contains the configured file name,
                // a substring test rather than an exact path comparison.
                Template tpl = doc.Application.Templates
                    .FirstOrDefault(t => t.FullName.Contains(dc.ReportConfig.WordTemplateFileName));
                if (tpl == null)
                {
                    // When no loaded template matches, the file in the Template folder under the
                    // program location is attached to the document and read back as the template.
                    doc.AttachedTemplate = System.IO.Path.Combine(ApplicationHelper.GetProgramLocation(),
                        "Template", dc.ReportConfig.WordTemplateFileName);
                    tpl = doc.AttachedTemplate as Template;
                }
                // If the template still cannot be obtained, a message box is shown and the method
                // returns before anything is deleted, with the control still in its unlocked
                // state.
                if (tpl == null)
                {
                    MessageBox.Show("Can't found tempate file.");
                    return;
                }

                BuildingBlock template = null;
                try
                {
                    // The building block entry is looked up by the control's ID; a missing entry
                    // throws, template stays null, and the record and bookmark steps below are
                    // skipped while the deletion still happens.
                    template = tpl.BuildingBlockEntries[cc.ID];
                }
                catch
                {
                }
                if (template != null)
                {
                    //保存删除对象信息
                    DeteleViewInfo info = DeteleViewInfo.GetCommentInfo(doc);
                    // Deletion records are read from the document, and a new empty record set is
                    // created when none exists yet.
                    if (info == null)
                    {
                        info = new DeteleViewInfo();
                    }
                    // Each record stores the control ID, its current text and the local time as
                    // yyyy/M/d HH:mm:ss, read while the control still exists.
                    info.DeteleViews.Add(new DeteleViewInfo.DeteleView()
                    {
                        Id = cc.ID,
                        Content = cc.Range.Text,
                        DateStr = DateTime.Now.ToString("yyyy/M/d HH:mm:ss")
                    });
                    // The record set is written back to the document before the control is
                    // removed, so the saved text reflects the content just before deletion.
                    DeteleViewInfo.SaveToDoc(doc, info);

                    // The bookmark collapses to one position before the control start. Example: a
                    // control starting at 120 gives a zero-length bookmark at 119, named
                    // REPORT_BOOKMARK_START followed by the ID, which marks where the control
                    // stood.
                    Range r = cc.Range;
                    r.Start--;
                    r.End = r.Start;
                    r.Bookmarks.Add(REPORT_BOOKMARK_START + cc.ID);
                }

                //更新显示
                DelesFunc.UpdateView(doc);

                // The range reaches one character past each edge of the control, and nested
                // controls in it are unlocked before Delete removes the control, its content and
                // those edge characters.
                Range iRange = cc.Range;
                iRange.Start--;
                iRange.End++;
                UnlockRangeControl(iRange);
                iRange.Delete();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void ShowContentControl(ContentControl contentControl, bool adjustRange = true)
        {
            // Lock flags for the control and its nested controls are captured here and put back by
            // RestoreContentControlLock once the text is unhidden.
            var lockInfo = UnlockContentControl(contentControl);
            using (Range range = contentControl.Range)
            {
                if (adjustRange)
                {
                    AdjustRangeForSwitchCCVisibility(range);
                }
                // Setting Hidden to 0 clears hidden formatting across the whole range, including
                // the extra characters added by the adjustment when it runs.
                range.Font.Hidden = 0;
                // The restore indexes the dictionary by each control ID found now, so a control
                // created inside the range after the unlock would throw KeyNotFoundException.
                RestoreContentControlLock(contentControl, lockInfo);
            }
        }

        /// <summary>
        /// 当CC被设置为Hidden时，会TAG会引入一个空格，第一个空格与前一个CC的TAG为一个Range，TAG与之后的CC的Tag是相同的Range
        /// </summary>
        /// <param name="range">SwitchCCVisibility</param>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void AdjustRangeForSwitchCCVisibility(Range range)
        {
            // Example: a range from 100 to 150 becomes 99 to 152, covering one character before
            // the control and two after it.
            range.SetRange(range.Start - 1, range.End + 2);
        }

        /// <summary>
        /// 特殊的设置方式，有时不解锁直接设置内容会提示 “禁止对这个文档进行修改的锁定正起作用”。
        /// 如果设置的内容包含XbrlTag，XBRL Dimension会出问题。
        /// 如果设置的SDT的content包含XML特殊字符会出错。
        /// 目前用于设置cell内容的场合。
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetContentControlText(ContentControl contentControl, string text)
        {
            // The original LockContents value is saved first and written back in the finally
            // block, whether or not setting the text succeeds.
            bool lockContents = contentControl.LockContents;
            try
            {
                contentControl.LockContents = false;
                using (Range range = contentControl.Range)
                {
                    // The whole control text is replaced; any error is logged with the control ID
                    // and not rethrown, so the caller sees no failure.
                    range.Text = text;
                }
            }
            catch (Exception err)
            {
                // The logging call is wrapped on its own, because reading contentControl.ID can
                // itself fail, and that failure is swallowed.
                try
                {
                    LogHelperLocator.LogHelper.LogErrMsg(err, "contentControl.ID:{0}", contentControl.ID);
                }
                catch
                {
                }
            }
            finally
            {
                contentControl.LockContents = lockContents;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Dictionary<string, ContentControlLockInfo> UnlockRangeControl(Range range)
        {
            // The indexer is used instead of Add, so if the same ID is reached twice the later
            // flags overwrite the earlier ones and nothing throws.
            var dic = new Dictionary<string, ContentControlLockInfo>();

            foreach (ContentControl cc in range.ContentControls)
            {
                dic[cc.ID] = new ContentControlLockInfo()
                {
                    LockContents = cc.LockContents,
                    LockContentControl = cc.LockContentControl,
                };
                // Both flags are cleared only after their original values have been recorded, so
                // the dictionary always holds the state before unlocking.
                cc.LockContents = false;
                cc.LockContentControl = false;
            }

            return dic;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RestoreRangeControlLock(Range range, Dictionary<string, ContentControlLockInfo> lockInfo)
        {
            using (var ccs = range.ContentControls)
            {
                foreach (ContentControl cc in ccs)
                {
                    // The dictionary indexer throws KeyNotFoundException for any control in the
                    // range whose ID was not recorded, so the range must hold the same controls as
                    // when it was unlocked.
                    ContentControlLockInfo info = lockInfo[cc.ID];
                    cc.LockContents = info.LockContents;
                    cc.LockContentControl = info.LockContentControl;
                }
            }

            using (Document doc = range.Document)
            {
                // The undo list is emptied after the flags are restored, and the Document proxy
                // obtained from the range is disposed by the using block.
                doc.UndoClear();
            }
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RestoreRangeControlLock(Range range)
        {
            using (var ccs = range.ContentControls)
            {
                foreach (ContentControl cc in ccs)
                {
                    // Only LockContentControl is set to true; LockContents keeps whatever value
                    // each control has, so content locks are not restored by this overload.
                    cc.LockContentControl = true;
                }
            }

            using (Document doc = range.Document)
            {
                doc.UndoClear();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Dictionary<string, ContentControlLockInfo> UnlockContentControl(ContentControl contentControl)
        {
            // The outer control is recorded and unlocked first, then each control reported inside
            // its range; a repeated ID simply overwrites its entry.
            var lockDic = new Dictionary<string, ContentControlLockInfo>();

            lockDic[contentControl.ID] = new ContentControlLockInfo()
            {
                LockContents = contentControl.LockContents,
                LockContentControl = contentControl.LockContentControl,
            };
            contentControl.LockContents = false;
            contentControl.LockContentControl = false;

            using (Range rng = contentControl.Range)
            {
                foreach (ContentControl cc in rng.ContentControls)
                {
                    lockDic[cc.ID] = new ContentControlLockInfo()
                    {
                        LockContents = cc.LockContents,
                        LockContentControl = cc.LockContentControl,
                    };
                    cc.LockContents = false;
                    cc.LockContentControl = false;
                }
            }

            return lockDic;
        }
        
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RestoreContentControlLock(ContentControl contentControl, Dictionary<string, ContentControlLockInfo> lockInfo)
        {
            // The outer control is restored from its own entry first, then every control inside
            // its range; each needs an entry from UnlockContentControl or the lookup throws.
            contentControl.LockContents = lockInfo[contentControl.ID].LockContents;
            contentControl.LockContentControl = lockInfo[contentControl.ID].LockContentControl;

            using (Range range = contentControl.Range)
            {
                foreach (ContentControl cc in range.ContentControls)
                {
                    ContentControlLockInfo info = lockInfo[cc.ID];
                    cc.LockContents = info.LockContents;
                    cc.LockContentControl = info.LockContentControl;
                }

                // The undo list is cleared through range.Document here, without disposing that
                // Document proxy, unlike the range overloads above.
                range.Document.UndoClear();
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetLockContentControl(Range range, bool value)
        {
            using (new ProcessTimer(LogHelperLocator.LogHelper, nameof(SetLockContentControl)))
            {
                using (ContentControls ccs = range.ContentControls)
                {
                    // ContentControls is a 1-based COM collection, so the loop runs from 1 to
                    // Count inclusive and sets LockContentControl on every control in the range.
                    for (int i = 1; i <= ccs.Count; i++)
                    {
                        ccs[i].LockContentControl = value;
                    }
                }

                using (Document doc = range.Document)
                {
                    doc.UndoClear();
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SetLockContentControl(ContentControl contentControl, bool value)
        {
            // The outer control is set first and then every control in its range through the range
            // overload, which already clears undo; the undo list is cleared once more afterward.
            contentControl.LockContentControl = value;
            using (Range range = contentControl.Range)
            {
                SetLockContentControl(range, value);
                range.Document.UndoClear();
            }
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Dictionary<string, ContentControlLockInfo> UnlockTableControl(Table table)
        {
            // The same recording as UnlockRangeControl, applied to every control within the
            // table's range.
            var lockDic = new Dictionary<string, ContentControlLockInfo>();

            using (Range rng = table.Range)
            {
                foreach (ContentControl cc in rng.ContentControls)
                {
                    lockDic[cc.ID] = new ContentControlLockInfo()
                    {
                        LockContents = cc.LockContents,
                        LockContentControl = cc.LockContentControl,
                    };
                    cc.LockContents = false;
                    cc.LockContentControl = false;
                }
            }

            return lockDic;
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RestoreTableLock(Table table, Dictionary<string, ContentControlLockInfo> lockInfo)
        {
            using (Range range = table.Range)
            {
                foreach (ContentControl cc in range.ContentControls)
                {
                    // Each control now in the table must have an entry from UnlockTableControl,
                    // otherwise the dictionary lookup throws.
                    ContentControlLockInfo info = lockInfo[cc.ID];
                    cc.LockContents = info.LockContents;
                    cc.LockContentControl = info.LockContentControl;
                }
                range.Document.UndoClear();
            }
        }

        /// <summary>
        /// 通过遍历查找
        /// </summary>
        /// <param name="contentControls"></param>
        /// <param name="ccId"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static ContentControl GetContentControlById(List<ContentControl> contentControls, string ccId)
        {
            // A linear scan over the list; controls whose ID cannot be read are skipped by the
            // empty catch, and null is returned when no ID matches.
            foreach (ContentControl cc in contentControls)
            {
                try
                {
                    if (cc.ID == ccId)
                    {
                        return cc;
                    }
                }
                catch
                { }
            }
            return null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetHtmlContent(Range range, bool htmlEncode = true)
        {
            using (new ProcessTimer(LogHelperLocator.LogHelper, nameof(GetHtmlContent)))
            {
                // GetTempFileName creates a new empty file, and ExportFragment below writes the
                // range's HTML into it.
                string tempFileName = System.IO.Path.GetTempFileName();

                bool hasComment = false;
                // Comments are checked before export so that the HTML parsing in RemoveComments
                // runs only when the range actually has comments.
                if (range.Comments.Any())
                {
                    hasComment = true;
                }

                // The range is exported as filtered HTML, and the file is then read back as UTF-8
                // text.
                range.ExportFragment(tempFileName, WdSaveFormat.wdFormatFilteredHTML);

                string htmlContent = File.ReadAllText(tempFileName, Encoding.GetEncoding("UTF-8"));
                //带有批注的 <span class="MsoCommentReference"> 会显示批注标记，需要移除批注相关内容

                if (hasComment)
                {
                    htmlContent = RemoveComments(htmlContent);
                }

                // htmlEncode defaults to true, so callers get encoded text unless they pass false
                // and receive the raw markup.
                if (htmlEncode)
                {
                    // Encodes the markup itself, so the result shows the tags as text. Example:
                    // "<p>" becomes "&lt;p&gt;".
                    htmlContent = HttpUtility.HtmlEncode(htmlContent);
                }
                try
                {
                    // A failed delete is ignored and the temp file remains; if an earlier step
                    // throws, this line is never reached.
                    File.Delete(tempFileName);
                }
                catch
                {
                }
                return htmlContent;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static string RemoveComments(string html)
        {
            // Create an HTML parsing object 
            HtmlAgilityPack.HtmlDocument htmlDoc = new HtmlAgilityPack.HtmlDocument();
            // HtmlAgilityPack parses the exported HTML so that comment markup can be found with
            // XPath and removed.
            htmlDoc.LoadHtml(html);

            // The first h4 directly inside the first div of the export is removed before the XPath
            // queries run.
            var wordSection1 = htmlDoc.DocumentNode.Descendants("div").FirstOrDefault();
            var nextSibling = wordSection1.Element("h4");
            nextSibling.Remove();

            // Create a navigator to use XPath on doc 
            XPathNavigator navigator = htmlDoc.CreateNavigator();

            // Spans with class MsoCommentReference are gathered first, then the two kinds of
            // comment divs matched below.
            XPathNodeIterator nodeIterator = navigator.Select("//span[@class='MsoCommentReference']");
            List<HtmlNode> removeTargets = new List<HtmlNode>();
            while (nodeIterator.MoveNext())
            {
                HtmlNodeNavigator obj = nodeIterator.Current as HtmlNodeNavigator;

                removeTargets.Add(obj.CurrentNode);
            }

            // This match is exact on the whole style attribute, while the next query matches any
            // div whose style contains the given text.
            XPathNodeIterator nodeIterator1 = navigator.Select("//div[@style='mso-comment-reference:V1']");
            while (nodeIterator1.MoveNext())
            {
                HtmlNodeNavigator obj = nodeIterator1.Current as HtmlNodeNavigator;
                removeTargets.Add(obj.CurrentNode);
            }

            XPathNodeIterator nodeIterator2 = navigator.Select("//div[contains(@style, 'msocom.docx')]");
            while (nodeIterator2.MoveNext())
            {
                HtmlNodeNavigator obj = nodeIterator2.Current as HtmlNodeNavigator;
                removeTargets.Add(obj.CurrentNode);
            }

            // Nodes are collected first and removed only afterwards, so the tree is not changed
            // while the XPath iterators are walking it.
            foreach (var node in removeTargets)
            {
                node.Remove();
            }

            // The inner HTML of the document root is returned, which is the whole cleaned markup.
            return htmlDoc.DocumentNode.InnerHtml;
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DeleteCommandBar(Word.Application app, string commandBarName)
        {
            // Any failure while deleting the bar is logged together with the bar name and not
            // rethrown.
            try
            {
                using (CommandBars cBars = app.CommandBars)
                {
                    if (cBars[commandBarName] != null)
                    {
                        cBars[commandBarName].Delete();
                        foreach (CommandBarControl thisControl in cBars[commandBarName].Controls)
                        {
                            try
                            {
                                thisControl.Delete();
                            }
                            catch
                            {
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex, "commandBarName:{0}", commandBarName);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static NetOffice.OfficeApi.CommandBarButton AddCommandBarButton(CommandBar commandBar, string tag, string caption, int faceId, int? index = null, MsoButtonStyle buttonStyle = MsoButtonStyle.msoButtonIconAndCaption)
        {
            // Type.Missing for the Before argument lets Office add the button at the end of the
            // bar; a given index places it before that position.
            object index2 = Type.Missing;
            if (index.HasValue)
            {
                index2 = index.Value;
            }
            // The final true argument makes the button temporary, so it is not kept once the
            // Office application closes.
            CommandBarButton button = (CommandBarButton)commandBar.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, index2, true);

            button.Tag = tag;
            button.Caption = caption;
            button.FaceId = faceId;
            button.Style = buttonStyle;
            button.Enabled = true;
            return button;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static NetOffice.OfficeApi.CommandBarButton AddCommandBarButton(CommandBar commandBar, string tag, string caption, stdole.Picture icon, int? index = null, MsoButtonStyle buttonStyle = MsoButtonStyle.msoButtonIconAndCaption)
        {
            // Identical to the face ID overload, except that the icon comes from the given picture
            // instead of a built-in face ID.
            object index2 = Type.Missing;
            if (index.HasValue)
            {
                index2 = index.Value;
            }
            CommandBarButton button = (CommandBarButton)commandBar.Controls.Add(MsoControlType.msoControlButton, Type.Missing, Type.Missing, index2, true);

            button.Tag = tag;
            button.Caption = caption;
            button.Picture = icon;
            button.Style = buttonStyle;
            button.Enabled = true;
            return button;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static XbrlBookmark GetXbrlBookmarkFromCustomXML(Document wordDocument)
        {
            // A default XbrlBookmark is returned when the document has no custom XML part in the
            // schema namespace, or has more than one.
            XbrlBookmark bookmark = new XbrlBookmark();

            using (CustomXMLParts thisParts = wordDocument.CustomXMLParts)
            {
                var parts = thisParts.SelectByNamespace(XbrlBookmark.SchemNamespace);
                // Only when exactly one part matches is its XML used to build the bookmark.
                if (parts.Count == 1)
                {
                    foreach (CustomXMLPart part in parts)
                        bookmark = new XbrlBookmark(part.XML);
                }
            }

            return bookmark;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static Word.Document TryGetActiveWordDocument(Word.Application app)
        {
            try
            {
                // A null or disposed application proxy returns null; ActiveDocument throws when no
                // document is open, and that error is also turned into null.
                if (app == null || app.IsDisposed)
                {
                    return null;
                }
                return app.ActiveDocument;
            }
            catch
            {
                return null;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static NetOffice.WordApi.Window TryGetActiveWordWindow(NetOffice.WordApi.Application app)
        {
            try
            {
                // Same pattern as TryGetActiveWordDocument, applied to the active window.
                if (app == null || app.IsDisposed)
                {
                    return null;
                }
                return app.ActiveWindow;
            }
            catch
            {
                return null;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsBackStageViewShowing(Word.Application app)
        {
            // A nonzero handle means a child window of that class was found under the active Word
            // window.
            return TryGetBackStageViewHwnd(app) != IntPtr.Zero;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IntPtr TryGetBackStageViewHwnd(Word.Application app)
        {
            // Searches the direct children of the active Word window for the first one whose class
            // name is NetUIDocButtonUIPane.
            return WinAPI.FindWindowExW(GetActiveWordHwnd(app), IntPtr.Zero, "NetUIDocButtonUIPane", "");
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IntPtr TryGetBackStageViewHwnd(IntPtr wordHwnd)
        {
            return WinAPI.FindWindowExW(wordHwnd, IntPtr.Zero, "NetUIDocButtonUIPane", "");
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IntPtr GetActiveWordHwnd(Word.Application app)
        {
            try
            {
                // The ActiveWindow proxy is disposed when the lookup ends, whichever branch
                // returns.
                using (Word.Window window = app.ActiveWindow)
                {
                    // 15.0 Office 2013
                    // 16.0 Office 2016
                    if ((int)double.Parse(app.Version, System.Globalization.CultureInfo.InvariantCulture) >= 15)
                    {
                        // For version 15 or later, parsed from strings such as "16.0" to 16, the
                        // window exposes its own handle; if reading it fails the result is zero.
                        try
                        {
                            return (IntPtr)window.Hwnd;
                        }
                        catch
                        {
                            return IntPtr.Zero;
                        }
                    }
                    else
                    {
                        // Before version 15, the foreground window is accepted only when its title
                        // contains the active window caption and one of the two product names;
                        // otherwise zero is returned.
                        var hwnd = WinAPI.GetForegroundWindow();
                        var caption = WinAPI.GetWindowTitle(hwnd);
                        if (caption.Contains(window.Caption))
                        {
                            if (caption.Contains("Microsoft Word")
                                || caption.Contains("Microsoft Visio"))
                            {
                                return hwnd;
                            }
                        }
                        return IntPtr.Zero;
                    }
                }
            }
            catch
            {
                // Any failure, including an unparsable version string, yields IntPtr.Zero rather
                // than an exception.
                return IntPtr.Zero;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IntPtr GetWordVerticalScrollBarHwnd(IntPtr wordHwnd, string wordCaption)
        {
            // Three nested FindWindowExW calls descend from the Word window to MsoCommandBarDock,
            // then to MsoDockLeft titled with the caption, then to the vertical scroll bar.
            return WinAPI.FindWindowExW(
              WinAPI.FindWindowExW(
                WinAPI.FindWindowExW(wordHwnd, new IntPtr(0),
                      "MsoCommandBarDock", ""),
                    new IntPtr(0), "MsoDockLeft", wordCaption),
                  new IntPtr(0), "NetUIVScrollBar",
                  "Vertical scroll bar");
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static IntPtr GetDocHwnd(IntPtr wordHwnd, string wordCaption)
        {
            // The same descent as GetWordVerticalScrollBarHwnd, ending at a child of class _WwG
            // titled "Reading Pane".
            return WinAPI.FindWindowExW(
              WinAPI.FindWindowExW(
                WinAPI.FindWindowExW(wordHwnd, new IntPtr(0),
                      "MsoCommandBarDock", ""),
                    new IntPtr(0), "MsoDockLeft", wordCaption),
                  new IntPtr(0), "_WwG",
                  "Reading Pane");
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static NetOffice.WordApi.Document DuplicateDocProxy(NetOffice.WordApi.Document doc)
        {
            try
            {
                // The document is taken from the active window and detached from its parent proxy
                // with RemoveChildObject, so it is not disposed along with that parent; the caller
                // owns the returned proxy.
                using (NetOffice.WordApi.Window activeWindow = doc.ActiveWindow)
                {
                    NetOffice.WordApi.Document document2 = activeWindow.Document;
                    NetOffice.COMObject parentObject = document2.ParentObject;
                    parentObject.RemoveChildObject(document2);
                    return document2;
                }
            }
            catch (Exception ex)
            {
                // Errors are logged and null is returned, so callers must check for null.
                LogHelperLocator.LogHelper.LogErrMsg(ex);
                return null;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void SaveCopyAs(Document wordDoc, string fileName)
        {
            //在插件性能优化的时候不要随意换另一种方法
            using (Stream oldPkgStream = OpcHelper.GetPackageStreamFromDoc(wordDoc))
            using (var pkg = WordprocessingDocument.Open(oldPkgStream, true))
            {
                // The bytes of the package stream are written to the target file, which is created
                // or overwritten. The cast requires OpcHelper to return a MemoryStream, otherwise
                // it throws InvalidCastException.
                using (FileStream fsTarget = new FileStream(
                    fileName, FileMode.Create))
                {
                    BinaryWriter writer = new BinaryWriter(fsTarget);
                    writer.Write(((MemoryStream)oldPkgStream).ToArray());
                    fsTarget.Close();
                }
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void DeleteContentControls(List<ContentControl> contentControls, Document wordDoc)
        {
            // Hidden control IDs are read once, before any control is changed, and decide below
            // which deletion path each control takes.
            var hiderCCs = GetHiddenCCs(wordDoc);

            bool orgShowHiddenText = false;
            try
            {
                // Hidden text is turned on for the deletion; the finally block turns it off again
                // only if it was off to begin with.
                orgShowHiddenText = wordDoc.ActiveWindow.View.ShowHiddenText;
                if (!orgShowHiddenText)
                {
                    try
                    {
                        wordDoc.ActiveWindow.View.ShowHiddenText = true;
                    }
                    catch (Exception ex)
                    {
                        // A failure to show hidden text is logged, and deletion carries on anyway.
                        LogHelperLocator.LogHelper.LogErrMsg(ex, "error is ignored.");
                    }
                }

                foreach (ContentControl cc in contentControls)
                {
                    try
                    {
                        //删除这里需要设置控件属性让文档可交互修改删除，这里仅仅是设置属性，并不是保存到文档文件中，所以不会和底版内容不一致。
                        cc.LockContentControl = false;
                        cc.LockContents = false;
                        // Hidden controls are deleted together with their content over a range
                        // widened like AdjustRangeForSwitchCCVisibility. Example: a range from 200
                        // to 230 becomes 199 to 232.
                        if (hiderCCs.Contains(cc.ID))
                        {
                            using (var range = cc.Range)
                            {
                                UnlockRangeControl(range);
                                range.SetRange(range.Start - 1, range.End + 2);
                                range.Delete();

                                // The undo list is cleared after each hidden control is deleted,
                                // then the loop moves on to the next control.
                                wordDoc.UndoClear();
                                continue;
                            }
                        }

                        // For a control showing placeholder text, the range's text is inserted
                        // before it; insertion errors are ignored.
                        if (cc.ShowingPlaceholderText)
                        {
                            using (var range = cc.Range)
                            {
                                try
                                {
                                    range.InsertBefore(range.Text);
                                }
                                catch
                                {
                                }
                            }
                        }
                        // Delete(false) removes the control but leaves its contents in the
                        // document.
                        cc.Delete(false);

                        wordDoc.UndoClear();
                    }
                    catch (Exception ex)
                    {
                        // An error on one control is logged and the loop continues with the
                        // remaining controls.
                        LogHelperLocator.LogHelper.LogErrMsg(ex);
                    }
                }
            }
            finally
            {
                // Hidden text is switched off again only when it was off before this method turned
                // it on.
                if (!orgShowHiddenText)
                {
                    try
                    {
                        wordDoc.ActiveWindow.View.ShowHiddenText = false;
                    }
                    catch (Exception ex)
                    {
                        LogHelperLocator.LogHelper.LogErrMsg(ex, "error is ignored.");
                    }
                }
            }
        }


        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static List<string> GetHiddenCCs(Document wordDoc)
        {
            // Collects the IDs of hidden controls, first from the package XML and, if that fails,
            // from the object model.
            var hiderCCs = new List<string>();

            try
            {
                using (new ProcessTimer(LogHelperLocator.LogHelper, nameof(GetHiddenCCs)))
                using (var stream = OpcHelper.GetPackageStreamFromDoc(wordDoc))
                using (WordprocessingDocument word = WordprocessingDocument.Open(stream, true))
                {
                    // Any sdt in the main document part whose properties contain a Vanish element
                    // counts as hidden, and its SdtId value is converted to a control ID by
                    // SdtIdHelper.
                    var sdts = word.MainDocumentPart.RootElement.Descendants<SdtElement>();
                    foreach (var sdt in sdts)
                    {
                        if (sdt.SdtProperties.Descendants<Vanish>().Any())
                        {
                            var id = sdt.Descendants<SdtId>().FirstOrDefault();
                            hiderCCs.Add(SdtIdHelper.ConvertSdtIdValToCCId(id.Val));
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                // Fallback: a control counts as hidden when its Font.Hidden is nonzero, which
                // includes ranges reported as partly hidden.
                LogHelperLocator.LogHelper.LogErrMsg(ex);
                try
                {
                    foreach (ContentControl cc in GetAllContentControls(wordDoc))
                    {
                        if (cc.Range.Font.Hidden != 0)
                        {
                            hiderCCs.Add(cc.ID);
                        }
                    }
                }
                catch (Exception ex2)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(ex2);
                }
            }
            return hiderCCs;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool HasRevisions(Document wordDoc)
        {
            // If the document-level collection is null or empty, each story chain is walked, and
            // the first story with any revision returns true; errors on a story are skipped.
            if (wordDoc.Revisions == null || !wordDoc.Revisions.Any())
            {
                Range storyRng;
                foreach (Range rng in wordDoc.StoryRanges)
                {
                    storyRng = rng;
                    do
                    {
                        try
                        {
                            if (storyRng.Revisions != null && storyRng.Revisions.Any())
                            {
                                return true;
                            }
                        }
                        catch (Exception)
                        {
                        }
                        storyRng = storyRng.NextStoryRange;
                    } while (storyRng != null);
                }

                return false;
            }

            // Reached only when the document-level Revisions collection already has at least one
            // entry.
            return true;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static RevisionsMarkupInfo HideRevisionsAndComments(Document wordDoc, int wordVersion)
        {
            // Version 15 or later captures only the markup filter, while versions 12 and 14
            // capture only ShowRevisionsAndComments, so the returned info holds the original
            // setting for its version.
            RevisionsMarkupInfo markupInfo = new RevisionsMarkupInfo();
            // Version 15 or later captures only the markup filter, and 12 or 14 capture only
            // ShowRevisionsAndComments. Other versions read neither value.
            if (wordVersion >= 15)
            {
                markupInfo.Markup = wordDoc.ActiveWindow.View.RevisionsFilter.Markup;
            }
            else if (wordVersion == 12 || wordVersion == 14)
            {
                markupInfo.ShowRevisionsAndComments = wordDoc.ActiveWindow.View.ShowRevisionsAndComments;
            }

            // Example: a captured markup of All is switched to None, and the returned info still
            // carries All so RestoreRevisionsAndComments can put it back.
            if (markupInfo.Markup != WdRevisionsMarkup.wdRevisionsMarkupNone)
            {
                wordDoc.ActiveWindow.View.RevisionsFilter.Markup = WdRevisionsMarkup.wdRevisionsMarkupNone;
            }

            // The display switch is turned off only when it was captured as on.
            if (markupInfo.ShowRevisionsAndComments)
            {
                wordDoc.ActiveWindow.View.ShowRevisionsAndComments = false;
            }
            return markupInfo;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void RestoreRevisionsAndComments(Document wordDoc, RevisionsMarkupInfo markupInfo)
        {
            // Only values recorded by HideRevisionsAndComments are written back; pass the same
            // info object that it returned.
            if (markupInfo.Markup != WdRevisionsMarkup.wdRevisionsMarkupNone)
            {
                wordDoc.ActiveWindow.View.RevisionsFilter.Markup = markupInfo.Markup;
            }

            if (markupInfo.ShowRevisionsAndComments)
            {
                wordDoc.ActiveWindow.View.ShowRevisionsAndComments = markupInfo.ShowRevisionsAndComments;
            }
        }

        #region Custom Property

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string TryGetCustomPropertyValue(Document wordDoc, string propertyName)
        {
            // The properties object is cast with as, so an unexpected type gives null and the
            // method returns null.
            using (var customProps = wordDoc.CustomDocumentProperties as NetOffice.OfficeApi.DocumentProperties)
            {
                if (customProps != null)
                {
                    // The search uses an exact, case-sensitive name match and returns the first
                    // matching property's value as a string.
                    foreach (DocumentProperty prop in customProps)
                    {
                        if (prop.Name == propertyName)
                        {
                            return prop.Value.ToString();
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
        public static void TrySetCustomPropertyValue(Document wordDoc, string propertyName, string value)
        {
            using (var customProps = wordDoc.CustomDocumentProperties as NetOffice.OfficeApi.DocumentProperties)
            {
                if (customProps != null)
                {
                    foreach (DocumentProperty prop in customProps)
                    {
                        if (prop.Name == propertyName)
                        {
                            // A null or empty value deletes an existing property rather than
                            // storing an empty string.
                            if (string.IsNullOrEmpty(value))
                            {
                                prop.Delete();
                            }
                            else
                            {
                                prop.Value = value;
                            }
                            return;
                        }
                    }

                    // A missing property is added as a string property not linked to content, but
                    // only when the value is non-empty.
                    if (!string.IsNullOrEmpty(value))
                    {
                        customProps.Add(propertyName, false, MsoDocProperties.msoPropertyTypeString, value);
                    }
                }
                else
                {
                    // Without a properties collection nothing is written; the case is only logged.
                    LogHelperLocator.LogHelper.LogErrMsg("wordDoc.CustomDocumentProperties is null.");
                }
            }
        }

        #endregion

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int GetWordVersion(Document wordDoc)
        {
            // The version string is parsed with the invariant culture and truncated. Example:
            // "16.0" gives 16. An unparsable string throws.
            using (Word.Application app = wordDoc.Application)
            {
                return (int)double.Parse(app.Version, System.Globalization.CultureInfo.InvariantCulture);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static int? GetVersionInt(Word.Application app)
        {
            // Unlike GetWordVersion, an empty or unparsable version string returns null instead of
            // throwing. Example: "14.0" gives 14.
            var verString = app.Version;
            if (string.IsNullOrEmpty(verString))
            {
                return null;
            }
            double verDouble;
            if (double.TryParse(verString, System.Globalization.NumberStyles.Float, System.Globalization.CultureInfo.InvariantCulture, out verDouble))
            {
                return (int)verDouble;
            }
            return null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string ConvertVersion(int versionInt)
        {
            // Version numbers map to release years; 13 and any value not listed return "Unknown".
            if (versionInt == 11)
            {
                return "2003";
            }
            else if (versionInt == 12)
            {
                return "2007";
            }
            else if (versionInt == 14)
            {
                return "2010";
            }
            else if (versionInt == 15)
            {
                return "2013";
            }
            else if (versionInt == 16)
            {
                return "2016";
            }
            else
            {
                return "Unknown";
            }
        }

        /// <summary>
        /// 获取宿主文档对象DocProxy
        /// Get Document which controller is host on.
        /// </summary>
        /// <param name="wordApp"></param>
        /// <param name="control"></param>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static NetOffice.WordApi.Document GetHostingDoc(NetOffice.WordApi.Application wordApp, IRibbonControl control)
        {
            try
            {
                // The ribbon context is read dynamically: version 15 and later match a window by
                // its Hwnd, and earlier versions match a document by its active window caption.
                dynamic context = control.Context;
                if ((int)double.Parse(wordApp.Version, System.Globalization.CultureInfo.InvariantCulture) >= 15)
                {
                    int hwndInt = context.Hwnd;
                    using (Windows windows = wordApp.Windows)
                    {
                        foreach (Window window in windows)
                        {
                            if (window.Hwnd == hwndInt)
                            {
                                // The first window whose handle equals the context's handle
                                // supplies the document, returned as a detached proxy that the
                                // caller must dispose.
                                return DuplicateDocProxy(window.Document);
                            }
                        }
                    }
                }
                else
                {
                    using (Documents docs = wordApp.Documents)
                    {
                        foreach (Document doc in docs)
                        {
                            // The first document whose active window caption equals the context
                            // caption is returned, again as a detached proxy.
                            if (doc.ActiveWindow.Caption == context.Caption)
                            {
                                return DuplicateDocProxy(doc);
                            }
                        }
                    }
                }

                // Null is returned when nothing matches, and also after logging any error.
                return null;
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex);
                return null;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static string GetTemplateName(Document wordDoc)
        {
            // The built-in property named Template is found case-insensitively, and its value is
            // returned only if it is a string, otherwise null.
            using (DocumentProperties bdp = wordDoc.BuiltInDocumentProperties as DocumentProperties)
            {
                foreach (DocumentProperty prop in bdp)
                {
                    if (string.Equals(prop.Name, "Template", StringComparison.OrdinalIgnoreCase))
                    {
                        return prop.Value as string;
                    }
                }
            }

            return null;
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static ContentControl TryGetWrappingContentControl(Range range)
        {
            try
            {
                // Information returns an object, which is cast to bool to test whether the range
                // lies inside a content control.
                if ((bool)range.Information(WdInformation.wdInContentControl))
                {
                    return range.ParentContentControl;
                }
                return null;
            }
            catch(Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex);
                try
                {
                    // Fallback: the first control in the range's first paragraph whose span
                    // includes the range start, with both ends inclusive. Example: start 50 and a
                    // control spanning 40 to 60 is a match.
                    int rangeStart = range.Start;
                    foreach (ContentControl cc in range.Paragraphs[1].Range.ContentControls.ToList())
                    {
                        if (cc.Range.Start <= rangeStart && cc.Range.End >= rangeStart)
                        {
                            return cc;
                        }
                    }
                    return null;
                }
                catch (Exception ex2)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(ex2);
                    return null;
                }
            }
        }

        /// <summary>
        /// 能不使用OfficeOpenXML尽量不使用！！
        /// </summary>
        /// <returns></returns>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static HashSet<string> GetAllCCIds(Document doc)
        {
            using (new ProcessTimer(LogHelperLocator.LogHelper, nameof(GetAllCCIds)))
            {
                HashSet<string> ccIds = new HashSet<string>();

                //Doc.w:sdt>w:sdtPr>w:id.w:val 并不是CC ID 要以下划线_为分割取最后一层里的数字部分，不是从0开始。

                using (var stream = OpcHelper.GetPackageStreamFromRange(doc.WordOpenXML))
                using (WordprocessingDocument word = WordprocessingDocument.Open(stream, false))
                {
                    // Every SdtId in the body is converted to a control ID, and the HashSet keeps
                    // one copy of each; the package is opened read-only.
                    foreach (SdtId id in word.MainDocumentPart.Document.Body.Descendants<SdtId>())
                    {
                        var ccId = SdtIdHelper.ConvertSdtIdValToCCId(id.Val);
                        if (id.Val.HasValue && !ccIds.Contains(ccId))
                        {
                            ccIds.Add(ccId);
                        }
                    }
                }

                return ccIds;
            }
        }

        // docPartName - sdt name, not CC ID.
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static HashSet<string> GetCCIdsInDocPart(string templateFile, string docPartName)
        {
            // On any error, such as a missing file or a template without a glossary part, the set
            // collected so far is returned, which may be empty.
            HashSet<string> ccIds = new HashSet<string>();
            try
            {
                // The template is opened for reading with FileShare.ReadWrite, so it can be read
                // while another process holds it open for writing.
                using (FileStream fs_target = new FileStream(templateFile,
                    FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
                using (var template = WordprocessingDocument.Open(fs_target, false))
                {
                    // The first DocPartName whose value equals docPartName is chosen; the
                    // comparison is exact and case-sensitive.
                    var tempDocPart = (from n in template.MainDocumentPart.GlossaryDocumentPart.GlossaryDocument.DocParts.Descendants<DocPartName>()
                                       where (string)n.Val == docPartName
                                       select n).FirstOrDefault();

                    if (tempDocPart != null)
                    {
                        // Parent.Parent climbs from the name element through its properties
                        // element to the docPart, and every SdtId under that docPart is collected.
                        foreach (SdtId id in tempDocPart.Parent.Parent.Descendants<SdtId>())
                        {
                            var ccId = SdtIdHelper.ConvertSdtIdValToCCId(id.Val);
                            if (id.Val.HasValue && !ccIds.Contains(ccId))
                            {
                                ccIds.Add(ccId);
                            }
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex);
            }

            return ccIds;
        }
    }
}
