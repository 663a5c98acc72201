/*
 * Builds a navigation tree for a Word document from three kinds of entries: paragraphs with an
 * outline level, found with Word's Find; sections, which are content controls whose tag equals a
 * mapping element's Id; and, on request, named bookmarks. The flat entries go through
 * MergeAndSort, where a heading inside a section is folded into that section.
 * GetHierarchicalHeaders then orders them by start position and nests them by level, fetching each
 * section's child mappings from the document as it builds that node. When a standard
 * DocumentMapInfo is passed, mapping sections with no content control in the document are added
 * afterwards as Deleted nodes, placed among their siblings in the order the standard map gives.
 * All methods are static and share no state; the nodes they return are mutable objects that later
 * steps change in place.
 */
using PRILATO.Common.WordAddin;
using PRILATO.Common.Utils;
using PRILATO.Common.XbrlMapping;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// Holds only nested node types and static methods; the empty constructor sets up nothing.
    /// </summary>
    class DocumentMap
    {
        public DocumentMap()
        {
        }

        /// <summary>
        /// Common shape of every tree entry. RangeStart and RangeEnd are character positions copied
        /// from the Word range when the entry is built, so sorting and containment tests read plain
        /// ints instead of calling into Word again.
        /// </summary>
        internal abstract class HeaderBase
        {
            /// <summary>
            /// Smaller means higher in the tree. Headings carry their outline level (1 to
            /// maxLevel), sections start at maxLevel + 1 or one below their parent section, and
            /// bookmarks use int.MaxValue.
            /// </summary>
            public int Level;
            public int RangeStart;
            public int RangeEnd;
            /// <summary>
            /// Null for bookmarks and for Deleted entries, which are created without any Word
            /// range.
            /// </summary>
            public Range Range;
            public bool Deleted;//删除的但在标准baobiao中有的
            /// <summary>
            /// MergeAndSort drops headings that have false here; sections and bookmarks keep their
            /// entries either way.
            /// </summary>
            public bool InMainStory;//有的文档中有两个story, 有时有些Header,在main story中不存在，而在第二个story里出现，有的工具需要去除这些Header

            /// <summary>
            /// Sort key used by every OrderBy in this class. Entries outside the main story all map
            /// to 0, so they come before main-story entries, and LINQ's OrderBy is stable, so they
            /// keep their relative order. Example: a heading from another story at 500 sorts as 0
            /// and comes before a main-story section at 120.
            /// </summary>
            public int AdjuestedRangeStartForSort
            {
                get
                {
                    if (InMainStory)
                        return RangeStart;
                    else
                        return 0;
                }
            }
        }

        /// <summary>
        /// Either an outline-level paragraph found by GetCertainLevelHeaders, or a Deleted
        /// placeholder built by InsertDeletedSection that has Text but no Range.
        /// </summary>
        internal class HeaderInfo : HeaderBase
        {
            /// <summary>
            /// Header的内容区域
            /// </summary>
            public string Text;

            /// <summary>
            /// TryGetMatched compares this with DocumentHeader.Title to find the same heading both
            /// in this tree and in the standard map.
            /// </summary>
            public string TextWithoutNumber
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return GetTitleWithoutNumber(Text);
                }
            }

            /// <summary>
            /// Removes leading numbering with six anchored patterns, each run once and in order, so
            /// a prefix made of two kinds of numbering can be peeled off in two steps. Example:
            /// "(一)1、收入" loses "(一)" to the third pattern and "1、" to the fourth, leaving "收入".
            /// </summary>
            [MethodImpl(MethodImplOptions.NoInlining)]
            private static string GetTitleWithoutNumber(string title)
            {
                // Null and empty come back as they are, so callers comparing titles get null
                // rather than an exception.
                if (string.IsNullOrEmpty(title))
                    return title;

                //去除编号
                string titleWithoutNum = System.Text.RegularExpressions.Regex.Replace(title, @"^[\(（][ivxIVX]+[\)）]", "");
                // Roman numerals with a dot, e.g. "iv." in "iv.Scope".
                titleWithoutNum = System.Text.RegularExpressions.Regex.Replace(titleWithoutNum, @"^[ivxIVX]+[.．]", "");
                titleWithoutNum = System.Text.RegularExpressions.Regex.Replace(titleWithoutNum, @"^[\(（][一二三四五六七八九a-zA-Z]+[\)）]", ""); ;
                // A single Chinese numeral, digit or letter followed by separators: "3、概述" becomes
                // "概述", and "A. Intro" becomes "Intro".
                titleWithoutNum = System.Text.RegularExpressions.Regex.Replace(titleWithoutNum, @"^([一二三四五六七八九]|\d|[a-zA-Z])[、.．\s]+", "");
                // Multi-digit numbers followed by separators. The previous step leaves these alone
                // because it takes only one character: "12. Revenue" becomes "Revenue".
                titleWithoutNum = System.Text.RegularExpressions.Regex.Replace(titleWithoutNum, @"^[\d+]+[\s、.．]+", "");
                // Hyphenated numbers followed by whitespace, e.g. "1-2 Policies" becomes
                // "Policies".
                titleWithoutNum = System.Text.RegularExpressions.Regex.Replace(titleWithoutNum, @"^[\d+]+(-[\d+])+[\s]+", "");

                return titleWithoutNum;
            }

            /// <summary>
            /// 包括编号的header文本
            /// </summary>
            public string FormatedText
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    // Deleted placeholders have no Range, so they fall back to the bare text.
                    if (Range == null)
                        return Text;
                    try
                    {
                        // ListString is the numbering Word renders in front of the paragraph. The
                        // using block disposes the NetOffice proxy for ListFormat after it is
                        // read.
                        using (var listFormat = Range.ListFormat)
                            return listFormat.ListString + this.Text;
                    }
                    catch
                    {
                        // If reading the list format from Word fails, the bare text is returned
                        // instead of an exception.
                        return Text;
                    }
                }
            }
        }


        /// <summary>
        /// Either a content-control section or a Deleted section copied from the standard map.
        /// Mapping links it to its mapping element. Section and Tuple below are typed views of that
        /// same reference, and at most one of them is non-null.
        /// </summary>
        internal class SectionInfo : HeaderBase
        {
            /// <summary>
            /// 和章节对应的map节点
            /// </summary>
            public MappingElementBase Mapping;

            /// <summary>
            /// A flag set. GetSections and the deleted-section builders combine Flexible, Deletable
            /// and Tuple with |, and callers test bits with &amp;, e.g. (Type &amp;
            /// SectionType.Tuple) &gt; 0.
            /// </summary>
            public SectionType Type;

            public PRILATO.Common.XbrlMapping.Section Section
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return Mapping as PRILATO.Common.XbrlMapping.Section; }
            }


            public PRILATO.Common.XbrlMapping.Tuple Tuple
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return Mapping as PRILATO.Common.XbrlMapping.Tuple; }
            }


            /// <summary>
            /// The section title or the tuple label, depending on which kind Mapping holds; null
            /// when it is neither.
            /// </summary>
            public string Title
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    if (Section != null)
                        return Section.Title;
                    else if (Tuple != null)
                        return Tuple.Label;
                    else
                        return null;
                }
            }

            /// <summary>
            /// 包括编号的
            /// </summary>
            public string FormatedTitle
            {
                // ListFormat is filled only by MergeAndSort, from a heading lying inside the
                // section. While it is null, the concatenation yields just Title.
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    try
                    {
                        return ListFormat + Title;
                    }
                    catch
                    {
                        return Title;
                    }
                }
            }

            /// <summary>
            /// Backing field for ListFormat; it stays null until a numbered heading is merged into
            /// the section.
            /// </summary>
            private string listFormat;
            public string ListFormat
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get { return listFormat; }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set { listFormat = value; }
            }


            /// <summary>
            /// Setting ContentControl also caches its ID in ContentControlId, so the id can be read
            /// later without another call into Word.
            /// </summary>
            private NetOffice.WordApi.ContentControl contentControl;
            public NetOffice.WordApi.ContentControl ContentControl
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get
                {
                    return contentControl;
                }
                [MethodImpl(MethodImplOptions.NoInlining)]
                set
                {
                    contentControl = value;

                    if (contentControl != null)
                    {
                        // If reading ID from Word throws, the error is swallowed and
                        // ContentControlId keeps whatever value it had before.
                        try
                        {
                            this.ContentControlId = contentControl.ID;
                        }
                        catch
                        {
                        }
                    }
                }
            }

            /// <summary>
            /// Written only through the ContentControl setter. Deleted sections never get a
            /// control, so for them it stays null.
            /// </summary>
            public string ContentControlId
            {
                [MethodImpl(MethodImplOptions.NoInlining)]
                get;
                [MethodImpl(MethodImplOptions.NoInlining)]
                private set;
            }
            }

        /// <summary>
        /// A named bookmark picked by GetBookmarks; it has positions but no Range.
        /// </summary>
        internal class BookmarkInfo : HeaderBase
        {
            public string Name;
        }

        /// <summary>
        /// Tree node. SubHeaders is left null, not empty, for nodes without children. The exception
        /// is placeholder containers created in InsertDeletedSection, which start with an empty
        /// list.
        /// </summary>
        internal class HierarchicalHeaderInfo
        {
            public HeaderBase Header;
            public List<HierarchicalHeaderInfo> SubHeaders;
        }

        /// <summary>
        /// 获取层次化的header（包括标题及章节）的目录。
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="bookmarkNames"></param>
        /// <param name="standardMap">如存在该参数，则处理被删除的章节</param>
        /// <param name="maxLevel"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static List<HierarchicalHeaderInfo> GetHierarchicalHeadersAndSections(Document wordDoc, Mapping mapping, List<string> bookmarkNames = null, DocumentMapInfo standardMap = null, int maxLevel = 3)
        {
            // Headings for levels 1 to maxLevel, top-level sections and optional bookmarks are
            // collected into one flat list and nested by GetHierarchicalHeaders. Only then is the
            // tree patched with deleted sections, because the patching steps look up existing
            // nodes in the finished tree.
            List<HeaderInfo> headers = new List<HeaderInfo>();

            //获取所有标题
            for (int i = 1; i <= maxLevel; i++)
                headers.AddRange(GetCertainLevelHeaders(wordDoc, i));

            //获取所有章节
            var sections = GetSections(wordDoc, mapping.HierarchicalMappings, maxLevel + 1);

            //合并所有标题及章节
            List<HeaderBase> allHeadersAndSections = new List<HeaderBase>();
            // Top-level sections arrive with level maxLevel + 1 (4 with the default of 3), one
            // below the deepest heading. MergeAndSort lowers a section to the level of a heading
            // found inside it.
            allHeadersAndSections.AddRange(headers);
            allHeadersAndSections.AddRange(sections);

            //获取书签
            if (bookmarkNames != null)
            {
                var bookmarks = GetBookmarks(wordDoc, bookmarkNames);
                allHeadersAndSections.AddRange(bookmarks);
            }

            //生成层次化的resheaders
            var hierarchicalHeaders = GetHierarchicalHeaders(allHeadersAndSections, wordDoc);

            // Both passes insert into the tree in place. MergeDeletedSections walks all mapping
            // elements and their children; MergeDeletedSectionsInTuple then looks inside each
            // tuple section present in the document.
            if (standardMap != null)
            {
                //处理被删除的章节
                MergeDeletedSections(hierarchicalHeaders, mapping.HierarchicalMappings, standardMap);

                MergeDeletedSectionsInTuple(hierarchicalHeaders, mapping, standardMap);
            }

            return hierarchicalHeaders;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static List<HeaderInfo> GetHeaders(Document wordDoc, int maxLevel = 3, bool sort = false)
        {
            // Without sort, the list is grouped by level: all level-1 headings in document order,
            // then all level-2 headings, and so on.
            List<HeaderInfo> headers = new List<HeaderInfo>();

            for (int i = 1; i <= maxLevel; i++)
                headers.AddRange(GetCertainLevelHeaders(wordDoc, i));

            // The stable sort on AdjuestedRangeStartForSort interleaves the levels back into
            // document order, with non-main-story headings first.
            if (sort)
                headers = headers.OrderBy(h => h.AdjuestedRangeStartForSort).ToList();

            return headers;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        internal static List<HierarchicalHeaderInfo> GetHierarchicalHeaders(Document wordDoc, int maxLevel = 3)
        {
            // Headings only, with no sections or bookmarks. The list is left unsorted here because
            // GetHierarchicalHeaders sorts it through MergeAndSort.
            var allHeaders = GetHeaders(wordDoc, maxLevel);

            List<HeaderBase> baseHeaders = new List<HeaderBase>();
            baseHeaders.AddRange(allHeaders);

            return GetHierarchicalHeaders(baseHeaders, wordDoc);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<HeaderInfo> GetCertainLevelHeaders(Document wordDoc, int level)
        {
            // Searches the whole document for paragraphs whose outline level equals level. Each
            // successful Execute moves rg onto the match, as Word's Find does when run from a
            // Range, so the loop reads the current match from rg.
            var docContent = wordDoc.Content;
            List<HeaderInfo> res = new List<HeaderInfo>();

            var rg = docContent;
            var find = rg.Find;
            find.ClearFormatting();
            // Empty search text with Format = true makes Find match only on the paragraph
            // formatting set here. ClearFormatting first removes formatting criteria left over
            // from an earlier search.
            find.Text = "";
            find.ParagraphFormat.OutlineLevel = (WdOutlineLevel)level;
            // wdFindStop ends the loop at the end of the document instead of wrapping back to the
            // start.
            find.Wrap = WdFindWrap.wdFindStop;
            find.Forward = true;
            find.Format = true;

            using (new ProcessTimer(Logger.LogHelper, "获取标题", 0))
            {
                while (find.Execute())
                {
                    // The whole first paragraph of the match is copied with Duplicate, so the
                    // stored range stays put while rg keeps moving to later matches.
                    var range = rg.Paragraphs[1].Range.Duplicate;
                    WordHelper.ResetParentObject(range, wordDoc);

                    HeaderInfo headingInfo = new HeaderInfo()
                    {
                        Range = range,
                        Level = (int)rg.ParagraphFormat.OutlineLevel,//从ListParagraphFormat取到有可能是错的，以字体为准，有时候某些位置下标题为Normal，但内部用ListParagraphFormat来写
                        RangeStart = range.Start,
                        RangeEnd = range.End,
                        Text = rg.Paragraphs[1].Range.Text,
                        InMainStory = range.StoryType == WdStoryType.wdMainTextStory
                    };

                    //去除所有空白字符后，如长度为0，则将其过滤，因为我们很多有Header样式的行，而这一行却是空的，所以有时候不得不用空格来填充，但是这样影响生成书签导航树
                    var textWithoutSpaceAndNumber = System.Text.RegularExpressions.Regex.Replace(headingInfo.Text, @"[\(（][\d]+[)）][、\s]+|[\(（][ivxIVX]+[\)）][、\s]+|[ivxIVX]+[.．][、\s]+|[\(（][一二三四五六七八九a-zA-Z]+[\)）][、\s]+|([一二三四五六七八九]|\d|[a-zA-Z])[、.．\s]+|[\d+][\s、.．]+|[\d+](-[\d+])+[\s]+|\s|　", "");
                    // Numbering and whitespace, including the paragraph mark and full-width spaces, are removed first. A paragraph such
                    // as "1. " leaves nothing and is skipped.
                    if (string.IsNullOrEmpty(textWithoutSpaceAndNumber))
                    {
                        // The range of a skipped paragraph is disposed here, since no HeaderInfo
                        // keeps it.
                        range.Dispose();
                        continue;
                    }

                    res.Add(headingInfo);
                }
            }

            return res;
        }

        /// <summary>
        /// 将平铺的header（标题、章节及书签）整理成层次化的结构。
        /// </summary>
        /// <param name="flattedHeaders"></param>
        /// <param name="wordDoc"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<HierarchicalHeaderInfo> GetHierarchicalHeaders(List<HeaderBase> flattedHeaders, Document wordDoc)
        {
            // Nests a flat list by level. After MergeAndSort, each entry takes as children the run
            // of following entries with a greater Level, and the scan resumes at the first entry
            // that is not deeper. Example with levels [1, 2, 2, 1]: entry 0 takes entries 1 and 2,
            // and entry 3 becomes its sibling. The children are nested by calling this method
            // again on that run.
            List<HierarchicalHeaderInfo> hierarchicalHeaders = new List<HierarchicalHeaderInfo>();

            // This runs on every recursive call as well, so each sublist is merged and re-sorted
            // before it is nested.
            flattedHeaders = MergeAndSort(flattedHeaders);
            for (int i = 0; i < flattedHeaders.Count; )
            {
                var h = flattedHeaders[i];

                HierarchicalHeaderInfo hierarchicalHeader = new HierarchicalHeaderInfo()
                {
                    Header = h
                };

                if (i != flattedHeaders.Count - 1)
                {
                    List<HeaderBase> subHeaders = new List<HeaderBase>();

                    // i follows j, so when the loop ends, i points at the first entry that is not
                    // deeper. Trace for [1, 2, 2, 1] from i = 0: j = 1 and j = 2 are deeper and
                    // leave i at 3; j = 3 breaks with i = 3. If the run reaches the end of the
                    // list, the last i++ leaves i equal to Count and the outer loop stops.
                    for (int j = i + 1; j < flattedHeaders.Count; j++)
                    {
                        var s = flattedHeaders[j];
                        i = j;

                        if (s.Level > h.Level)
                        {
                            subHeaders.Add(s);
                            i++;
                        }
                        else
                            break;
                    }

                    // Child mappings of a section are not in the flat list, because GetSections
                    // searches only the mappings it is given. They are fetched here one level
                    // below the section and merged with the run of deeper entries.
                    SectionInfo section = h as SectionInfo;
                    if (section != null && section.Mapping.Children != null)
                    {
                        var secondLevelsections = GetSections(wordDoc, section.Mapping.Children, section.Level + 1);

                        if (secondLevelsections != null && secondLevelsections.Count > 0)
                        {
                            // The same restriction as in the last-entry branch below: for a tuple,
                            // only controls inside this tuple's range count as its children.
                            if ((section.Type & SectionType.Tuple) > 0)
                            {
                                secondLevelsections = secondLevelsections.Where(ss => ss.Range.InRange(section.Range)).ToList();
                            }

                            subHeaders.AddRange(secondLevelsections);
                            // Re-sorts because the fetched children were appended after the deeper
                            // headings, whatever their position.
                            subHeaders = subHeaders.OrderBy(header => header.AdjuestedRangeStartForSort).ToList();
                        }
                    }

                    // SubHeaders stays null when there are no children.
                    if (subHeaders.Count > 0)
                    {
                        hierarchicalHeader.SubHeaders = GetHierarchicalHeaders(subHeaders, wordDoc);
                    }
                }
                else
                {

                    // The last entry has no following entries, so its children can only be the
                    // child sections of its mapping.
                    SectionInfo section = h as SectionInfo;
                    if (section != null && section.Mapping.Children != null)
                    {
                        var secondLevelsections = GetSections(wordDoc, section.Mapping.Children, section.Level + 1);

                        if (secondLevelsections != null && secondLevelsections.Count > 0)
                        {
                            if ((section.Type & SectionType.Tuple) > 0)
                                //需要确保secondLevelsections是属于现在的这个section的。(这个过滤，20/8目前只有元组有此问题)。因为Word实现这种区域的时候，好像类似容器，容器内的东西是不会向容器外面渗透的,如果定义TextFormFeild，在里面放一个东西，那么把光标放到后面去，就不会发现TextFormFeild跑到光标位置后面去了
                                secondLevelsections = secondLevelsections.Where(ss => ss.Range.InRange(section.Range)).ToList();

                            secondLevelsections = secondLevelsections.OrderBy(s => s.AdjuestedRangeStartForSort).ToList();
                            if (secondLevelsections.Count > 0)
                            {
                                List<HeaderBase> subSections = new List<HeaderBase>(secondLevelsections);
                                hierarchicalHeader.SubHeaders = GetHierarchicalHeaders(subSections, wordDoc);
                            }
                        }
                    }

                    // The last entry is handled on its own, so i moves past it here.
                    i++;
                }
                hierarchicalHeaders.Add(hierarchicalHeader);
            }

            return hierarchicalHeaders;
        }

        /// <summary>
        /// 兼容以前的格式，要将原来独立的section和bookmark平铺化，借以合并成一个，最后再将其恢复成层次结构。
        /// </summary>
        /// <param name="allHeadersAndSections"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<HeaderBase> MergeAndSort(List<HeaderBase> allHeadersAndSections)
        {
            // Splits the list by runtime type. These are deferred queries, so sections is
            // evaluated again by every FirstOrDefault below.
            var headers = allHeadersAndSections.Where(h => h is HeaderInfo).Select(h => h as HeaderInfo);
            var sections = allHeadersAndSections.Where(h => h is SectionInfo).Select(h => h as SectionInfo);
            var bookmarks = allHeadersAndSections.Where(h => h is BookmarkInfo).Select(h => h as BookmarkInfo);

            List<HeaderBase> mergeds = new List<HeaderBase>();

            foreach (var h in headers)
            {
                // Headings outside the main story are dropped and do not appear in the tree.
                if (!h.InMainStory)
                    continue;

                // A heading that lies wholly within a main-story section is folded into the first
                // such section and is not kept as its own entry.
                var section = sections.FirstOrDefault(s => s.InMainStory && (s.RangeStart <= h.RangeStart && s.RangeEnd >= h.RangeEnd));
                if (section != null)
                {
                    // The section takes the higher level of the headings inside it. Example: a
                    // section created at level 4 that contains a level-2 heading becomes level 2,
                    // so it nests as that heading would have. Once ListFormat is non-empty, later
                    // headings in the same section leave it unchanged.
                    if (section.Level > h.Level)
                        section.Level = h.Level;

                    //将编号置到section的ListFormat属性上
                    if (string.IsNullOrEmpty(section.ListFormat))
                        section.ListFormat = h.Range.ListFormat.ListString;
                }
                else
                    mergeds.Add(h);
            }

            // All sections and bookmarks are kept, including those outside the main story.
            mergeds.AddRange(sections);
            mergeds.AddRange(bookmarks);

            //排序
            mergeds = mergeds.OrderBy(h => h.AdjuestedRangeStartForSort).ToList();

            return mergeds;
        }




        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<SectionInfo> GetSections(Document wordDoc, List<MappingElementBase> mappings, int level)
        {
            // Looks up content controls only for the mappings in the list passed in, without
            // descending into their children, and gives every entry the same level. One mapping Id
            // can match several controls, such as repeated tuple instances, and each becomes its
            // own SectionInfo.
            List<SectionInfo> res = new List<SectionInfo>();

            foreach (var item in mappings)
            {
                if (item as PRILATO.Common.XbrlMapping.Section != null)
                {
                    // The content control tag is the mapping element Id, so
                    // SelectContentControlsByTag returns every control for this mapping.
                    using (var ccs = wordDoc.SelectContentControlsByTag(item.Id))
                    {
                        foreach (var cc in ccs)
                        {
                            WordHelper.ResetParentObject(cc, wordDoc);

                            var range = cc.Range;
                            // Widens the section's range from the control's own range to whole
                            // paragraphs, from the start of its first paragraph to the end of its
                            // last. This makes containment tests against heading paragraphs in
                            // MergeAndSort line up.
                            var start = range.Paragraphs[1].Range.Start;
                            var end = range.Paragraphs.Last().Range.End;
                            range.SetRange(start, end);

                            var section = new SectionInfo()
                            {
                                Mapping = item,
                                Range = range,
                                RangeStart = start,
                                RangeEnd = end,
                                Level = level,
                                ContentControl = cc,
                                InMainStory = range.StoryType == WdStoryType.wdMainTextStory,
                            };

                            var sectionMapping = item as PRILATO.Common.XbrlMapping.Section;
                            // Flexible and Deletable map to flags: both true gives Flexible |
                            // Deletable, and neither gives Normal. The deleted-section builders
                            // further down use the same mapping.
                            if (sectionMapping.Deletable && sectionMapping.Flexible)
                                section.Type = SectionType.Flexible | SectionType.Deletable;
                            else if (sectionMapping.Deletable)
                                section.Type = SectionType.Deletable;
                            else if (sectionMapping.Flexible)
                                section.Type = SectionType.Flexible;
                            else
                                section.Type = SectionType.Normal;

                            res.Add(section);
                        }
                    }

                    // A Section mapping is finished here; only tuple mappings go on to the check
                    // below.
                    continue;
                }

                Tuple tupleMapping = item as Tuple;
                // Only tuples of TupleType.Section become sections; other tuples and other mapping
                // element kinds add nothing.
                if (tupleMapping != null && tupleMapping.Type == TupleType.Section)
                {
                    using (var ccs = wordDoc.SelectContentControlsByTag(item.Id))
                    {
                        foreach (var cc in ccs)
                        {
                            WordHelper.ResetParentObject(cc, wordDoc);

                            var range = cc.Range;
                            var start = range.Paragraphs[1].Range.Start;
                            var end = range.Paragraphs.Last().Range.End;
                            range.SetRange(start, end);

                            var section = new SectionInfo()
                            {
                                Mapping = item,
                                Range = range,
                                RangeStart = start,
                                RangeEnd = end,
                                Level = level,
                                Type = SectionType.Tuple,
                                ContentControl = cc,
                                InMainStory = range.StoryType == WdStoryType.wdMainTextStory,
                            };

                            // Deletable replaces the Type set in the initializer and keeps the
                            // Tuple flag.
                            if (tupleMapping.Deletable)
                                section.Type = SectionType.Deletable | SectionType.Tuple;

                            res.Add(section);
                        }
                    }
                }
            }

            return res;
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void MergeDeletedSections(List<HierarchicalHeaderInfo> headers, List<MappingElementBase> mappings, DocumentMapInfo standardMap)
        {
            //将headers 平铺化
            var flattedHeaders = GetFlattedHeaders(headers);

            //docMap中的章节
            var sectionHeaders = flattedHeaders.Where(h => h.Header is SectionInfo).ToList();

            // sectionHeaders is taken once per call, so a mapping counts as present when any
            // section node anywhere in the tree has its Id. InsertDeletedSection adds a node for
            // every section-like mapping that has no such node. Recursion into children always
            // passes the root list and flattens it again, so nodes inserted by earlier calls are
            // seen.
            foreach (var m in mappings)
            {
                //检查其Id是否与mapInfoHeaders中的id相匹配
                Tuple tuple;
                // Section mappings and tuples of TupleType.Section: the same kinds that
                // GetSections turns into sections.
                if (m.ElementType == MappingElementType.Section || ((tuple = m as Tuple) != null && tuple.Type == TupleType.Section))
                {
                    if (!sectionHeaders.Any(s => (s.Header as SectionInfo).Mapping.Id == m.Id))//检测sectionHeaders，如果没有当前这个，说明需要处理
                    {
                        //处理
                        InsertDeletedSection(headers, m, standardMap);
                    }
                }

                if (m.Children != null)
                {
                    MergeDeletedSections(headers, m.Children, standardMap);
                }
            }
        }


        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void MergeDeletedSectionsInTuple(List<HierarchicalHeaderInfo> headers, Mapping mapping, DocumentMapInfo standardMap)
        {
            // Walks every node. For each tuple section found in the document, any Section child of
            // its mapping with no node in the tuple's own subtree is added there as Deleted.
            // Matching is limited to that subtree, so the same section present in another tuple
            // instance does not count.
            foreach (var header in headers)
            {
                var sec = header.Header as SectionInfo;
                // Deleted tuples are skipped, because nothing of them exists in the document to
                // fill.
                if (sec != null && (sec.Type & SectionType.Tuple) == SectionType.Tuple && !sec.Deleted)
                {
                    var tupleMapping = sec.Mapping as Tuple;
                    if (tupleMapping.Children != null)
                    {
                        //将headers 平铺化
                        var flattedHeaders = GetFlattedHeaders(header.SubHeaders);

                        //docMap中的章节
                        var sectionHeaders = flattedHeaders.Where(h => h.Header is SectionInfo).ToList();

                        // Only direct Section children are checked; this pass does not add tuple
                        // children.
                        foreach (var m in tupleMapping.Children)
                        {
                            PRILATO.Common.XbrlMapping.Section secMapping;
                            if ((secMapping = m as PRILATO.Common.XbrlMapping.Section) != null)
                            {
                                if (!sectionHeaders.Any(h => (h.Header as SectionInfo).Mapping.Id == secMapping.Id))//检测sectionHeaders，如果没有当前这个，说明需要处理
                                {
                                    // Built like the sections in GetSections, but without a range
                                    // or content control.
                                    var sectionInfo = new SectionInfo()
                                    {
                                        Mapping = secMapping,
                                        Deleted = true,
                                    };

                                    if (secMapping.Deletable && secMapping.Flexible)
                                        sectionInfo.Type = SectionType.Flexible | SectionType.Deletable;
                                    else if (secMapping.Deletable)
                                        sectionInfo.Type = SectionType.Deletable;
                                    else if (secMapping.Flexible)
                                        sectionInfo.Type = SectionType.Flexible;
                                    else
                                        sectionInfo.Type = SectionType.Normal;

                                    var newHeader = new HierarchicalHeaderInfo() { Header = sectionInfo };

                                    // Mappings unknown to the standard map are not added, since
                                    // there is no position to copy.
                                    var ourHeader = standardMap.GetByMappingId(secMapping.Id);
                                    if (ourHeader == null)
                                        continue;
                                    // Placement repeats the logic of Insert, applied to the
                                    // tuple's SubHeaders. An entry first or last among its
                                    // standard siblings goes first or last here. Otherwise the new
                                    // node goes after the nearest earlier sibling found in
                                    // SubHeaders, or else before the nearest later one, or else at
                                    // the end.
                                    var ourCollection = GetHostingCollection(ourHeader, standardMap);
                                    var ourHeaderIndex = ourCollection.IndexOf(ourHeader);//在集合中的索引。
                                    if (header.SubHeaders == null) header.SubHeaders = new List<HierarchicalHeaderInfo>();

                                    if (ourHeaderIndex == 0)//在这个集合的第一个位置
                                    {
                                        header.SubHeaders.Insert(0, newHeader);
                                    }
                                    else if (ourHeaderIndex == ourCollection.Count - 1)//在这个集合的最后一个位置
                                    {
                                        header.SubHeaders.Add(newHeader);
                                    }
                                    else
                                    {
                                        bool inserted = false;

                                        //在我们这个的前部找到一个匹配的，并将其插在后面
                                        for (int i = ourHeaderIndex - 1; i >= 0; i--)
                                        {
                                            var hh = ourCollection[i];
                                            var matchedMyCollectionItem = TryGetMatched(header.SubHeaders, hh);
                                            if (matchedMyCollectionItem != null)
                                            {
                                                var index = header.SubHeaders.IndexOf(matchedMyCollectionItem) + 1;
                                                header.SubHeaders.Insert(index, newHeader);
                                                inserted = true;
                                                break;
                                            }
                                        }

                                        //在我们这个的后部找到一个匹配的，并将其插在前面
                                        for (int i = ourHeaderIndex + 1; !inserted && i < ourCollection.Count; i++)
                                        {
                                            var hh = ourCollection[i];
                                            var matchedMyCollectionItem = TryGetMatched(header.SubHeaders, hh);
                                            if (matchedMyCollectionItem != null)
                                            {
                                                int index = header.SubHeaders.IndexOf(matchedMyCollectionItem);
                                                if (index < 0)
                                                    index = 0;

                                                header.SubHeaders.Insert(index, newHeader);
                                                inserted = true;
                                                break;
                                            }
                                        }

                                        if (!inserted)
                                            header.SubHeaders.Add(newHeader);
                                    }
                                }
                            }
                        }
                    }
                }

                // Recurses into the children, including tuples nested in this node. Deleted nodes
                // added above have no children.
                if (header.SubHeaders != null)
                {
                    MergeDeletedSectionsInTuple(header.SubHeaders, mapping, standardMap);
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void InsertDeletedSection(List<HierarchicalHeaderInfo> headers, MappingElementBase mappingEle, DocumentMapInfo standardMap)
        {
            // Adds one Deleted node for a mapping element missing from the document, using the
            // standard map entry with the same mapping Id to decide where it goes. If the standard
            // map has no such entry, nothing is added.
            var header = standardMap.GetByMappingId(mappingEle.Id);
            if (header != null)
            {
                // Type is set from the mapping as in GetSections: flags for Section mappings, and
                // Tuple plus an optional Deletable for tuples.
                SectionInfo newHeaderInfo = new SectionInfo() { Mapping = mappingEle, Deleted = true };

                PRILATO.Common.XbrlMapping.Section sec;
                if ((sec = mappingEle as PRILATO.Common.XbrlMapping.Section) != null)
                {
                    if (sec.Deletable && sec.Flexible)
                        newHeaderInfo.Type = SectionType.Flexible | SectionType.Deletable;
                    else if (sec.Deletable)
                        newHeaderInfo.Type = SectionType.Deletable;
                    else if (sec.Flexible)
                        newHeaderInfo.Type = SectionType.Flexible;
                    else
                        newHeaderInfo.Type = SectionType.Normal;
                }
                else
                {
                    Tuple tu;
                    if ((tu = mappingEle as Tuple) != null)
                    {
                        if (tu.Deletable)
                            newHeaderInfo.Type = SectionType.Deletable | SectionType.Tuple;
                        else
                            newHeaderInfo.Type = SectionType.Tuple;
                    }
                }

                var newHeader = new HierarchicalHeaderInfo() { Header = newHeaderInfo };

                //hoster是这个节点（也就是Section节点）的父亲节点的集合
                var hosterCollection = new List<DocumentHeader>();

                //找到所有节点的链条
                var p = header;
                // Collects the ancestors of the standard map entry, root first. Example: for an
                // entry under B, which is under A, hosterCollection ends up as [A, B].
                while (p.Parent != null)
                {
                    p = p.Parent;
                    hosterCollection.Insert(0, p);
                }

                //决定在哪个集合插入
                if (p == header)//在根节点插入
                {
                    // With no parent, the entry is a root of the standard map, so the new node
                    // goes into the root list.
                    Insert(header, standardMap, headers, newHeader);
                }
                else//在不是根节点插入
                {
                    // Descends from the root list through each ancestor in turn, so the new node
                    // ends up at the same depth it has in the standard map.
                    var targetCollection = headers;
                    foreach (var t in hosterCollection)
                    {
                        //循环此集合， 如果找不到一个对应的header,则继续向下遍历，
                        var matchedHeader = TryGetMatched(targetCollection, t);
                        // An ancestor missing from this tree is recreated as a Deleted HeaderInfo
                        // that holds only its Title and no Range. For an ancestor without a
                        // MappingId, TryGetMatched compares HeaderInfo nodes by TextWithoutNumber.
                        // Later insertions under that ancestor therefore find this placeholder
                        // again when stripping numbering leaves the Title unchanged.
                        if (matchedHeader == null)
                        {
                            //如果遍历完毕都没找到，则认为idxX是其父Sechion是不存在的，则需要先将其插入该collection对应的位置

                            //需要先插入其父节点
                            var colContainerHeader = new HierarchicalHeaderInfo()
                            {
                                Header = new HeaderInfo()
                                {
                                    Deleted = true,
                                    Text = t.Title,
                                    InMainStory = true//treat deleted sections as is in main story.

                                },
                                SubHeaders = new List<HierarchicalHeaderInfo>(),
                            };

                            Insert(t, standardMap, targetCollection, colContainerHeader);
                            targetCollection = colContainerHeader.SubHeaders;
                        }
                        else
                        {
                            // A matched node without children gets an empty list so the descent
                            // can continue into it.
                            if (matchedHeader.SubHeaders == null) matchedHeader.SubHeaders = new List<HierarchicalHeaderInfo>();
                            targetCollection = matchedHeader.SubHeaders;
                        }
                    }
                    // All ancestors are now present, so the new node is placed in the innermost
                    // collection.
                    Insert(header, standardMap, targetCollection, newHeader);
                }
            }
        }


        /// <summary>
        /// 将新Header,放到目标集合中的适当位置。
        /// </summary>
        /// <param name="header"></param>
        /// <param name="standardMap"></param>
        /// <param name="targetCollection"></param>
        /// <param name="newHeader"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void Insert(DocumentHeader header, DocumentMapInfo standardMap, List<HierarchicalHeaderInfo> targetCollection, HierarchicalHeaderInfo newHeader)
        {
            // Places newHeader in targetCollection at the position that header has among its
            // siblings in the standard map. Example: with standard siblings [A, B, C, D],
            // inserting C (index 2) into [A, D] finds no B and finds A at 0, so C goes in at 1,
            // giving [A, C, D]. If no sibling is found in either direction, the node is appended.
            var hosterCollection = GetHostingCollection(header, standardMap);
            var headerIndex = hosterCollection.IndexOf(header);//在集合中的索引。
            // Position 0 and the last position are taken directly, without looking for neighbours.
            if (headerIndex == 0)//在这个集合的第一个位置
            {
                targetCollection.Insert(0, newHeader);
            }
            else if (headerIndex == hosterCollection.Count - 1)//在这个集合最后一个位置
            {
                targetCollection.Add(newHeader);
            }
            else
            {
                //在hosterCollection前部找到一个匹配的，并将其插在后面
                for (int i = headerIndex - 1; i >= 0; i--)
                {
                    // Walks back from the nearest earlier sibling; the first one present here
                    // decides the spot, directly after it.
                    var hh = hosterCollection[i];
                    var matchedMyCollectionItem = TryGetMatched(targetCollection, hh);
                    if (matchedMyCollectionItem != null)
                    {
                        var index = targetCollection.IndexOf(matchedMyCollectionItem) + 1;
                        targetCollection.Insert(index, newHeader);
                        return;
                    }
                }

                //在hosterCollection后部找到一个匹配的，并将其插在前面
                for (int i = headerIndex + 1; i < hosterCollection.Count; i++)
                {
                    // Reached only when no earlier sibling is present. The nearest later sibling
                    // found decides the spot, directly before it.
                    var hh = hosterCollection[i];
                    var matchedMyCollectionItem = TryGetMatched(targetCollection, hh);
                    if (matchedMyCollectionItem != null)
                    {
                        int index = targetCollection.IndexOf(matchedMyCollectionItem);
                        if (index < 0)
                            index = 0;

                        targetCollection.Insert(index, newHeader);
                        return;
                    }
                }

                targetCollection.Add(newHeader);
            }
        }


        /// <summary>
        /// 获取一个DocumentHeader的承载它的集合（兄弟节点集合，可能来自父节点，也可能来自根节点）。
        /// </summary>
        /// <param name="header"></param>
        /// <param name="docMap"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<DocumentHeader> GetHostingCollection(DocumentHeader header, DocumentMapInfo docMap)
        {
            // Root entries have no parent, so their siblings are the map's top-level Headers.
            if (header.Parent != null)
                return header.Parent.SubHeaders;
            else
                return docMap.Headers;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static HierarchicalHeaderInfo TryGetMatched(List<HierarchicalHeaderInfo> headers, DocumentHeader header)
        {
            // A standard map entry with a MappingId matches a section node with that mapping Id.
            // An entry without one matches a heading node whose text without numbering equals the
            // entry's Title. Only the given list is searched, not nested children.
            if (!string.IsNullOrEmpty(header.MappingId))
            {
                return headers.FirstOrDefault(h => (h.Header as SectionInfo) is SectionInfo sss && sss.Mapping.Id == header.MappingId);
            }
            else
            {
                return headers.FirstOrDefault(h => (h.Header as HeaderInfo) is HeaderInfo sss && sss.TextWithoutNumber == header.Title);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<HierarchicalHeaderInfo> GetFlattedHeaders(List<HierarchicalHeaderInfo> headers)
        {
            // Pre-order: each node comes before its descendants, in tree order.
            List<HierarchicalHeaderInfo> flattedHeaders = new List<HierarchicalHeaderInfo>();

            GetFlattedHeaders(headers, flattedHeaders);

            return flattedHeaders;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetFlattedHeaders(List<HierarchicalHeaderInfo> headers, List<HierarchicalHeaderInfo> flattedHeaders)
        {
            // Leaf nodes have null SubHeaders, so the recursion stops here.
            if (headers == null)
                return;

            foreach (var header in headers)
            {
                flattedHeaders.Add(header);

                GetFlattedHeaders(header.SubHeaders, flattedHeaders);
            }
        }

        /// <summary>
        /// 获取系统级书签
        /// </summary>
        /// <param name="wordDoc"></param>
        /// <param name="bookmarkNames"></param>
        /// <returns></returns>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static List<BookmarkInfo> GetBookmarks(Document wordDoc, List<string> bookmarkNames)
        {
            // Keeps every document bookmark whose name is in bookmarkNames and skips the rest.
            // List.Contains compares names with default string equality, which is case-sensitive.
            List<BookmarkInfo> res = new List<BookmarkInfo>();

            using (var bms = wordDoc.Bookmarks)
            {
                foreach (var bm in bms)
                {
                    if (bookmarkNames.Contains(bm.Name))
                    {
                        // The range is read only for its positions and then disposed, so
                        // BookmarkInfo.Range stays null.
                        using (var r = bm.Range)
                        {
                            // With Level int.MaxValue, no entry is ever deeper than a bookmark. In
                            // GetHierarchicalHeaders a bookmark therefore never gets children, and
                            // it becomes a child of the nearest earlier entry with a smaller
                            // level.
                            var info = new BookmarkInfo()
                            {
                                RangeStart = r.Start,
                                RangeEnd = r.End,
                                Name = bm.Name,
                                Level = int.MaxValue,
                                InMainStory = r.StoryType == WdStoryType.wdMainTextStory
                            };
                            res.Add(info);
                        }
                    }
                }
            }

            return res;
        }
    }
}
