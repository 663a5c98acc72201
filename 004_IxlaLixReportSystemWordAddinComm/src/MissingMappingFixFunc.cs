/*
 * Detects and repairs XBRL mappings in a Word report that lack the entries held in extra mapping
 * files. GetExtFiles finds the "FinacialStatementLast" condition in the report config and matches
 * it against the document's FinacialStatement value. It then collects the PartName of every
 * bookmark case carrying that same condition value. NeedFix and Fix resolve each name to a file
 * under the config's ext directory, in a subfolder named after FinacialStatement. NeedFix only
 * tests each loaded mapping with MappingExists, while Fix merges each one with CombineMapping and
 * writes the result back to the document.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Windows;

using NetOffice.WordApi;

using IxlaLix.ReportSystem.Common;
namespace IxlaLix.ReportSystem.WordAddinCommon
{

    /// <summary>
    /// 提供关于 MissingMappingFixFunc 的功能。
    /// </summary>
    public class MissingMappingFixFunc
    {
        /// <summary>
        /// 判断是否需要修复
        /// </summary>
        /// <param name="wordDoc">Word文档</param>
        /// <returns>是否需要修复</returns>
        public static bool NeedFix(Document wordDoc)
        {
            // Any exception is logged and reported as "no fix needed", so a broken config or
            // document never triggers a repair prompt.
            try
            {
                //获取所有符合条件的附加块
                //根据报告类型获取附加块
                List<string> extFiles = GetExtFiles(wordDoc);
                // Null comes back when the config, the condition, the matching condition item or
                // the bookmark list is absent.
                if (extFiles == null || extFiles.Count == 0)
                {
                    return false;
                }
                DocumentContext dc = DocumentContext.GetContext(wordDoc);
                //获取该文档的所有映射信息
                XbrlMapping thisMapping = new XbrlMapping(wordDoc);
                //假设所有映射都已经存在
                bool allFilesExist = true;
                //遍历所有附加块，找出是否存在未映射
                foreach (string s in extFiles)
                {
                    // Files that do not exist, or that load as null, are skipped, so they can
                    // never make the result true.
                    string extMappingFile = Path.Combine(dc.ReportConfig.GetExtDir(), dc.FinacialStatement, s);
                    if (File.Exists(extMappingFile))
                    {
                        XbrlMapping extMapping = XbrlUtils.GetXbrlMapping(extMappingFile);
                        if (extMapping != null)
                        {
                            //判断映射是否存在
                            bool itemExists = MappingExists(thisMapping, extMapping);
                            // Once any file gives false, the flag stays false for the rest of the
                            // loop.
                            allFilesExist = allFilesExist && itemExists;
                        }
                    }
                }
                //如果有任何一项不匹配，就返回正确
                return !allFilesExist;
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex);
                return false;
            }
        }

        /// <summary>
        /// 修补映射
        /// </summary>
        /// <param name="wordDoc">Word文档</param>
        public static void Fix(Document wordDoc)
        {
            try
            {
                // When no extra files apply, nothing is changed and no message is shown.
                List<string> extFiles = GetExtFiles(wordDoc);
                if (extFiles != null && extFiles.Count > 0)
                {
                    DocumentContext dc = DocumentContext.GetContext(wordDoc);
                    //获取该文档的所有映射信息
                    XbrlMapping thisMapping = new XbrlMapping(wordDoc);

                    foreach (string s in extFiles)
                    {
                        string extMappingFile = Path.Combine(dc.ReportConfig.GetExtDir(), dc.FinacialStatement, s);
                        if (File.Exists(extMappingFile))
                        {
                            XbrlMapping extMapping = XbrlUtils.GetXbrlMapping(extMappingFile);
                            if (extMapping != null)
                            {
                                // Merges run in extFiles order, and each merge recomputes the
                                // highest Id from the mapping already extended by earlier files.
                                CombineMapping(thisMapping, extMapping);
                            }
                        }
                    }

                    // Saving to Word happens only after every file merges, so an exception during
                    // the loop leaves the document's stored mapping untouched.
                    thisMapping.SaveToWord(wordDoc);
                    MessageBox.Show("修复成功！\r\n请保存文档以使改动生效。");
                }
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex);
                MessageBox.Show(ex.Message);
            }

        }

        /// <summary>
        /// 给予一个Word文档，返回会影响该Word文档的所有映射文件。
        /// </summary>
        /// <param name="wordDoc">需要分析的Word文件</param>
        /// <returns>会影响该Word文档的所有映射文件名</returns>
        private static List<string> GetExtFiles(Document wordDoc)
        {
            //获取当前文档的类型
            string templateName = WordHelper.GetTemplateName(wordDoc);
            // XbrlInfo supplies the ReportCode that, together with the template name, selects the
            // report configuration.
            XbrlInfo info = new XbrlInfo(wordDoc);
            ReportConfig cfg = XbrlUtils.GetConfig(info.ReportCode, templateName);
            if (cfg == null)
            {
                //无法获取报告配置信息
                return null;
            }
            if (cfg.Conditions == null || cfg.Conditions.Count == 0)
            {
                return null;
            }

            DocumentContext dc = DocumentContext.GetContext(wordDoc);

            //在这个报告中查找是否在该文档的条件下存在额外的映射
            IxlaLix.ReportSystem.Common.Condition c = cfg.Conditions.FirstOrDefault(cond => cond.Name == "FinacialStatementLast");
            if (c == null)
            {
                return null;
            }
            //匹配符合条件的项目
            ConditionItem ci = c.Items.FirstOrDefault(i => i.Value == dc.FinacialStatement);
            if (ci == null)
            {
                return null;
            }
            //找到所有符合条件的额外映射文件
            return GetExtFiles(wordDoc, ci.Value);
        }

        /// <summary>
        /// 给予一个Word文档以及指定的条件值，
        /// 返回所有正确的映射文件名。
        /// </summary>
        /// <param name="wordDoc">需要分析的Word文档</param>
        /// <param name="caseValue">CaseValue</param>
        /// <returns>会影响该Word文档的所有映射文件名</returns>
        private static List<string> GetExtFiles(Document wordDoc, string caseValue)
        {
            List<XBookmark> list = WordHelper.GetXbrlBookmarkFromCustomXML(wordDoc).BookmarkList;
            if (list == null)
            {
                return null;
            }

            //附加映射文件
            List<string> extFiles = new List<string>();
            //查找符合条件的映射文件，并获取    
            foreach (XBookmark b in list)
            {
                foreach (Case c in b.CaseList)
                {
                    // A case counts only if its condition dictionary has this key with exactly the
                    // given value; the same PartName can be added several times when several cases
                    // share it.
                    if (c.ConditionList != null &&
                        c.ConditionList.ContainsKey("FinacialStatementLast") &&
                        c.ConditionList["FinacialStatementLast"] == caseValue)
                    {
                        extFiles.Add(c.PartName);
                    }
                }
            }

            return extFiles;
        }


        /// <summary>
        /// 把NewMapping合并到ThisMapping中
        /// </summary>
        /// <param name="thisMapping">原映射</param>
        /// <param name="newMapping">新映射</param>
        private static void CombineMapping(XbrlMapping thisMapping, XbrlMapping newMapping)
        {
            // If even one item of the new mapping already matches, the whole new mapping is
            // skipped.
            if (MappingExists(thisMapping, newMapping))
            {
                //如果所有映射都已经存在
                return;
            }

            //找到原映射的最大ID
            int maxId = 0;
            // Ids are parsed with Convert.ToInt32, so they must be numeric strings or an exception
            // reaches the caller's catch block.
            foreach (Mapping m in thisMapping.Mappings)
            {
                if (Convert.ToInt32(m.Id) > maxId)
                {
                    maxId = Convert.ToInt32(m.Id);
                }
            }

            //将新映射中的项目加入原映射中
            //ItemMapping
            foreach (ItemMapping item in newMapping.ItemMappings)
            {
                //生成新Id
                ItemMapping itemClone = item;
                // Each Id is offset by maxId to avoid collisions; with maxId 40, Id "3" becomes
                // "43" and TupleId "2" becomes "42", keeping references in line with the shifted
                // tuple Ids.
                itemClone.Id = (Convert.ToInt32(item.Id) + maxId).ToString();
                //如果ItemMapping的TupleId不为空，那么也为其生成一个新ID
                if (!string.IsNullOrWhiteSpace(item.TupleId))
                {
                    itemClone.TupleId = (Convert.ToInt32(item.TupleId) + maxId).ToString();
                }
                thisMapping.ItemMappings.Add(itemClone);
            }

            //TupleMapping
            foreach (TupleMapping item in newMapping.TupleMappings)
            {
                // Tuple mappings are shifted by the same offset, so item TupleIds still point at
                // the right tuples; the objects in newMapping are modified before being added.
                item.Id = (Convert.ToInt32(item.Id) + maxId).ToString();
                if (!string.IsNullOrWhiteSpace(item.TupleId))
                {
                    item.TupleId = (Convert.ToInt32(item.TupleId) + maxId).ToString();
                }
                thisMapping.TupleMappings.Add(item);
            }
        }

        /// <summary>
        /// 判断新映射的项目是否已经存在
        /// </summary>
        /// <param name="thisMapping">原映射</param>
        /// <param name="newMapping">新映射</param>
        /// <returns>新映射的项目是否已经存在？</returns>
        private static bool MappingExists(XbrlMapping thisMapping, XbrlMapping newMapping)
        {
            // Returns true as soon as any new item matches an existing one on ContextId, EleName
            // and CCid together; an empty ItemMappings list yields false.
            foreach (ItemMapping newItem in newMapping.ItemMappings)
            {
                //只要有一个项目的ContextId、EleName和CCid都与之相等，则可以认为映射已经存在
                if (thisMapping.ItemMappings.Any(m => m.ContextId == newItem.ContextId &&
                    m.EleName == newItem.EleName &&
                    m.CCid == newItem.CCid))
                {
                    return true;
                }
            }
            return false;
        }
    }
}
