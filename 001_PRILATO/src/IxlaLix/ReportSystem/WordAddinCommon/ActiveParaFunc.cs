/*
 * Fills each empty content bookmark in a Word document with part files chosen by condition and
 * merges each part's XBRL tag mapping into the document's own mapping. LoadActivePara first clears
 * every content bookmark's range, then repeatedly takes an empty bookmark and looks up its cases
 * in the bookmark list read from custom XML. For each case whose conditions all match, it inserts
 * the part file and renumbers that file's mapping ids above the document's current maximum before
 * saving the merged mapping back. Bookmarks that remain empty get a placeholder so the loop moves
 * on, and those placeholders are removed at the end.
 */
using System.Collections.Generic;
using IxlaLix.ReportSystem.WPFCommon;
using NetOffice.WordApi;
using System;
using System.Linq;
using System.IO;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Office.CustomXsn;
using PRILATO.Common;
using PRILATO.Common.Utils.Logger;
using DocumentFormat.OpenXml;
using PRILATO.Common.Utils;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    internal partial class ActiveParaFunc
    {
        #region OperationFunc

        public static void LoadActivePara(Document wordDoc)
        {
            // The import flag and ScreenUpdating are switched before the try, and the finally
            // block restores both even if loading throws.
            ImportXbrlFunc.IsImportingXbrl = true;
            var activeApplication = wordDoc.Application;
            activeApplication.ScreenUpdating = false;
            try
            {

            XbrlInfo XbrlInfo = new XbrlInfo(wordDoc);

            ClearDocBookmarkRange(wordDoc);
            DocumentContext document = DocumentContext.GetContext(wordDoc);
            string folder_Path = (document.ReportConfig).GetExtDir();

            XbrlBookmark wordCustomXmlBookmark = WordHelper0.GetXbrlBookmarkFromCustomXML(wordDoc);

            List<XBookmark> partConditionList = wordCustomXmlBookmark.BookmarkList;

            // The dictionary holds at most the one fixed-statement entry. When the statement is
            // empty, only cases with an empty ConditionList can match.
            Dictionary<string, string> conditions = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(document.FinacialStatement))
            {
                conditions.Add(MemberElement.InnerConditionName, document.FinacialStatement); //需要连中固定sheet名字
            }
            using (var bookmarks = wordDoc.Bookmarks)
            {
                var matchBM = bookmarks.Where(b => !b.Name.StartsWith(WordHelper0.BOOK_MARK_HEAD)).ToList();

                // Each pass picks the first empty bookmark. Afterwards that bookmark holds either
                // inserted content or the placeholder, so it no longer counts as empty and the
                // loop ends.
                while (matchBM.Where(bm => string.IsNullOrEmpty(bm.Range.Text)).ToList().Count > 0) //只处理Bookmark范围内容为空的记录
                {
                    var bm = matchBM.Find(b => string.IsNullOrEmpty(b.Range.Text));

                    foreach (var xBookmark in partConditionList)
                    {
                        if (xBookmark.Name == bm.Name)
                        {
                            foreach (var item in xBookmark.CaseList)
                            {
                                bool isMatch = true;

                                foreach (var condition in item.ConditionList)
                                {
                                    // Contains here compares whole key/value pairs, so a case
                                    // matches only when every pair in it equals an entry in
                                    // conditions.
                                    if (!conditions.Contains(condition)) isMatch = false;
                                }
                                if (isMatch)
                                {
                                    // Every matching case is loaded in turn, so several parts can
                                    // be inserted into the same bookmark.
                                    string filePath = FindPiecesPath(folder_Path, item.ConditionList, item.PartName);
                                    LoadBookMarkContent(bm, filePath);
                                }
                            }

                        }

                    }
                    if (string.IsNullOrEmpty(bm.Range.Text)) //如果执行完毕，依然为空，插入占位符
                    {
                        bm.Range.Text = EmptyMark;
                        bm.End = bm.End + EmptyMark.Length;
                    }
                }

                foreach (var bm in matchBM)
                {
                    // Placeholders are removed only after the loop, because emptying them earlier
                    // would make the while condition pick the same bookmarks again.
                    if (bm.Range.Text == EmptyMark)
                    { //删除不符合要求的占位符
                        var range = bm.Range;
                        // Collapsing the bookmark to its start before deleting the range keeps the
                        // bookmark in the document as an empty marker.
                        bm.End = bm.Start;
                        range.Delete();
                    }
                }
            }

            }
            finally
            {
            activeApplication.ScreenUpdating = true;

            ImportXbrlFunc.IsImportingXbrl = false;
            }
        }


        #region 清除bookmark中的位置和Tag
        private static void ClearDocBookmarkRange(Document wordDoc)
        {
            // Bookmarks whose names start with BOOK_MARK_HEAD are skipped here, just as in
            // LoadActivePara. A failure on one bookmark is logged and does not stop the others.
            var bookmarks = wordDoc.Bookmarks.Where(b => !b.Name.StartsWith(WordHelper0.BOOK_MARK_HEAD));

            foreach (var bookmark in bookmarks)
            {
                try
                {
                    ClearBookmarkRange(bookmark);
                }
                catch (Exception e)
                {
                    LogHelper.LogErrMsg(e, "清除bookmark中的位置和Tag失败!");
                }
            }
        }

        private static void ClearBookmarkRange(Bookmark bookmark)
        {
            // An already empty bookmark has nothing to clear, so no mapping is loaded or saved for
            // it.
            if (bookmark.Start == bookmark.End)
                return;

            using (var range = bookmark.Range)
            {
                bookmark.End = bookmark.Start;
                var mapping = new XbrlMapping(range.Document);
                // Word collections are 1-based, so index 1 is always the first remaining control.
                // Each control is unlocked so it can be deleted and its mapping entry removed by
                // ID, and the loop runs until none are left.
                while (range.ContentControls.Count > 0)
                {
                    range.ContentControls[1].LockContentControl = false;
                    range.ContentControls[1].LockContents = false;
                    mapping.DeleteMappingByCC(range.ContentControls[1].ID);
                    range.ContentControls[1].Delete();
                }

                range.Delete();
                // The mapping is saved once, after all controls in the range are gone.
                mapping.SaveToWord(range.Document);
            }
        }

        #endregion


        private static string FindPiecesPath(string folderPath, Dictionary<string, string> conditionList, string fileName)
        {
            // Example: folder "ext", a pair with the fixed key and value "S1", and file "a.docx"
            // give ext/S1/a.docx. Without that key the result is ext/a.docx.
            string ExFolderName = "";
            var newPath = folderPath;
            foreach (var item in conditionList)
            {
                if (item.Key == MemberElement.InnerConditionName)     //需要连中固定sheet名字
                {
                    ExFolderName = item.Value;
                }
            }
            if (ExFolderName != "")
                newPath = Path.Combine(newPath, ExFolderName);

            newPath = Path.Combine(newPath, fileName);

            return newPath;
        }

        private static bool LoadBookMarkContent(Bookmark bookMark, string fileName)
        {
            bool isok = true;
            var bookMarkRange = bookMark.Range;
            // The bookmark stays one character wider while the file is inserted; it is narrowed
            // again whether or not an exception is caught.
            bookMark.End = bookMark.End + 1;

            try
            {
                using (new ProcessTimer(LogHelper, "    导入部件并打开上下文"))
                {
                    bookMarkRange.InsertFile(fileName);
                }

                using (new ProcessTimer(LogHelper, "    重新映射Tag"))
                {
                    // The mapping comes from the part file on disk, not from the inserted range.
                    CombineWordCustomXml(bookMark.Range.Document, fileName);
                }

                bookMark.End = bookMark.End - 1;
            }
            catch (Exception e)
            {
                LogHelper.LogErrMsg(e);
                bookMark.End = bookMark.End - 1;
                isok = false;
            }

            return isok;
        }

        private static void CombineWordCustomXml(Document wordDoc, string fileName)
        {
            try
            {

                // Convert.ToInt32 on a non-numeric id throws, as does a null mapping returned for
                // a file with no matching part. Either exception is caught below and logged, and
                // the document mapping is then left unsaved.
                var thisMapping = new XbrlMapping(wordDoc);
                var newXbrlMapping = GetXbrlMapping(fileName);

                CombineMapping(thisMapping, newXbrlMapping);

                thisMapping.SaveToWord(wordDoc);
            }
            catch (Exception e)
            {
                LogHelper.LogErrMsg(e);
            }
        }

        private static void CombineMapping(XbrlMapping thisMapping, XbrlMapping newMapping)
        {
            //找到最大id
            var maxid = 0;
            foreach (var item in thisMapping.Mappings)
            {
                if (Convert.ToInt32(item.Id) > maxid)
                {
                    maxid = Convert.ToInt32(item.Id);
                }
            }
            //重新计算id
            foreach (var item in newMapping.ItemMappings)
            {
                ItemMapping temp = item;
                temp.Id = (Convert.ToInt32(item.Id) + maxid).ToString();
                // A blank TupleId means the item belongs to no tuple and is left as it is.
                if (!string.IsNullOrWhiteSpace(item.TupleId))
                {
                    temp.TupleId = (Convert.ToInt32(item.TupleId) + maxid).ToString();
                }
                thisMapping.ItemMappings.Add(temp);
            }
            foreach (var item in newMapping.TupleMappings)
            {
                TupleMapping temp = item;
                temp.Id = (Convert.ToInt32(item.Id) + maxid).ToString();
                if (!string.IsNullOrWhiteSpace(item.TupleId))
                {
                    temp.TupleId = (Convert.ToInt32(item.TupleId) + maxid).ToString();
                }
                thisMapping.TupleMappings.Add(item);
            }
        }

        private static XbrlMapping GetXbrlMapping(string file)
        {
            // The file is opened read-only, and FileShare.ReadWrite lets it open even while
            // another handle has it open for writing.
            using (var fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            using (var word = WordprocessingDocument.Open(fs, false))
            {
                var parts = word.MainDocumentPart.CustomXmlParts.ToList();
                string tag = null;
                foreach (var part in parts)
                {
                    // The mapping part is identified by a schema reference whose uri attribute
                    // equals XbrlMapping.SchemNamespace.
                    foreach (OpenXmlElement item in part.CustomXmlPropertiesPart.DataStoreItem.SchemaReferences)
                    {
                        if (item.HasAttributes)
                        {
                            foreach (OpenXmlAttribute attribute in item.GetAttributes())
                            {
                                if (attribute.LocalName == "uri")
                                {
                                    if (attribute.Value == XbrlMapping.SchemNamespace)
                                    {
                                        // The true argument lets StreamReader pick the encoding
                                        // from a byte order mark.
                                        var sr = new StreamReader(part.GetStream(), true);
                                        tag = sr.ReadToEnd();
                                        // The break leaves only the attribute loop, so scanning
                                        // continues and a later matching part overwrites tag.
                                        break;
                                    }
                                }

                            }
                        }

                    }
                }
                if (!string.IsNullOrEmpty(tag))
                {
                    return new XbrlMapping(tag);
                }

            }
            // Null is returned when no custom XML part carries the mapping schema or its text is
            // empty.
            return null;
        }

        #endregion
    }
}
