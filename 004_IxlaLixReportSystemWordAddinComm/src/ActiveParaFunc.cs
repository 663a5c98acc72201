/*
 * Fills the document's visible bookmarks with Word fragments chosen by the report's financial
 * statement setting, and merges each fragment's XBRL mapping into the document's own mapping.
 * LoadActivePara drives the whole process. It first empties every bookmark's range, removing its
 * content controls and their mapping entries. Then, for each empty bookmark, it looks up that
 * bookmark's cases in the list stored in custom XML, inserts the file of every case whose
 * conditions all match, and merges that file's mapping with renumbered ids. Bookmarks still empty
 * get a temporary "NULL" text so the loop can move on, and that text is deleted at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Windows;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using DocumentFormat.OpenXml.Packaging;
using XBRLKernel;
using IxlaLix.ReportSystem.Common;
using Log4cb;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class ActiveParaFunc
    {
        #region 读取活动段落
        /// <summary>
        /// Rebuilds the content of every visible bookmark in one pass. wordDoc must already have a
        /// DocumentContext and an XBRL bookmark list in custom XML, because both are dereferenced
        /// directly.
        /// </summary>
        public static void LoadActivePara(Document wordDoc)
        {
            ImportXbrlFunc.IsImportingXbrl = true;
            var application = wordDoc.Application;
            application.ScreenUpdating = false;
            try
            {
            new XbrlInfo(wordDoc);

            // Clearing first leaves every visible bookmark empty, so the while loop below visits
            // each of them.
            ClearDocBookmarkRange(wordDoc);

            DocumentContext context = DocumentContext.GetContext(wordDoc);
            string extDir = context.ReportConfig.GetExtDir();

            var bookmarkList = WordHelper.GetXbrlBookmarkFromCustomXML(wordDoc).BookmarkList;

            // Holds the conditions the current report satisfies. With no FinacialStatement set it
            // stays empty, so only cases without conditions can match.
            var conditionDic = new Dictionary<string, string>();
            if (!string.IsNullOrEmpty(context.FinacialStatement))
            {
                conditionDic.Add("FinacialStatements", context.FinacialStatement);
            }

            using (Bookmarks bookmarks = wordDoc.Bookmarks)
            {
                // Bookmarks whose names start with "_" are Word's hidden bookmarks and are skipped
                // here, as they are in ClearDocBookmarkRange.
                var bookmarkList2 = bookmarks.Where(b => !b.Name.StartsWith("_")).ToList();
                // The loop stops only when no bookmark is empty, so each pass must leave the
                // bookmark it picked non-empty. The "NULL" fallback below ensures this even when
                // no case matches or the insert fails.
                while (bookmarkList2.Where(bm => string.IsNullOrEmpty(bm.Range.Text)).Count() > 0)
                {
                    Bookmark bookmark = bookmarkList2.Find(bm => string.IsNullOrEmpty(bm.Range.Text));
                    foreach (var xBook in bookmarkList)
                    {
                        if (xBook.Name == bookmark.Name)
                        {
                            foreach (Case thisCase in xBook.CaseList)
                            {
                                // A case matches when every one of its condition pairs, key and
                                // value, is present in conditionDic. A case with no conditions
                                // always matches, and if several cases match, each of their files
                                // is inserted.
                                bool flag = true;
                                foreach (var condition in thisCase.ConditionList)
                                {
                                    if (!conditionDic.Contains(condition))
                                    {
                                        flag = false;
                                    }
                                }
                                if (flag)
                                {
                                    // The case's FinacialStatements value becomes a subfolder of
                                    // extDir.
                                    var fileName = FindPiecesPath(extDir, thisCase.ConditionList, thisCase.PartName);
                                    LoadBookMarkContent(bookmark, fileName);
                                }
                            }
                        }
                    }
                    // The placeholder makes the bookmark non-empty. End is moved past it so the
                    // bookmark covers those four characters and the loop's emptiness test passes.
                    if (String.IsNullOrEmpty(bookmark.Range.Text))
                    {
                        bookmark.Range.Text = "NULL";
                        bookmark.End = bookmark.End + "NULL".Length;
                    }

                }

                // The second pass removes placeholders. Each bookmark is collapsed to its start
                // before the saved range is deleted, so the bookmark itself survives as an empty
                // point. Content that is exactly "NULL" is removed the same way.
                foreach (var bookmark in bookmarkList2)
                {
                    if (bookmark.Range.Text == "NULL")
                    {
                        Range tempRange = bookmark.Range;
                        bookmark.End = bookmark.Start;
                        tempRange.Delete();
                    }
                }
            }
            }
            finally
            {
            // Runs even when an exception escapes, so Word resumes redrawing and the import flag
            // is cleared.
            application.ScreenUpdating = true;
            ImportXbrlFunc.IsImportingXbrl = false;
            }
        }

        /// <summary>
        /// A failure is logged and the loop goes on, so the remaining bookmarks are still cleared.
        /// </summary>
        private static void ClearDocBookmarkRange(Document wordDoc)
        {
            foreach (var bookmark in wordDoc.Bookmarks.Where(b => !b.Name.StartsWith("_")))
            {
                try
                {
                    ClearBookmarkRange(bookmark);
                }
                catch (Exception ex)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(ex, "{0} Clear Bookmark Range Failed.");
                }
            }
        }

        /// <summary>
        /// 清空标签范围内的Word元素
        /// </summary>
        private static void ClearBookmarkRange(Bookmark bookmark)
        {
            // An empty bookmark needs no work, and its mapping is neither loaded nor saved.
            if (bookmark.Start == bookmark.End)
                return;
            using (Range bookmarkRange = bookmark.Range)
            {
                // The bookmark is collapsed to its start before the captured range is deleted, so
                // it remains as the insertion point for new content.
                bookmark.End = bookmark.Start;
                XbrlMapping tmpMapping = new XbrlMapping(bookmarkRange.Document);
                // Word collections are 1-based and deletion shifts the remaining items forward, so
                // index 1 is used until none are left. Each control is unlocked before deletion,
                // and its mapping entry is removed by control ID.
                while (bookmarkRange.ContentControls.Count > 0)
                {
                    bookmarkRange.ContentControls[1].LockContentControl = false;
                    bookmarkRange.ContentControls[1].LockContents = false;
                    tmpMapping.DeleteMappingByCC(bookmarkRange.ContentControls[1].ID);

                    bookmarkRange.ContentControls[1].Delete();
                }
                bookmarkRange.Delete();

                // The mapping is written back once, after all entries for this range have been
                // removed.
                tmpMapping.SaveToWord(bookmarkRange.Document);
            }
        }

        /// <summary>
        /// Example: extDir "ext", a FinacialStatements condition "A" and part "p.docx" give
        /// Path.Combine("ext", "A", "p.docx"). Without that condition the result is
        /// Path.Combine("ext", "p.docx").
        /// </summary>
        private static string FindPiecesPath(string folderPath, Dictionary<string, string> conditionList, string fileName)
        {
            string path = "";
            string newFolderPath = folderPath;
            foreach (var condition in conditionList)
            {
                if (condition.Key == "FinacialStatements")
                {
                    path = condition.Value;
                }
            }
            if (path != "")
            {
                newFolderPath = Path.Combine(newFolderPath, path);
            }
            newFolderPath = Path.Combine(newFolderPath, fileName);
            return newFolderPath;
        }

        /// <summary>
        /// 导入Word片段
        /// </summary>
        /// <param name="bookMark"></param>
        /// <param name="fileName"></param>
        /// <returns></returns>
        private static bool LoadBookMarkContent(Bookmark bookMark, string fileName)
        {
            // Returns false only when InsertFile throws, because CombineWordCustomXml logs its own
            // errors. LoadActivePara ignores this result and checks the bookmark's text instead.
            bool flag = true;
            Range bookMarkRange = bookMark.Range;
            // The range is captured before End is widened. End is narrowed back afterwards,
            // whether or not insertion succeeds.
            bookMark.End += 1;
            
            try
            {
                // Each ProcessTimer block logs the time spent on its step.
                using (new ProcessTimer(LogHelperLocator.LogHelper, "Insert Word.", 0))
                    bookMarkRange.InsertFile(fileName);

                using (new ProcessTimer(LogHelperLocator.LogHelper, "Combine XBRL.", 0))
                CombineWordCustomXml(bookMark.Range.Document, fileName);
                
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex);
                flag = false;
            }
            finally
            {
                bookMark.End -= 1;
            }
            return flag;
        }

        /// <summary>
        /// 合并两个活动段落的XBRL文件
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="fileName"></param>
        private static void CombineWordCustomXml(Document wordDoc, string fileName)
        {
            // Any failure is logged and leaves the document's mapping unsaved while the inserted
            // text stays. This includes a fragment without a mapping part, where GetXbrlMapping
            // returns null and CombineMapping dereferences it.
            try
            {
                XbrlMapping thisMapping = new XbrlMapping(wordDoc);
                XbrlMapping newMapping = GetXbrlMapping(fileName);
                CombineMapping(thisMapping, newMapping);
                thisMapping.SaveToWord(wordDoc);
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex);
            }
        }

        /// <summary>
        /// Offsets every fragment id by the largest id already in the document, then appends the
        /// mappings. Tuple references are shifted by the same amount so items still point to their
        /// tuples. Example: with an existing maximum of 12, a fragment item with Id 3 and TupleId 1
        /// becomes Id 15, TupleId 13. Ids must be integer strings, or Convert.ToInt32 throws. With
        /// no existing mappings the offset is 0.
        /// </summary>
        private static void CombineMapping(XbrlMapping thisMapping, XbrlMapping newMapping)
        {
            int maxID = 0;
            foreach (Mapping map in thisMapping.Mappings)
            {
                if (Convert.ToInt32(map.Id) > maxID)
                {
                    maxID = Convert.ToInt32(map.Id);
                }
            }

            foreach (ItemMapping map in newMapping.ItemMappings)
            {
                ItemMapping newMap = map;
                newMap.Id = (Convert.ToInt32(map.Id) + maxID).ToString();
                if (!string.IsNullOrWhiteSpace(map.TupleId))
                {
                    newMap.TupleId = (Convert.ToInt32(map.TupleId) + maxID).ToString();
                }

                thisMapping.ItemMappings.Add(newMap);
            }

            foreach (TupleMapping map in newMapping.TupleMappings)
            {
                TupleMapping newMap = map;
                newMap.Id = (Convert.ToInt32(map.Id) + maxID).ToString();
                if (!string.IsNullOrWhiteSpace(map.TupleId))
                {
                    newMap.TupleId = (Convert.ToInt32(map.TupleId) + maxID).ToString();
                }

                thisMapping.TupleMappings.Add(newMap);
            }

        }

        private static XbrlMapping GetXbrlMapping(string file)
        {
            // FileShare.ReadWrite lets the fragment be read while another handle holds it open.
            using (FileStream fs = new FileStream(file, FileMode.Open, FileAccess.Read, FileShare.ReadWrite))
            {
                WordprocessingDocument wordprocessingDocument = WordprocessingDocument.Open(fs, false);

                List<CustomXmlPart> xmlParts = wordprocessingDocument.MainDocumentPart.CustomXmlParts.ToList();
                string mappingXmlString = null;
                // The break only exits the attribute loop, so scanning continues and the last part
                // whose schema reference equals XbrlMapping.SchemNamespace wins.
                foreach (var xmlPart in xmlParts)
                {
                    foreach (var refElem in xmlPart.CustomXmlPropertiesPart.DataStoreItem.SchemaReferences)
                    {
                        if (refElem.HasAttributes)
                        {
                            foreach (var attri in refElem.GetAttributes())
                            {
                                if (attri.LocalName == "uri" && attri.Value == XbrlMapping.SchemNamespace)
                                {
                                    StreamReader sr = new StreamReader(((OpenXmlPart)xmlPart).GetStream(), true);
                                    mappingXmlString = sr.ReadToEnd();
                                    break;
                                }
                            }
                        }
                    }
                }
                // Returns null when no part matched or the matched part was empty.
                if (!string.IsNullOrEmpty(mappingXmlString))
                {
                    return new XbrlMapping(mappingXmlString);
                }
            }
            return null;
        }
        #endregion
    }
}
