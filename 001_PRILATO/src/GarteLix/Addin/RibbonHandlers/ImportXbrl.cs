/*
 * Imports an XBRL instance file into a Word report. A ribbon button lets the user pick the file,
 * stores the report date and consolidated/Partition setting on the document, and then writes fact
 * values into content controls and table cells located through the document's mapping. The import
 * walks the hierarchical mapping recursively: items are written, tuples have their blocks or rows
 * copied or deleted until the counts match the facts, and switchable sections pick the case whose
 * items match the most facts. An ImportingContext carries the document, mapping, parsed instance,
 * keep-existing flag and a context id cache shared by every recursive call. With keep-existing
 * set, content already present is left in place.
 */
using PRILATO.Common.Utils;
using static PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using PRILATO.Common.XbrlMapping;
using DocumentContext = IxlaLix.ReportSystem.WordAddinCommon.DocumentContext;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using System.Text.RegularExpressions;
using System.Windows.Forms;
using System.Xml;
using XBRLKernel;
using static XBRLKernel.Enums;
using Tuple = PRILATO.Common.XbrlMapping.Tuple;
using Item = PRILATO.Common.XbrlMapping.Item;
using Section = PRILATO.Common.XbrlMapping.Section;

namespace GarteLix.Addin.RibbonHandlers
{
    /// <summary>
    /// Ribbon handler for one button. Its public static ImportToCurrentDoc and ImportToSummary
    /// methods are also entry points that take a file path or an already parsed instance.
    /// </summary>
    class ImportXbrl : RibbonHandlerBase
    {
        /// <summary>
        /// Raised only for the duration of the public ImportToCurrentDoc(Document, string, ...)
        /// call and cleared in its finally block even when the import throws. The XbrlInstance
        /// overload and ImportToSummary run without setting it. It is a plain static field with no
        /// synchronisation.
        /// </summary>
        public static bool IsImportingXbrl = false;

        /// <summary>
        /// A new one-element array is built on each read, so this handler answers only to the
        /// import button id.
        /// </summary>
        public override string[] RibbonIds
        {
            get
            {
                return new string[] { TaskPaneIds.IMPORTXBRL_RIBBON_ID };
            }
        }

        public override Bitmap GetImage(IRibbonControl control)
        {
            return ResourceHelper.TryGetImage("import.png");
        }

        /// <summary>
        /// Supports two document models. If this add-in's DocumentInfo marks the document as a
        /// report, the user chooses a file, the document metadata is updated and this class imports
        /// the file. Otherwise the IxlaLix DocumentContext is asked, and if it reports a report,
        /// that add-in's ImportXbrlFunc handles the whole import. The using block disposes the
        /// hosting document when the action ends.
        /// </summary>
        public override void OnRibbonAction(IRibbonControl control, bool? pressed = null)
        {
            using (var doc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                // Without a hosting document the button does nothing.
                if (doc == null) return;

                // IsReport on this model decides which of the two import paths runs.
                var docInfo = DocumentInfo.Get(doc);

                if (docInfo.IsReport)
                {
                    // A cancelled dialog returns null, so the action stops before the document is
                    // changed.
                    string file = SelectXbrlInstanceFileToImport();
                    if (string.IsNullOrEmpty(file)) return;

                    try
                    {
                        // Any exception from here to the end of the try block is shown to the user
                        // and ends the action before the data import starts. Metadata saved before
                        // the exception stays saved.
                        var re = XbrlUtils.GetInfoFromInstanceFileName(file);

                        var docXbrlInfo = docInfo.XbrlInfo;
                        // The report date taken from the file name is copied onto the document's
                        // XBRL info and saved together with any financial statement change below.
                        docXbrlInfo.GongGaoRiQi = re.ReportDate;
                        string oldfinacial = docInfo.XbrlInfo.FinacialStatement;
                        // A null result means IsConsolidated could not be read, and the stored
                        // setting is then left unchanged.
                        string newfinacial = GetFinacialStatement(file);
                        bool isswitch = false;
                        // The setting changes only when a value was read and it differs from the
                        // stored one. Example: stored Partition and an instance whose
                        // IsConsolidated is "true" gives Consolidated, and isswitch becomes true.
                        if (!string.IsNullOrEmpty(newfinacial) && newfinacial != oldfinacial)
                        {
                            docInfo.XbrlInfo.FinacialStatement = newfinacial;
                            isswitch = true;
                        }

                        // The metadata is written to the document before any part switch and
                        // before the data import, so it stays even if the later import fails.
                        docXbrlInfo.SaveToWord(doc);

                        if (isswitch)
                        {
                            // ExtDocPartHelper.Switch runs only when the financial statement type
                            // actually changed. Re-importing a file of the same kind leaves the
                            // document parts alone.
                            ExtDocPartHelper.Switch(doc);
                        }

                    }
                    catch (Exception ex)
                    {
                        MessageBoxHelper.Show(ex.Message);
                        return;
                    }
                    // Runs outside the try above. The called method catches its own errors, shows
                    // them and returns false, so nothing propagates from here.
                    ImportToCurrentDoc(doc, file);
                }
                else
                {
                    var ctx = DocumentContext.GetContext(doc);
                    if (ctx.IsReport)
                    {
                        // Hands the whole import to the IxlaLix add-in for documents that only its
                        // DocumentContext recognises as reports.
                        IxlaLix.ReportSystem.WordAddinCommon.ImportXbrlFunc.ImportToCurrentDoc(doc, false);
                    }
                }
            }
        }
        /// <summary>
        /// Reads the first IsConsolidated element. The search covers direct children of the root
        /// and the direct children of identifier elements, matching on the name suffix so any
        /// namespace prefix works. It returns the Consolidated or Partition constant. Any failure,
        /// including a file that cannot be read, no such element, or a value that is not a boolean,
        /// ends in the catch and gives null.
        /// </summary>
        private static string GetFinacialStatement(string xbrlPath)
        {
            try
            {
                XmlDocument xmlDocInstance = new XmlDocument();
                // A null XmlResolver stops XmlDocument.Load from resolving external DTDs or
                // entities referenced by the instance file.
                xmlDocInstance.XmlResolver = null;
                xmlDocInstance.Load(xbrlPath);

                XmlNode xbrlVal = null;
                // Only one level below the root is scanned, plus one level inside identifier
                // elements. Inside an identifier, the last IsConsolidated child wins.
                foreach (XmlNode xn in xmlDocInstance.DocumentElement.ChildNodes)
                {
                    if (xn.Name.EndsWith(":identifier"))
                    {

                        foreach (XmlNode xn1 in xn.ChildNodes)
                        {
                            if (xn1.Name.EndsWith(":IsConsolidated"))
                            {
                                xbrlVal = xn1;
                            }
                        }
                    }
                    else if (xn.Name.EndsWith(":IsConsolidated"))
                    {
                        xbrlVal = xn;
                    }

                    // Stops at the first root child that produced a match.
                    if (xbrlVal != null)
                    {
                        break;
                    }
                }


                // Convert.ToBoolean accepts "true" or "false" in any letter case and ignores
                // surrounding whitespace. Text such as "1" throws and returns null through the
                // catch, as does a null xbrlVal.
                if (Convert.ToBoolean(xbrlVal.InnerText))
                {
                    return CQCXbrlValueHelper.FinacialStatement.Consolidated;
                }
                else
                {
                    return CQCXbrlValueHelper.FinacialStatement.Partition;
                }

            }
            catch
            {
                return null;
            }
        }

        /// <summary>
        /// Enabled when either document model recognises the hosting document as a report, matching
        /// the two branches of OnRibbonAction.
        /// </summary>
        public override bool GetEnabled(IRibbonControl control)
        {
            using (var doc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                if (doc == null) return false;

                var docInfo = DocumentInfo.Get(doc);
                if (docInfo.IsReport)
                {
                    return true;
                }
                var ctx = DocumentContext.GetContext(doc);
                return ctx.IsReport;
            }
        }

        /// <summary>
        /// Public file-based import. keepExistingData keeps content already in the document, and
        /// promptWhenSucceed controls the success message. Revision tracking is turned off for the
        /// whole call and IsImportingXbrl is raised around the inner import. Returns true only when
        /// the inner import finished without an exception.
        /// </summary>
        public static bool ImportToCurrentDoc(Document doc, string xbrlInstanceFile, bool keepExistingData = false, bool promptWhenSucceed = true)
        {
            bool succeed = false;
            using (new TurnoffTrackVersion(doc))
            {
                try
                {
                    IsImportingXbrl = true;

                    // The TurnOffContentControlAddFobidden scope covers only the inner import and
                    // is disposed before IsImportingXbrl is cleared.
                    using (new TurnOffContentControlAddFobidden())
                    {
                        succeed = ImportToCurrentDoc(xbrlInstanceFile, doc, keepExistingData);
                    }
                }
                finally
                {
                    IsImportingXbrl = false;
                }
            }
            // The success message appears only after every scope above has been disposed, and
            // never when the import failed.
            if (succeed && promptWhenSucceed) MessageBoxHelper.Show("同步成功");
            return succeed;
        }

        /// <summary>
        /// Middle layer. It resolves report info from the file name, shows progress text in Word's
        /// status bar, and turns any exception from the actual import into a logged error, a
        /// message box and a false return, so callers never see the exception.
        /// </summary>
        private static bool ImportToCurrentDoc(string xbrlInstanceFullFileName, Document wordDoc, bool keepExistingData)
        {
            if (wordDoc == null) return false;

            var app = wordDoc.Application;
            XbrlReportInfo reportInfo = null;
            try
            {
                // If GetInfoFromInstanceFileName throws, the import stops with a message before
                // the status bar or screen lock are touched.
                reportInfo = XbrlUtils.GetInfoFromInstanceFileName(xbrlInstanceFullFileName);
            }
            catch (Exception ex)
            {
                MessageBoxHelper.Show(ex.Message);
                return false;
            }

            bool succeed = false;

            // The progress text stays during the import. It is replaced by a success text on
            // success and cleared by the catch on failure.
            app.StatusBar = "同步Xbrl中...(ESC 可终止)";
            using (new WordAppLockScreen())
            {
                try
                {
                    ImportToCurrentDoc(xbrlInstanceFullFileName, wordDoc, reportInfo, keepExistingData);
                    succeed = true;
                }
                catch (Exception ex)
                {
                    LogHelper.LogErrMsg(ex, "Failed to import xbrl.");
                    MessageBoxHelper.Show(ex.Message);
                    app.StatusBar = string.Empty;
                }
                finally
                {
                    // succeed is set only after the inner call returns, so the success text is
                    // written only then. On failure the catch has already cleared the status bar.
                    if (succeed)
                    {
                        app.StatusBar = "同步Xbrl成功";
                    }
                }
            }
            return succeed;
        }

        /// <summary>
        /// Innermost file-based step. It reads the mapping stored on the document, parses the
        /// instance file and runs the recursive ImportToDoc inside timing, custom-record,
        /// track-changes and screen-lock scopes. A document without a mapping returns quietly, and
        /// the caller still counts that as success.
        /// </summary>
        private static void ImportToCurrentDoc(string xbrlInstanceFullFileName, Document wordDoc, XbrlReportInfo xbrlReportInfo, bool keepExistingData)
        {
            var mapping = DocumentInfo.Get(wordDoc).Mapping;
            if (mapping == null) return;

            // Parsing the instance happens here. A parse exception goes up to the caller's catch
            // and becomes a failure message.
            XBRLKernel.XbrlInstance xbrlInstance = new XBRLKernel.XbrlInstance(xbrlInstanceFullFileName);

            // A new context is built for every import, so cached context ids and processed custom
            // contexts never carry over from one import to the next.
            var importingContext = new ImportingContext
            {
                WordDoc = wordDoc,
                Mapping = mapping,
                XbrlInstance = xbrlInstance,
                KeepExistingData = keepExistingData
            };

            // The nested scopes are disposed in reverse order after ImportToDoc returns or throws.
            // TurnoffTrackVersion and WordAppLockScreen nest inside the scopes of the same types
            // already opened by the callers above.
            using (new ProcessTimer(LogHelper, "开始同步XBRL到报告", 0))
            {
                using (new CustomRecord("同步XBRL"))
                {
                    using (new TurnoffTrackVersion(wordDoc))
                    {
                        using (new WordAppLockScreen())
                        {
                            ImportToDoc(importingContext);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Per-import state handed to every recursive call. WordDoc, Mapping, XbrlInstance and
        /// KeepExistingData are set once by the entry points, and the two collections grow as items
        /// are processed.
        /// </summary>
        internal class ImportingContext
        {
            public Document WordDoc;
            public Mapping Mapping;
            public XbrlInstance XbrlInstance;
            public bool KeepExistingData;

            /// <summary>
            /// Maps mapping context ids to the real context ids in the instance. Each entry is
            /// filled the first time ContextHelper.TryGetRealContextId succeeds, so each id is
            /// resolved once per import. Ids that fail to resolve are not cached and are tried
            /// again on every later use.
            /// </summary>
            public Dictionary<string, string> ContextIdMapping = new Dictionary<string, string>();

            /// <summary>
            /// Context ids already handled by ProcessCustomContext, so the year text is written at
            /// most once per id per import. A custom-pattern id with no matching CustomContext
            /// mapping is not added and is checked again next time.
            /// </summary>
            public HashSet<string> CustomContextProcessed = new HashSet<string>();
        }

        /// <summary>
        /// Entry point for an instance that is already parsed. It opens no scopes, sets no flag and
        /// catches nothing, so every exception, including one from a document without a mapping,
        /// reaches the caller.
        /// </summary>
        public static void ImportToCurrentDoc(XbrlInstance xbrlInstance, Document wordDoc, bool keepExistingData)
        {
            var docInfo = DocumentInfo.Get(wordDoc);
            var mapping = docInfo.Mapping;
            var importingContext = new ImportingContext
            {
                WordDoc = wordDoc,
                Mapping = mapping,
                XbrlInstance = xbrlInstance,
                KeepExistingData = keepExistingData,
            };

            ImportToDoc(importingContext);
        }

        /// <summary>
        /// Imports into a summary document. A missing mapping is logged and thrown instead of
        /// skipped, and KeepExistingData is always false. After the import, the undo history is
        /// cleared inside the timer scope, and any exception from UndoClear is ignored so the
        /// import still counts as done.
        /// </summary>
        public static void ImportToSummary(Document summaryDoc, XbrlInstance instance)
        {
            var mapping = DocumentInfo.Get(summaryDoc).Mapping;
            if (mapping == null)
            {
                LogHelper.LogErrMsg("Failed to get mapping from current doc.");
                throw new Exception("Failed to get mapping from current doc.");
            }

            var importingContext = new ImportingContext
            {
                WordDoc = summaryDoc,
                Mapping = mapping,
                XbrlInstance = instance,
                KeepExistingData = false           // Do not support
            };
            using (new ProcessTimer(LogHelper, "开始同步XBRL到校表", 0))
            {
                using (new CustomRecord("同步XBRL"))
                {
                    using (new TurnoffTrackVersion(summaryDoc))
                    {
                        ImportToDoc(importingContext);
                    }
                }

                try
                {
                    summaryDoc.UndoClear();
                }
                catch { }
            }
        }

        /// <summary>
        /// Starts the recursion at the root of the hierarchical mapping, with every fact in the
        /// instance and no parent control, so the whole document is in scope.
        /// </summary>
        private static void ImportToDoc(ImportingContext importingContext)
        {
            ImportToDoc(importingContext, importingContext.Mapping.HierarchicalMappings, importingContext.XbrlInstance.Facts);
        }

        /// <summary>
        /// Recursive walk over one level of mapping elements. parentCC limits every content control
        /// lookup to controls inside its range, which keeps a section's or tuple's children within
        /// its own block. facts is the list in scope: all instance facts at the root, or the child
        /// facts of one tuple fact. Items are written, tuples are resized and filled, and sections
        /// are resolved to a switch case and then entered once per matching control.
        /// </summary>
        private static void ImportToDoc(ImportingContext importingContext, IEnumerable<MappingElementBase> mappingEles, List<Fact> facts, ContentControl parentCC = null)
        {
            Range parentCCRange = null;
            if (parentCC != null)
            {
                parentCCRange = parentCC.Range;
            }

            // Placeholder positions are read once per level and rebuilt whenever an item import
            // reports docChanged.
            var placeholderInfoCache = new PlaceholderInfoCache(importingContext.WordDoc);

            foreach (var m in mappingEles)
            {
                if (m is Item)
                {
                    var itemMapping = m as Item;
                    bool docChanged;
                    ImportItemToDoc(parentCCRange, importingContext, itemMapping, placeholderInfoCache, facts, out docChanged);
                    if (docChanged)
                    {
                        placeholderInfoCache = new PlaceholderInfoCache(importingContext.WordDoc);
                    }
                }
                else if (m is Tuple)
                {
                    var tupleMapping = m as Tuple;

                    // Every control tagged with the tuple id, narrowed to the parent range when
                    // there is one. Each control is one existing tuple block.
                    var matchingCCs = importingContext.WordDoc.SelectContentControlsByTag(tupleMapping.Id).ToList();

                    if (parentCCRange != null)
                    {
                        matchingCCs = matchingCCs.Where(c => c.Range.InRange(parentCCRange)).ToList();
                    }
                    if (matchingCCs != null)
                    {
                        // With KeepExistingData, the current blocks of this tuple are exported
                        // back to facts. If any non-blank fact comes out, the whole tuple is
                        // skipped, and its existing blocks are neither overwritten nor resized.
                        if (importingContext.KeepExistingData)
                        {
                            // The export gets its own instance generated from the mapping and
                            // starts tuple numbering at 0. Its results go only into exportedFacts.
                            var exportingContext = new ExportReport.ExportContext
                            {
                                XbrlInstance = MappingUtils.GenerateXbrlInstance(importingContext.Mapping),
                                WordDoc = importingContext.WordDoc,
                                Mapping = importingContext.Mapping,
                                PlaceholderInfoCache = placeholderInfoCache,
                                TupleIdSeq = 0
                            };

                            var exportedFacts = new List<Fact>();
                            ExportReport.ExportTupleToXbrl(exportingContext, tupleMapping, matchingCCs, exportedFacts, parentCC);

                            // Remove empty items,
                            XbrlInstance.RemoveBlankItems(exportedFacts);

                            if (exportedFacts.Count > 0)
                            {
                                /* If empty, we do not need to keep anything
                                     * and thus, we do not have the risk of double importing data */
                                continue;
                            }
                        }

                        // Passes a copy of the list because ImportTupleToDoc adds and removes
                        // controls while resizing the tuple.
                        ImportTupleToDoc(importingContext, tupleMapping, matchingCCs.ToList(), facts);
                    }
                }
                else if (m is Section)
                {
                    var sectionMapping = m as Section;
                    Section matchedSection = null;
                    bool isSubstituteManaged = false;
                    // Sections that have both SwitchGroup and SwitchCase are alternatives. Every
                    // case in the group at this level is scored against the facts, and only the
                    // winning case is imported.
                    if (!string.IsNullOrEmpty(sectionMapping.SwitchGroup) && !string.IsNullOrEmpty(sectionMapping.SwitchCase))
                    {
                        var substitutes = GetSubstituteMappings(mappingEles, sectionMapping);
                        substitutes.Add(sectionMapping);
                        // Scores this section and its substitutes by how many facts match their
                        // nested items. Every candidate tied at the highest score is returned.
                        var matchedSections = GetMatchedSections(importingContext, substitutes, facts, importingContext.XbrlInstance);
                        // A single top candidate wins outright. Ties go to the first tied
                        // candidate that already has a tagged control in the document, inside the
                        // parent range when there is one.
                        if (matchedSections != null && matchedSections.Count == 1) matchedSection = matchedSections.First();
                        else
                        {
                            foreach (var sect in matchedSections)
                            {
                                using (var ccs = importingContext.WordDoc.SelectContentControlsByTag(sect.Id))
                                {
                                    if (parentCCRange != null)
                                    {
                                        if (ccs.Any(c => c.Range.InRange(parentCCRange)))
                                        {
                                            matchedSection = sect;
                                            break;
                                        }
                                    }
                                    else
                                    {
                                        if (ccs.Any())
                                        {
                                            matchedSection = sect;
                                            break;
                                        }
                                    }
                                }
                            }
                        }
                        // A different winning case makes this element skip, and the winner is
                        // imported when the loop reaches it. Example: this case A matches 3 facts
                        // and sibling B matches 5, so A is skipped and B is imported on its own
                        // turn. If no tied case has a control, matchedSection stays null and this
                        // section is still imported.
                        if (matchedSection != null && !ReferenceEquals(matchedSection, sectionMapping))
                        {
                            continue;
                        }
                        // Records that the section belongs to a switch group, which allows the
                        // switch-in below when its own controls are missing.
                        isSubstituteManaged = true;
                    }



                    // A section may appear at several places, and each tagged control in scope is
                    // imported separately.
                    var matchingCCs = importingContext.WordDoc.SelectContentControlsByTag(sectionMapping.Id).ToList();

                    // Filter matching CC by searching range.
                    if (parentCCRange != null)
                    {
                        matchingCCs = matchingCCs.Where(c => c.Range.InRange(parentCCRange)).ToList();
                    }


                    // When the winning case has no controls in scope but a sibling case does, the
                    // first sibling block found is turned into this case with
                    // SwitchableSectionHelper.Switch and the lookup is repeated. This gives the
                    // imported values a place in the document. Only the first substitute that has
                    // a control is switched.
                    if (matchingCCs.Count == 0 & isSubstituteManaged)
                    {
                        var substitutes = GetSubstituteMappings(mappingEles, sectionMapping);
                        foreach (var subs in substitutes)
                        {
                            matchingCCs = importingContext.WordDoc.SelectContentControlsByTag(subs.Id).ToList();
                            if (parentCCRange != null)
                            {
                                matchingCCs = matchingCCs.Where(c => c.Range.InRange(parentCCRange)).ToList();
                            }
                            if (matchingCCs.Count > 0)
                            {
                                var firstCC = matchingCCs.FirstOrDefault();
                                SwitchableSectionHelper.Switch(firstCC, sectionMapping);

                                // This section's controls are looked up again after the switch,
                                // still limited to the parent range.
                                matchingCCs = importingContext.WordDoc.SelectContentControlsByTag(sectionMapping.Id).ToList();
                                if (parentCCRange != null)
                                {
                                    matchingCCs = matchingCCs.Where(c => c.Range.InRange(parentCCRange)).ToList();
                                }
                                break;
                            }
                        }
                    }


                    if (matchingCCs != null)
                    {
                        // Enters the section's children once per matching control, with that
                        // control as the parent scope.
                        ImportSectionToDoc(importingContext, sectionMapping, matchingCCs, facts);
                    }
                }
            }
        }

        private static bool HasMatchedFacts(MappingElementBase mappingEle, List<Fact> facts)
        {
            foreach (var child in mappingEle.Children)
            {
                var itemMapping = child as Item;
                if (itemMapping != null)
                {
                    if (facts.Any(f => f.QualifiedName == itemMapping.Concept))
                    {
                        return true;
                    }
                }
                else
                {
                    var tupleMapping = child as Tuple;
                    if (tupleMapping != null)
                    {
                        if (facts.Any(f => f.QualifiedName == tupleMapping.Concept))
                        {
                            return true;
                        }
                    }
                    else
                    {
                        var section = child as Section;
                        if (section != null)
                        {
                            foreach (var child1 in section.Children)
                            {
                                if (HasMatchedFacts(child1, facts)) return true;
                            }
                        }
                    }
                }
            }
            return false;
        }

        /// <summary>
        /// Returns the elements of the same kind (Tuple or Section) in the given collection that
        /// share the SwitchGroup but have a different SwitchCase, so the element itself is
        /// excluded. Only the collection passed in is searched, which is the current mapping level.
        /// Any other element kind gives null. Example: cases A, B and C in one group give [B, C]
        /// for A.
        /// </summary>
        private static List<MappingElementBase> GetSubstituteMappings(IEnumerable<MappingElementBase> mappingCollection, MappingElementBase sectionOrTupleMapping)
        {
            var tupleMapping = sectionOrTupleMapping as Tuple;
            if (tupleMapping != null)
            {
                return mappingCollection.Where(m =>
                {
                    var tm = m as Tuple;
                    return tm != null && tm.SwitchGroup == tupleMapping.SwitchGroup && tm.SwitchCase != tupleMapping.SwitchCase;
                }).ToList();
            }
            var sectionMapping = sectionOrTupleMapping as Section;
            if (sectionMapping != null)
            {
                return mappingCollection.Where(m =>
                {
                    var tm = m as Section;
                    return tm != null && tm.SwitchGroup == sectionMapping.SwitchGroup && tm.SwitchCase != sectionMapping.SwitchCase;
                }).ToList();
            }
            return null;
        }

        private static Section GetMatchedSection(ImportingContext importingContext, IEnumerable<MappingElementBase> candidates, List<Fact> facts, XbrlInstance xbrlInstance)
        {
            Section matchedSection = null;
            int maxFactCount = 0;

            foreach (Section mapping in candidates)
            {
                var items = GetItemMappings(mapping);
                int matchedFactCount = 0;
                foreach (var im in items)
                {
                    var schemaEle = xbrlInstance.Taxonomy.GetElement(im.Concept);
                    var ctxRef = im.ContextRef;

                    string realCtxRef;
                    if (importingContext.ContextIdMapping.TryGetValue(ctxRef, out realCtxRef)) ctxRef = realCtxRef;
                    else
                    {
                        DateTime startDate;
                        DateTime endDate;
                        if (ContextHelper.TryGetRealContextId(importingContext.XbrlInstance, importingContext.Mapping, ctxRef, null, null, out startDate, out endDate, out realCtxRef))
                        {
                            importingContext.ContextIdMapping[ctxRef] = realCtxRef;
                            ctxRef = realCtxRef;
                        }
                    }

                    var context = xbrlInstance.Contexts.FirstOrDefault(c => c.Id == ctxRef);

                    var unit = xbrlInstance.Units.FirstOrDefault(u => u.Id == im.UnitRef);

                    matchedFactCount += facts.Count(f => f is XBRLKernel.Item && f.QualifiedName == schemaEle.QName
                                                         && (f as XBRLKernel.Item).ContextRef == context && (f as XBRLKernel.Item).UnitRef == unit);
                }
                if (matchedFactCount > maxFactCount)
                {
                    matchedSection = mapping;
                    maxFactCount = matchedFactCount;
                }
            }

            return matchedSection;
        }

        /// <summary>
        /// Scores each candidate by counting facts whose concept, context and unit match any item
        /// nested under it. Mapping context ids are resolved through the shared cache. Returns
        /// every candidate with the top score. Example: A scores 2, B scores 2 and C scores 0, so
        /// the result is [A, B]. If all score 0, every candidate is returned.
        /// </summary>
        private static List<Section> GetMatchedSections(ImportingContext importingContext, IEnumerable<MappingElementBase> candidates, List<Fact> facts, XbrlInstance xbrlInstance)
        {
            List<Section> matchedSections = new List<Section>();
            var sectionFactCounts = new Dictionary<Section, int>();
            // The foreach casts each candidate to Section, so a candidate of another kind would
            // throw InvalidCastException.
            foreach (Section mapping in candidates)
            {
                var items = GetItemMappings(mapping);
                int matchedFactCount = 0;
                foreach (var im in items)
                {
                    var schemaEle = xbrlInstance.Taxonomy.GetElement(im.Concept);
                    // Concepts unknown to the taxonomy add nothing to the score.
                    if (schemaEle == null) continue;
                    var ctxRef = im.ContextRef;

                    string realCtxRef;
                    // Same resolution as in ImportItemToDoc: the cached entry first, then
                    // ContextHelper. An id that cannot be resolved is used unchanged.
                    if (importingContext.ContextIdMapping.TryGetValue(ctxRef, out realCtxRef)) ctxRef = realCtxRef;
                    else
                    {
                        DateTime startDate;
                        DateTime endDate;
                        if (ContextHelper.TryGetRealContextId(importingContext.XbrlInstance, importingContext.Mapping, ctxRef, null, null, out startDate, out endDate, out realCtxRef))
                        {
                            importingContext.ContextIdMapping[ctxRef] = realCtxRef;
                            ctxRef = realCtxRef;
                        }
                    }

                    // Contexts and units are compared as objects. An id missing from the instance
                    // gives null, which then matches only facts whose own reference is null.
                    var context = xbrlInstance.Contexts.FirstOrDefault(c => c.Id == ctxRef);

                    var unit = xbrlInstance.Units.FirstOrDefault(u => u.Id == im.UnitRef);

                    matchedFactCount += facts.Count(f => f is XBRLKernel.Item && f.QualifiedName == schemaEle.QName
                                                         && (f as XBRLKernel.Item).ContextRef == context && (f as XBRLKernel.Item).UnitRef == unit);
                }
                sectionFactCounts[mapping] = matchedFactCount;
            }

            // Max throws on an empty sequence, so at least one candidate is required. The caller
            // always adds the section itself.
            var maxFactCount = sectionFactCounts.Values.Max();
            matchedSections.AddRange(sectionFactCounts.Where(kv => kv.Value == maxFactCount).Select(kv => kv.Key));
            return matchedSections;
        }

        /// <summary>
        /// Collects every Item at any depth under the element, in depth-first order. The element
        /// itself is not included even when it is an Item.
        /// </summary>
        private static List<Item> GetItemMappings(MappingElementBase mappingEle)
        {
            List<Item> itemMappings = new List<Item>();
            GetItemMappings(mappingEle, itemMappings);
            return itemMappings;
        }

        private static void GetItemMappings(MappingElementBase mappingEle, List<Item> itemMappings)
        {
            // Elements without children end the recursion. The recursion goes into every child, so
            // items nested inside tuples and sections are also gathered.
            if (mappingEle.Children != null)
            {
                foreach (var child in mappingEle.Children)
                {
                    Item item;
                    if ((item = child as Item) != null) itemMappings.Add(item);
                    GetItemMappings(child, itemMappings);
                }
            }
        }



        /// <summary>
        /// Runs the recursive import over the section's children once per control. Each control
        /// limits lookups to its own range, and the same facts list is used for every control.
        /// </summary>
        internal static void ImportSectionToDoc(ImportingContext importingContext, Section sectionMapping, IEnumerable<ContentControl> matchingCCs, List<Fact> facts)
        {
            // Import section to doc
            foreach (var cc in matchingCCs)
                ImportToDoc(importingContext, sectionMapping.Children, facts, cc);
        }

        /// <summary>
        /// Writes one item's value. It resolves the mapping's concept, context and unit, takes the
        /// first matching fact from the given list and formats it for display. The value then goes
        /// into every control tagged with the item id (direct binding) or into table cells found
        /// through placeholders. With tupleCC set, only targets inside that block are touched and
        /// the keep-existing checks are skipped, so a missing fact writes null there.
        /// </summary>
        private static void ImportItemToDoc(Range processingRange, ImportingContext importingContext, Item itemMapping, PlaceholderInfoCache placeholderInfoCache, List<Fact> facts, out bool docChanged, ContentControl tupleCC = null)
        {
            docChanged = false;

            // A null list, passed for tuples without matching facts, becomes empty. No fact is
            // then found and null is written.
            if (facts == null) facts = new List<Fact>();

            Range tupleCCRange = null;
            Table hostingTable = null;
            // For a row tuple, the block range is widened to its whole table row, and the table
            // holding it is kept for the cell lookup at the end.
            if (tupleCC != null)
            {
                tupleCCRange = tupleCC.Range;
                var tupleMapping = itemMapping.Parent as Tuple;
                if (tupleMapping.Type == TupleType.Row)
                {
                    tupleCCRange.Expand(WdUnits.wdRow);
                    hostingTable = tupleCCRange.Tables.FirstOrDefault();
                }
            }

            var doc = importingContext.XbrlInstance;
            var schemaEle = doc.Taxonomy.GetElement(itemMapping.Concept);
            // Concepts missing from the taxonomy are skipped without touching the document.
            if (schemaEle == null) return;

            string ctxRef = itemMapping.ContextRef;

            string realCtxRef;
            // The mapping context id is resolved once to a real instance context id and cached.
            // When resolution fails, the mapping id is looked up directly among the instance
            // contexts.
            if (importingContext.ContextIdMapping.TryGetValue(ctxRef, out realCtxRef)) ctxRef = realCtxRef;
            else
            {
                DateTime startDate;
                DateTime endDate;
                if (ContextHelper.TryGetRealContextId(importingContext.XbrlInstance, importingContext.Mapping, ctxRef, null, null, out startDate, out endDate, out realCtxRef))
                {
                    importingContext.ContextIdMapping[ctxRef] = realCtxRef;
                    ctxRef = realCtxRef;
                }
            }

            var context = doc.Contexts.FirstOrDefault(x => x.Id == ctxRef);
            var unit = doc.Units.FirstOrDefault(x => x.Id == itemMapping.UnitRef);
            // When the mapping's unit id is not an instance unit id, the unit defined in the
            // mapping is matched to an instance unit by structure. This lets units with different
            // ids but equal definitions match.
            if (unit == null && !string.IsNullOrEmpty(itemMapping.UnitRef))
            {
                var u1 = importingContext.Mapping.Units.FirstOrDefault(u => u.Id == itemMapping.UnitRef);
                if (u1 != null) unit = doc.Units.FirstOrDefault(u => Unit.StructureEquals(u, u1));
            }
            // Only XBRLKernel.Item facts with the same QName and the same context and unit objects
            // qualify. If several qualify, the first in list order is used.
            var item = facts.FirstOrDefault(f => f is XBRLKernel.Item && f.QualifiedName == schemaEle.QName
                                                 && (f as XBRLKernel.Item).ContextRef == context && (f as XBRLKernel.Item).UnitRef == unit) as XBRLKernel.Item;

            // Outside tuples, keep-existing mode leaves the document unchanged when no fact is
            // found. Inside a tuple block the null is still written.
            if (item == null && importingContext.KeepExistingData && tupleCC == null)
            {
                // Failed to find data to sync, and there are existing data in the report. No need to sync.
                return;
            }

            string val;
            if (item != null)
            {
                // Decimals, value format and unit scale come from the item mapping, schema element
                // and document format settings together, and the formatted text is what gets
                // written.
                var format = DocumentInfo.Get(importingContext.WordDoc).FormatSettings;
                int? decimals;
                ItemFormat? itemValueFormat;
                ItemUnit? itemUnit;
                ItemFormatHelper.GetDecimalsAndFormat(itemMapping, schemaEle, format, out decimals, out itemValueFormat, out itemUnit);
                val = ItemFormatHelper.FormatFactValueToDisplay(item, importingContext.XbrlInstance.Taxonomy, decimals, itemValueFormat, itemUnit);
                // Runs only when a fact was found, so a year is written only for contexts that
                // actually supplied a value.
                ProcessCustomContext(importingContext, itemMapping, item);
            }
            else val = null;

            // With direct binding, the item id is the tag of one or more content controls.
            // Otherwise placeholders locate table cells.
            if (itemMapping.IsDirectBinding)
            {
                var ccs = importingContext.WordDoc.SelectContentControlsByTag(itemMapping.Id).ToList();
                if (processingRange != null) ccs = ccs.Where(c => c.Range.InRange(processingRange)).ToList();

                if (ccs != null)
                {
                    foreach (var cc in ccs)
                    {
                        Range ccRange = cc.Range;
                        if (tupleCC != null)
                        {
                            // Inside a tuple, controls outside the current block are ignored, so
                            // each block receives only its own fact.
                            if (!ccRange.InRange(tupleCCRange)) continue;
                        }
                        // In keep-existing mode outside tuples, a checkbox is set only when
                        // neither it nor any paired checkbox is checked, and other controls only
                        // while they show placeholder text. Example: a yes/no pair with "no"
                        // ticked is left alone.
                        if (importingContext.KeepExistingData && tupleCC == null)
                        {
                            if (cc.Type == WdContentControlType.wdContentControlCheckBox)
                            {
                                var pairedCheckboxs = CheckBoxHandler.GetPairedCheckboxs(cc);

                                if (pairedCheckboxs == null || pairedCheckboxs.All(c => !c.Checked))
                                    WordHelper.SetContentControlValue(cc, val);
                            }
                            else if (cc.ShowingPlaceholderText) WordHelper.SetContentControlValue(cc, val);
                        }
                        else WordHelper.SetContentControlValue(cc, val);

                        // For items with LinkTo entries, a value that parses as a boolean is
                        // passed to LinkedSectionHandler as isShown. Any other value, or an empty
                        // one, passes null.
                        if (itemMapping.LinkTo != null && itemMapping.LinkTo.Count > 0)
                        {
                            bool? isShown = null;
                            bool linkedIsShown;
                            if (!string.IsNullOrEmpty(val) && bool.TryParse(val, out linkedIsShown)) isShown = linkedIsShown;
                            LinkedSectionHandler.OnSwitcherValueChanged(cc, isShown);
                        }
                    }
                }
                else
                {
                    LogHelper.LogErrMsg("Failed to import the Content Control of MAPPING_ID : [{0}].", itemMapping.Id);
                }
            }
            else
            {
                // Placeholder binding. The PlaceholderX cell gives the row, and an optional
                // PlaceholderY gives the column. Both must be in the same table, matched by
                // identical table start and end positions.
                if (!string.IsNullOrEmpty(itemMapping.PlaceholderX))
                {
                    var pXlist = placeholderInfoCache.Get(itemMapping.PlaceholderX);
                    bool hasPlaceholderY = !string.IsNullOrEmpty(itemMapping.PlaceholderY);
                    List<PlaceholderInfoCache.PlaceholderInfo> pYlist = null;
                    if (hasPlaceholderY)
                    {
                        pYlist = placeholderInfoCache.Get(itemMapping.PlaceholderY);

                        // If PlaceholderY has no occurrence in the document, this item is not
                        // imported at all.
                        if (pYlist == null || pYlist.Count == 0) return;

                        foreach (var pY in pYlist)
                        {
                            // Table positions are read again so the start and end comparison below
                            // uses current values.
                            pY.ReFetchHostingTableRange();
                        }
                    }

                    foreach (var pX in pXlist)
                    {
                        pX.ReFetchHostingTableRange();

                        if (tupleCC != null)
                        {
                            // Inside a tuple, PlaceholderX occurrences whose table lies outside
                            // the block are ignored.
                            if (!pX.HostingTable.Range.InRange(tupleCCRange)) continue;
                        }
                        var table = pX.HostingTable;
                        if (table != null)
                        {
                            PlaceholderInfoCache.PlaceholderInfo matchedPY = null;
                            if (hasPlaceholderY)
                            {
                                matchedPY = pYlist.FirstOrDefault(p => p.HostingTableRangeStart == pX.HostingTableRangeStart
                                                                       && p.HostingTableRangeEnd == pX.HostingTableRangeEnd);
                                if (matchedPY == null) continue;
                            }

                            // Without PlaceholderY, the target column is the one after the
                            // PlaceholderX column; for example, ColIndex 2 gives 3. With
                            // PlaceholderY, it is that placeholder's adjusted column index.
                            var rowIdx = pX.RowIndex;
                            int adjustedColIdx = 1;
                            if (matchedPY != null)
                            {
                                adjustedColIdx = matchedPY.AdjustedColIndex;
                            }
                            else
                            {
                                adjustedColIdx = pX.ColIndex + 1;
                            }

                            Cell cellToBeChanged = null;

                            // Here is a bug for ColumnIndex whose value is always 0, so we use the CellRange instead.
                            var rg = pX.Cell.Range;
                            // The PlaceholderX cell range is widened to its whole row, and the row
                            // cell whose column equals the target is chosen. If several match, the
                            // last one wins.
                            rg.Expand(WdUnits.wdRow);
                            foreach (Cell c in rg.Cells)
                            {
                                var colIdx = c.ColumnIndex;
                                // With a table cache and a PlaceholderY, each Word column index is
                                // converted to the cache's adjusted index so it can be compared
                                // with AdjustedColIndex. A cache failure ends this item's import.
                                if (pX.TableCache != null && matchedPY != null)
                                {
                                    try
                                    {
                                        colIdx = pX.TableCache.GetAdjColIndex(rowIdx, colIdx);
                                    }
                                    catch
                                    {
                                        // Table cache failed.
                                        return;
                                    }
                                }
                                if (colIdx == adjustedColIdx) cellToBeChanged = c;
                            }

                            if (cellToBeChanged != null)
                            {
                                if (importingContext.KeepExistingData && tupleCC == null)
                                {
                                    // Only import those empty cells (no matter whether there are CC or not)
                                    string cVal = cellToBeChanged.Range.Text;
                                    // Word cell text ends with the end-of-cell marks '\r' and
                                    // '\a'. Trimming them and then whitespace leaves an empty
                                    // string for a cell that looks empty.
                                    if (!string.IsNullOrEmpty(cVal)) cVal = cVal.Trim(new[] { '\r', '\a' }).Trim();
                                    if (string.IsNullOrEmpty(cVal)) WordHelper.SetCellValue(cellToBeChanged, val);
                                }
                                else WordHelper.SetCellValue(cellToBeChanged, val);
                            }
                        }
                    }
                }
                else if (tupleCC != null)
                {
                    // Tuple item without direct binding or PlaceholderX. The value goes into a
                    // cell of the block's row: the column of a PlaceholderY in the same table, or
                    // the first cell when there is no PlaceholderY. Only row tuples set
                    // hostingTable, so other tuple types write nothing here.
                    bool hasPlaceholderY = !string.IsNullOrEmpty(itemMapping.PlaceholderY);
                    if (hostingTable != null)
                    {
                        int colIndex = 0;

                        Cell cell = null;
                        if (hasPlaceholderY)
                        {
                            var pYlist = placeholderInfoCache.Get(itemMapping.PlaceholderY);
                            if (pYlist == null || pYlist.Count == 0) return;

                            foreach (var pY in pYlist)
                            {
                                pY.ReFetchHostingTableRange();
                            }

                            var hostingTableRange = hostingTable.Range;
                            int rangeStart = hostingTableRange.Start;
                            int rangeEnd = hostingTableRange.End;

                            // The PlaceholderY must sit in the very table that holds this row,
                            // checked by equal start and end positions. Otherwise the item is
                            // skipped.
                            var matchedPY = pYlist.FirstOrDefault(p => p.HostingTableRangeStart == rangeStart && p.HostingTableRangeEnd == rangeEnd);
                            if (matchedPY == null) return;
                            colIndex = matchedPY.AdjustedColIndex;

                            // Without a table cache, the Word ColumnIndex is compared directly.
                            // With one, each cell's row and column are converted to the adjusted
                            // index, and the last match is kept.
                            if (matchedPY.TableCache == null)
                                cell = tupleCCRange.Cells.FirstOrDefault(c => c.ColumnIndex == colIndex);
                            else
                            {
                                var docCache = UnuniformedTableCache.Get(importingContext.WordDoc);
                                var t = docCache.GetTableCache(matchedPY.HostingTable);

                                foreach (Cell c in tupleCCRange.Cells)
                                {
                                    var ortIdx = t.GetAdjColIndex(c.RowIndex, c.ColumnIndex);
                                    if (ortIdx == colIndex) cell = c;
                                }
                            }
                        }
                        else
                        {
                            cell = tupleCCRange.Cells.FirstOrDefault();
                        }

                        if (cell != null)
                        {
                            if (importingContext.KeepExistingData && tupleCC == null)
                            {
                                // Only import those empty cells (no matter whether there are CC or not)
                                string cVal = cell.Range.Text;
                                if (!string.IsNullOrEmpty(cVal)) cVal = cVal.Trim(new[] { '\r', '\a' }).Trim();
                                if (string.IsNullOrEmpty(cVal)) WordHelper.SetCellValue(cell, val);
                            }
                            else WordHelper.SetCellValue(cell, val);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// For contexts whose id contains the custom-context pattern (the CUSTOM_CONTEXT prefix,
        /// one digit, then the DURATION_END suffix), writes the fact's year into every control
        /// tagged by the matching CustomContext mapping. A duration gives its start year, an
        /// instant gives its own year, and any other period type gives 0. Other context ids are
        /// just marked processed.
        /// </summary>
        private static void ProcessCustomContext(ImportingContext importingContext, Item itemMapping, XBRLKernel.Item item)
        {
            string contextId = itemMapping.ContextRef;
            if (importingContext.CustomContextProcessed.Contains(contextId)) return;

            string idPattern = string.Format(@"{0}\d{1}", Prefix.CUSTOM_CONTEXT, Suffix.DURATION_END);

            if (Regex.IsMatch(contextId, idPattern))
            {
                var customCtxMappings = importingContext.Mapping.GetMappingElements<PRILATO.Common.XbrlMapping.CustomContext>();
                var customCtxMapping = customCtxMappings.FirstOrDefault(cm => cm.ContextRef == contextId);
                if (customCtxMapping != null)
                {
                    var period = item.ContextRef.Period;
                    int year = 0;
                    if (period.Type == ContextPeriodType.Duration) year = period.StartDate.Year;
                    else if (period.Type == ContextPeriodType.Instant) year = period.InstantDate.Year;

                    using (var topPms = importingContext.WordDoc.SelectContentControlsByTag(customCtxMapping.Id))
                    {
                        foreach (ContentControl cc in topPms)
                        {
                            try
                            {
                                // The control is unlocked before its text is replaced. A failure
                                // on one control is logged and the others are still updated.
                                cc.LockContents = false;
                                cc.Range.Text = year.ToString();
                            }
                            catch (Exception ex)
                            {
                                LogHelper.LogErrMsg(ex);
                            }
                        }
                    }
                    // Marked after the first fact found for this context, so later items that
                    // share it do not write the year again.
                    importingContext.CustomContextProcessed.Add(contextId);
                }
            }
            else importingContext.CustomContextProcessed.Add(contextId);
        }

        /// <summary>
        /// Makes the number of tuple blocks match the number of tuple facts, then fills block i
        /// with fact i in document order. Missing blocks are made by copying the last block (table
        /// rows for row tuples, paragraphs otherwise). Extra blocks are deleted, keeping at least
        /// one. Example: 2 blocks and 5 facts add 3 copies; 4 blocks and 1 fact delete blocks 2 to
        /// 4.
        /// </summary>
        private static void ImportTupleToDoc(ImportingContext importingContext, Tuple tupleMapping, List<ContentControl> matchingCCs, List<Fact> facts, ContentControl parentCC = null)
        {
            Range parentCCRange = null;
            if (parentCC != null) parentCCRange = parentCC.Range;

            var tupleSchemaEle = importingContext.XbrlInstance.Taxonomy.GetElement(tupleMapping.Concept);
            // Tuple facts are matched by concept QName only, and their list order decides which
            // block each one fills.
            var matchedTuples = facts.Where(f => f.QualifiedName == tupleMapping.Concept).ToList();

            // IDs of the blocks present before resizing, used to tell newly copied controls from
            // existing ones.
            var oriCCsKeyId = new Dictionary<string, ContentControl>();
            foreach (ContentControl cc in matchingCCs) oriCCsKeyId[cc.ID] = cc;

            using (new ProcessTimer(LogHelper, "Internal: Auto Generate Tuples", 0))
            {
                if (matchingCCs.Count < matchedTuples.Count)
                {
                    int rowsToBeAdded = matchedTuples.Count - matchingCCs.Count;

                    var lastMatchedCC = matchingCCs.LastOrDefault();

                    // No block of this tuple exists. For section tuples in a switch group, the
                    // last block by position (within the parent range) of the first substitute
                    // tuple id that has one is copied under this tuple's id, matchedTuples.Count
                    // times. In every other case no block is created and the fill loop finds
                    // nothing.
                    if (lastMatchedCC == null)
                    {
                        if (tupleMapping.Type == TupleType.Section
                            && !string.IsNullOrEmpty(tupleMapping.SwitchGroup)
                            && !string.IsNullOrEmpty(tupleMapping.SwitchCase))
                        {
                            var sbstTupleIds = TupleHelper.GetSubstituteTupleIds(tupleMapping.SwitchGroup,
                                tupleMapping.SwitchCase, importingContext.Mapping);
                            ContentControl matchedCC = null;
                            foreach (var id in sbstTupleIds)
                            {
                                var ccs = importingContext.WordDoc.SelectContentControlsByTag(id).ToList();
                                if (parentCCRange != null)
                                {
                                    ccs = ccs.Where(c => c.Range.InRange(parentCCRange)).ToList();
                                }

                                ccs = ccs.OrderBy(c => c.Range.Start).ToList();
                                matchedCC = ccs.LastOrDefault();
                                if (matchedCC != null)
                                {
                                    break;
                                }
                            }
                            if (matchedCC != null)
                            {
                                var doc = importingContext.WordDoc;

                                int lastMatchePara = matchedCC.Range.End;
                                int pageBefore = doc.Range().End;

                                TupleHelper.DuplicateSubstituteTupleParas(matchedCC,
                                    tupleMapping.Id, DuplicateBlockPosition.Below, matchedTuples.Count);

                                // The new content is found through document growth: the copied
                                // block's end plus the change in document length bounds the
                                // inserted copies. Example: a block ending at 500 in a document
                                // growing from 2000 to 2600 gives the range 500 to 1100.
                                int paraNumAfter = lastMatchePara + (doc.Range().End - pageBefore);

                                var newranage = doc.Range(lastMatchePara, paraNumAfter);

                                // Only controls with this tuple's tag that did not exist before
                                // are taken as new blocks and added to the list to be filled.
                                foreach (ContentControl cc in newranage.ContentControls)
                                {
                                    if (cc.Tag == tupleMapping.Id && !oriCCsKeyId.ContainsKey(cc.ID))
                                    {
                                        WordHelper.ResetParentObject(cc, importingContext.WordDoc);
                                        matchingCCs.Add(cc);
                                    }
                                }
                            }
                        }
                    }
                    else
                    {
                        // Row tuples copy table rows below the last block, and other tuple types
                        // copy its paragraphs. Both find the new controls through the same
                        // length-difference range.
                        if (tupleMapping.Type == TupleType.Row)
                        {
                            int lastMatchPara = lastMatchedCC.Range.End;
                            int pageBefore = importingContext.WordDoc.Range().End;

                            TupleHelper.DuplicateTupleRows(lastMatchedCC,
                                DuplicateBlockPosition.Below, rowsToBeAdded);

                            int paraNumAfter = lastMatchPara + (importingContext.WordDoc.Range().End - pageBefore);

                            using (var newranage = importingContext.WordDoc.Range(lastMatchPara, paraNumAfter))
                            {
                                foreach (ContentControl cc in newranage.ContentControls)
                                {
                                    if (cc.Tag == tupleMapping.Id && !oriCCsKeyId.ContainsKey(cc.ID))
                                    {
                                        WordHelper.ResetParentObject(cc, lastMatchedCC);
                                        matchingCCs.Add(cc);
                                    }
                                }
                            }
                        }
                        else
                        {
                            using (var rg = lastMatchedCC.Range)
                            {
                                var doc = rg.Document;

                                int lastMatchPara = rg.End;
                                int pageBefore = doc.Range().End;

                                TupleHelper.DuplicateTupleParas(lastMatchedCC,
                                    DuplicateBlockPosition.Below, rowsToBeAdded);

                                int paraNumAfter = lastMatchPara + (doc.Range().End - pageBefore);

                                var newranage = doc.Range(lastMatchPara, paraNumAfter);

                                foreach (ContentControl cc in newranage.ContentControls)
                                {
                                    if (cc.Tag == tupleMapping.Id && !oriCCsKeyId.ContainsKey(cc.ID))
                                    {
                                        WordHelper.ResetParentObject(cc, lastMatchedCC);
                                        matchingCCs.Add(cc);
                                    }
                                }
                            }
                        }
                    }
                }
                else if (matchingCCs.Count > matchedTuples.Count)
                {
                    var ccToBeRemoved = new List<ContentControl>();
                    // Math.Max keeps index 0, so one block survives even when there are no facts.
                    // A block that fails to delete is logged and stays in the list.
                    for (int i = Math.Max(matchedTuples.Count, 1); i < matchingCCs.Count; i++)
                    {
                        try
                        {
                            TupleHelper.DeleteTuple(matchingCCs[i], tupleMapping.Type);
                            ccToBeRemoved.Add(matchingCCs[i]);
                        }
                        catch (Exception ex)
                        {
                            LogHelper.LogErrMsg(ex);
                        }
                    }
                    foreach (ContentControl cc in ccToBeRemoved) matchingCCs.Remove(cc);
                }
            }

            // Placeholder positions are read after resizing, because adding or deleting blocks
            // moves the tables.
            var placeholderInfoCache = new PlaceholderInfoCache(importingContext.WordDoc);

            // With no tuple facts, only the first block's direct items are written, with a null
            // fact list, which writes null into them. Nested tuples and sections are left as they
            // are.
            if (matchedTuples.Count == 0)
            {
                var firstCC = matchingCCs.FirstOrDefault();
                if (firstCC == null) return;
                foreach (var m in tupleMapping.Children)
                {
                    if (m is Item)
                    {
                        var itemMapping = m as Item;
                        bool docChanged = false;
                        ImportItemToDoc(parentCCRange, importingContext, itemMapping, placeholderInfoCache, null, out docChanged, firstCC);
                        if (docChanged)
                        {
                            placeholderInfoCache = new PlaceholderInfoCache(importingContext.WordDoc);
                        }
                    }
                    else if (m is Tuple)
                    {
                        continue;
                    }
                    else if (m is Section)
                    {
                        continue;
                    }
                }
            }
            else
            {
                // Blocks are sorted by document position so fact i goes to the i-th block from the
                // top. Copies that were appended to the end of the list move into their place in
                // the document.
                matchingCCs = matchingCCs.OrderBy(c => c.Range.Start).ToList();
                for (int i = 0; i < matchedTuples.Count; i++)
                {
                    var matchedTuple = matchedTuples[i] as XBRLKernel.Tuple;
                    ContentControl cc = null;

                    // If copying produced fewer blocks than facts, the index runs past the list,
                    // the exception is swallowed, and the remaining facts are not imported.
                    try
                    {
                        cc = matchingCCs[i];
                    }
                    catch (Exception) { }
                    if (cc == null) break;

                    foreach (var m in tupleMapping.Children)
                    {
                        if (m is Item)
                        {
                            var itemMapping = m as Item;
                            bool docChanged = false;
                            // Only the facts nested in this tuple fact are searched, so each block
                            // gets its own values.
                            ImportItemToDoc(parentCCRange, importingContext, itemMapping, placeholderInfoCache, matchedTuple.Facts, out docChanged, cc);
                            if (docChanged)
                            {
                                placeholderInfoCache = new PlaceholderInfoCache(importingContext.WordDoc);
                            }
                        }
                        else if (m is Tuple)
                        {
                            var childTupleMapping = m as Tuple;
                            // Child tuples are limited to controls inside the current block, and
                            // their import uses this block as parent scope.
                            var cCCs = importingContext.WordDoc.SelectContentControlsByTag(childTupleMapping.Id);
                            var tupleCCRange = cc.Range;
                            var childTupleMatchedCCs = cCCs.Where(c => c.Range.InRange(tupleCCRange)).ToList();

                            // Same keep-existing check as at the top level, limited to the child
                            // tuple's blocks inside this block. If any non-blank value exists, the
                            // child tuple is skipped.
                            if (importingContext.KeepExistingData)
                            {
                                var exportingContext = new ExportReport.ExportContext
                                {
                                    XbrlInstance = MappingUtils.GenerateXbrlInstance(importingContext.Mapping),
                                    WordDoc = importingContext.WordDoc,
                                    Mapping = importingContext.Mapping,
                                    PlaceholderInfoCache = placeholderInfoCache,
                                    TupleIdSeq = 0
                                };

                                var exportedFacts = new List<Fact>();
                                ExportReport.ExportTupleToXbrl(exportingContext, childTupleMapping, childTupleMatchedCCs, exportedFacts, parentCC);

                                // Remove empty items,
                                XbrlInstance.RemoveBlankItems(exportedFacts);

                                if (exportedFacts.Count > 0)
                                {
                                    /* If empty, we do not need to keep anything
                                         * and thus, we do not have the risk of double importing data */
                                    continue;
                                }
                            }

                            ImportTupleToDoc(importingContext, childTupleMapping, childTupleMatchedCCs, matchedTuple.Facts, cc);
                        }
                        else if (m is Section)
                        {
                            var sectionMapping = m as Section;

                            // Nested sections are imported for each block with that block's facts.
                            // The switch-case selection used at the recursive level is not applied
                            // here.
                            var cCCs = importingContext.WordDoc.SelectContentControlsByTag(sectionMapping.Id);
                            var tupleCCRange = cc.Range;
                            var matchedCCs = cCCs.Where(c => c.Range.InRange(tupleCCRange)).ToList();

                            // A nested section whose export holds any non-blank fact keeps its
                            // existing content.
                            if (importingContext.KeepExistingData)
                            {
                                var exportingContext = new ExportReport.ExportContext
                                {
                                    XbrlInstance = MappingUtils.GenerateXbrlInstance(importingContext.Mapping),
                                    WordDoc = importingContext.WordDoc,
                                    Mapping = importingContext.Mapping,
                                    PlaceholderInfoCache = placeholderInfoCache,
                                    TupleIdSeq = 0
                                };

                                var exportedFacts = new List<Fact>();
                                ExportReport.ExportSectionToXbrl(exportingContext, sectionMapping, matchedCCs, exportedFacts);

                                // Remove empty items,
                                XbrlInstance.RemoveBlankItems(exportedFacts);

                                if (exportedFacts.Count > 0)
                                {
                                    continue;
                                }
                            }

                            ImportSectionToDoc(importingContext, sectionMapping, matchedCCs, matchedTuple.Facts);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// Shows a single-file open dialog filtered to .xml files, with an all-files option.
        /// Returns the chosen path, or null when the user cancels.
        /// </summary>
        private static string SelectXbrlInstanceFileToImport()
        {
            var dlg = new OpenFileDialog();
            dlg.Filter = string.Format("XML Files|{0}|All files(*.*)|*.*", "*.xml");
            dlg.Multiselect = false;
            // CheckFileExists makes the dialog refuse names of files that do not exist, so the
            // returned path pointed to an existing file when it was chosen.
            dlg.CheckFileExists = true;
            if (dlg.ShowDialog() == DialogResult.OK)
            {
                return dlg.FileName;
            }

            return null;
        }
    }
}
