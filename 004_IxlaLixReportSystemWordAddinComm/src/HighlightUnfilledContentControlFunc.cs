/*
 * Shows or hides a yellow mark on the unfilled content controls of a Word report, and remembers
 * for each document whether the mark is on. Documents with styles whose local name starts with
 * "ft样式" are marked by setting those styles' paragraph shading to yellow. Documents without such
 * styles fall back to highlighting the text of content controls that still show placeholder text.
 * IsHighlighted answers from a dictionary cache and fills it on the first request by reading the
 * style shading; Update writes the cache and then the document. Both run under one static lock, so
 * lookups and updates never interleave.
 */
using System;
using System.Collections.Generic;

using IxlaLix.ReportSystem.Common;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// 对未填报的内容控件黄色底色标识
    /// 一般对于实际报告文档，确认填报信息已完整后，进行此项操作，预览所有表格，查看未填报信息
    /// </summary>
    public class HighlightUnfilledContentControlFunc
    {
        /// <summary>
        /// Guards highlightDic; each public method holds it for its whole run.
        /// </summary>
        private static object syncObj;
        /// <summary>
        /// Maps a document proxy to its last known highlight state; no member of this class removes
        /// entries.
        /// </summary>
        private static Dictionary<Document, bool> highlightDic;

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        static HighlightUnfilledContentControlFunc()
        {
            highlightDic = new Dictionary<Document, bool>();
            syncObj = new object();
        }

        /// <summary>
        /// 是否已经应用高亮显示
        /// </summary>
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static bool IsHighlighted(Document wordDoc)
        {
            lock (syncObj)
            {
                // A linear scan with == rather than a key lookup. An exception during a comparison
                // is ignored and the scan moves on.
                foreach (var kv in highlightDic)
                {
                    try
                    {
                        if (kv.Key == wordDoc)
                        {
                            return kv.Value;
                        }
                    }
                    catch
                    {
                    }
                }

                // On a miss, the state is read from the document's styles and cached under a
                // duplicated proxy rather than the caller's wordDoc object.
                Document wordDocProxy = WordHelper.DuplicateDocProxy(wordDoc);
                bool highlighted = GetIsHighlighted(wordDocProxy);
                highlightDic.Add(wordDocProxy, highlighted);

                return highlighted;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static bool GetIsHighlighted(Document wordDoc)
        {
            try
            {
                using (Styles wordDocStyles = wordDoc.Styles)
                {
                    Style wordStyle = null;
                    // Only the first matching style is checked; the document counts as highlighted
                    // only when that style's paragraph shading is exactly wdColorYellow.
                    foreach (Style style in wordDocStyles)
                    {
                        if (!string.IsNullOrEmpty(style.NameLocal) && style.NameLocal.StartsWith("ft样式", StringComparison.OrdinalIgnoreCase))
                        {
                            wordStyle = style;
                            break;
                        }
                    }

                    if (wordStyle == null)
                    {
                        return false;
                    }

                    // 没有黄色填充色，就说明不是高亮
                    if (wordStyle.ParagraphFormat.Shading.BackgroundPatternColor == WdColor.wdColorYellow)
                    {
                        return true;
                    }

                    return false;
                }
            }
            catch
            {
                // Any error while reading styles or shading yields false, and that false is cached
                // by IsHighlighted.
                return false;
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public static void Update(NetOffice.WordApi.Document wordDoc, bool highlightUnfilledCC)
        {
            lock (syncObj)
            {
                // The cache is updated before the document, so IsHighlighted reports the requested
                // state even if UpdateDoc then throws.
                UpdateDic(wordDoc, highlightUnfilledCC);
                UpdateDoc(wordDoc, highlightUnfilledCC);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void UpdateDic(Document wordDoc, bool highlightUnfilledCC)
        {
            bool found = false;
            
            foreach(var kv in highlightDic)
            {
                try
                {
                    if (kv.Key == wordDoc)
                    {
                        highlightDic[kv.Key] = highlightUnfilledCC;
                        found = true;
                        break;
                    }
                }
                catch
                {
                }
            }

            // With no matching key, a duplicated proxy is added, as IsHighlighted does, so later
            // lookups find this entry.
            if (!found)
            {
                Document wordDocProxy = WordHelper.DuplicateDocProxy(wordDoc);
                highlightDic.Add(wordDocProxy, highlightUnfilledCC);
            }
        }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        private static void UpdateDoc(Document wordDoc, bool highlightUnfilledCC)
        {
            using (Application wordApp = wordDoc.Application)
            {
                try
                {
                   
                    // Screen updating stays off during the bulk style or range edits and is
                    // restored in finally.
                    wordApp.ScreenUpdating = false;

                    List<Style> FTStyles = new List<Style>();
                    using (Styles wordDocStyles = wordDoc.Styles)
                    {
                        foreach (Style style in wordDocStyles)
                        {
                            if (!string.IsNullOrEmpty(style.NameLocal) && style.NameLocal.StartsWith("ft样式", StringComparison.OrdinalIgnoreCase))
                            {
                                FTStyles.Add(style);

                            }
                        }

                        // Every matching style gets the same color: yellow to mark, and
                        // wdColorAutomatic to clear.
                        if (FTStyles.Count > 0)
                        {
                            WdColor color;
                            if (highlightUnfilledCC)
                            {
                                color = WdColor.wdColorYellow;
                            }
                            else
                            {
                                color = WdColor.wdColorAutomatic;
                            }

                            foreach (Style wordStyle in FTStyles)
                            {
                                wordStyle.ParagraphFormat.Shading.BackgroundPatternColor = color;
                            }
                        }
                    }

                    if (FTStyles.Count == 0)
                    {
                        // 更老版本的报告中，并没有ft样式，那么就通过内容控件占位符文本的方式高亮
                        bool formsDesign = wordDoc.FormsDesign;

                        if (!formsDesign)
                        {
                            wordDoc.ToggleFormsDesign();
                        }
                        if (highlightUnfilledCC)
                        {
                            foreach (ContentControl cc in WordHelper.GetAllContentControls(wordDoc))
                            {
                                try
                                {
                                    // Only controls still showing placeholder text are marked, and
                                    // only when their range holds no further content controls, so
                                    // controls that wrap others are skipped.
                                    if (cc.ShowingPlaceholderText)
                                    {
                                        using (Range range = cc.Range)
                                        {
                                            if (range.ContentControls.Count == 0)
                                            {
                                                range.HighlightColorIndex = WdColorIndex.wdYellow;
                                            }
                                        }

                                    }
                                }
                                catch
                                {
                                }

                            }
                        }
                        else
                        {
                            // Clearing sets a white highlight on every control with no nested
                            // controls, regardless of placeholder state, so filled controls are
                            // set to white as well.
                            foreach (ContentControl cc in WordHelper.GetAllContentControls(wordDoc))
                            {
                                try
                                {
                                    using (Range range = cc.Range)
                                    {
                                        if (range.ContentControls.Count == 0)
                                        {
                                            range.HighlightColorIndex = WdColorIndex.wdWhite;

                                        }
                                    }

                                }
                                catch
                                {
                                }

                            }

                        }

                        if (!formsDesign)
                        {
                            wordDoc.ToggleFormsDesign();
                        }

                    }

                }
                finally
                {
                    // Runs even when an edit above throws, so Word's display is always turned back
                    // on.
                    wordApp.ScreenUpdating = true;
                }
            }

        }
    }
}
