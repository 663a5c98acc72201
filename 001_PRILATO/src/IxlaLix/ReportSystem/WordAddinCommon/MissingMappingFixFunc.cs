/*
 * Detects and merges XBRL mappings that are missing from a report document, taking them from
 * extension mapping files named in the document's bookmark data. GetExtFiles finds the template
 * config's "_DataType" condition item that matches the document's FinacialStatement, then collects
 * the part names of bookmark cases tagged with that value. NeedFix loads each such file found
 * under the extension directory and reports a gap when any file shares no item with the document's
 * mapping. Fix merges those files in through CombineMapping and saves the combined mapping back
 * into the document.
 */
namespace IxlaLix.ReportSystem.WordAddinCommon
{
    using System;
    using System.Collections.Generic;
    using System.IO;
    using System.Linq;
    using System.Windows;
    using PRILATO.Common;
    using PRILATO.Common.Utils.Logger;
    using NetOffice.WordApi;
    using XBRLKernel;

    internal class MissingMappingFixFunc
    {
        public static bool NeedFix(Document wordDoc)
        {
            try
            {
                List<string> extFiles = GetExtFiles(wordDoc);
                if (extFiles == null || extFiles.Count == 0)
                {
                    return false;
                }

                var dc = DocumentContext.GetContext(wordDoc);
                XbrlMapping mapping = new XbrlMapping(wordDoc);
                bool mappingExists = true;

                // Missing files and files that load as null are skipped and count as present; the
                // &= makes one unmatched file enough to return true.
                foreach (var extFile in extFiles)
                {
                    var extDir = ReportConfigExt.GetExtDir(dc.ReportConfig);

                    var path = Path.Combine(extDir, dc.FinacialStatement, extFile);
                    if (File.Exists(path))
                    {
                        XbrlMapping newMapping = XbrlUtils.GetXbrlMapping(path);
                        if (newMapping != null)
                        {
                            bool newMappingExists = MappingExists(mapping, newMapping);
                            mappingExists &= newMappingExists;
                        }
                    }
                }

                return !mappingExists;
            }
            catch (Exception e)
            {
                LogHelper.LogErrMsg(e);
                // On any error the failure is logged and no fix is reported as needed.
                return false;
            }
        }

        public static void Fix(Document wordDoc)
        {
            try
            {
                var extFiles = GetExtFiles(wordDoc);
                // Once any extension file is listed, the mapping is saved and success is shown,
                // even if every file was already present and nothing was merged.
                if (extFiles != null && extFiles.Count > 0)
                {
                    var dc = DocumentContext.GetContext(wordDoc);
                    XbrlMapping mapping = new XbrlMapping(wordDoc);

                    foreach (var extFile in extFiles)
                    {
                        var extDir = ReportConfigExt.GetExtDir(dc.ReportConfig);

                        var path = Path.Combine(extDir, dc.FinacialStatement, extFile);
                        if (File.Exists(path))
                        {
                            XbrlMapping newMapping = XbrlUtils.GetXbrlMapping(path);
                            if (newMapping != null)
                                CombineMapping(mapping, newMapping);
                        }
                    }

                    mapping.SaveToWord(wordDoc);
                    MessageBox.Show("Partial mapping relationship is fixed.");
                }
            }
            catch (Exception e)
            {
                LogHelper.LogErrMsg(e);
                // Errors are logged and their message is shown to the user.
                MessageBox.Show(e.Message);
            }
        }

        static List<string> GetExtFiles(Document wordDoc)
        {
            var templateName = WordHelper.GetTemplateName(wordDoc);
            var info = new XbrlInfo(wordDoc);
            var config = XbrlUtils.GetConfig(info.ReportCode, templateName);
            // Each missing step (config, conditions, the "_DataType" condition, or an item equal
            // to FinacialStatement) returns null, which both callers treat as nothing to do.
            if (config == null)
            {
                return null;
            }
            if (config.Conditions == null || config.Conditions.Count == 0)
            {
                return null;
            }

            var dc = DocumentContext.GetContext(wordDoc);
            var condition = config.Conditions.FirstOrDefault(c => c.Name == "_DataType");
            if (condition == null)
            {
                return null;
            }
            var conditionItem = condition.Items.FirstOrDefault(i => i.Value == dc.FinacialStatement);
            if (conditionItem == null)
                return null;

            // The value passed on equals dc.FinacialStatement, because the item was matched on it.
            return GetExtFiles(wordDoc, conditionItem.Value);
        }

        static List<string> GetExtFiles(Document wordDoc, string caseValue)
        {
            var xbrlBookmark = WordHelper.GetXbrlBookmarkFromCustomXML(wordDoc);
            // A null bookmark list returns null, and cases with no condition list are skipped. A
            // part name shared by several cases is listed more than once. On a repeat,
            // CombineMapping finds the items already merged and skips the file.
            var bookmarks = xbrlBookmark.BookmarkList;
            if (bookmarks == null)
                return null;

            var extFiles = new List<string>();
            foreach (var bm in bookmarks)
            {
                foreach (var c in bm.CaseList)
                {
                    if (c.ConditionList != null && c.ConditionList.ContainsKey("_DataType") &&
                        c.ConditionList["_DataType"] == caseValue)
                    {
                        extFiles.Add(c.PartName);
                    }
                }
            }
            return extFiles;
        }

        static void CombineMapping(XbrlMapping thisMapping, XbrlMapping newMapping)
        {
            // The whole new mapping is skipped if any single item in it already matches.
            if (MappingExists(thisMapping, newMapping))
                return;

            #region 同文件下不同窗体，ID 有冲突的处理

            // New IDs are shifted by the largest existing ID. With a maximum of 120, an item with
            // Id "5" and TupleId "3" becomes "125" and "123". IDs that do not parse as integers
            // throw, and Fix reports the error.
            int maxid = 0;
            foreach (var mapping in thisMapping.Mappings)
            {
                if (Convert.ToInt32(mapping.Id) > maxid)
                {
                    maxid = Convert.ToInt32(mapping.Id);
                }
            }
            foreach (var i in newMapping.ItemMappings)
            {
                var newItem = i;
                newItem.Id = (Convert.ToInt32(i.Id) + maxid).ToString();
                if (!string.IsNullOrWhiteSpace(i.TupleId))
                {
                    newItem.TupleId = (Convert.ToInt32(i.TupleId) + maxid).ToString();
                }
                thisMapping.ItemMappings.Add(newItem);
            }
            foreach (var tuple in newMapping.TupleMappings)
            {
                var newTuple = tuple;
                newTuple.Id = (Convert.ToInt32(tuple.Id) + maxid).ToString();
                if (!string.IsNullOrWhiteSpace(tuple.TupleId))
                {
                    newTuple.TupleId = (Convert.ToInt32(tuple.TupleId) + maxid).ToString();
                }
                thisMapping.TupleMappings.Add(tuple);
            }

            #endregion
        }

        static bool MappingExists(XbrlMapping thisMapping, XbrlMapping newMapping)
        {
            // Returns true as soon as one new item matches an existing one on ContextId, EleName
            // and CCid, so a partial overlap counts as already present. A new mapping with no
            // items returns false.
            foreach (var newItemMapping in newMapping.ItemMappings)
            {
                if (thisMapping.ItemMappings.Any(m => m.ContextId == newItemMapping.ContextId &&
                                                      m.EleName == newItemMapping.EleName &&
                                                      m.CCid == newItemMapping.CCid)
                    )
                {
                    return true;
                }
            }
            return false;
        }
    }
}
