/*
 * Keeps one DocumentContext per Word document in a static list that is locked during lookup, and
 * GetContext creates each entry the first time it is asked for. On creation,
 * ConstructDocumentContext reads the document variables __ReportId, __DocId and
 * var_FinacialStatement, and treats the document as a report when XbrlInfo gives a non-empty
 * ReportCode. For reports it writes any missing ids back as new GUIDs, looks up the ReportConfig
 * by report code and template name, and loads the XBRL taxonomy for XBRL or summary configs. Later
 * writes through FinacialStatement and SetReportId update both the context and the document's
 * variables, so the values are stored in the file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System.Windows;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using PRILATO.Common;
using PRILATO.Common.Utils.Logger;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    internal class DocumentContext
    {
        /// <summary>
        /// Shared by all documents; GetContext locks on this list. Entries are added but never
        /// removed here, so disposed documents remain as skipped entries.
        /// </summary>
        private static List<DocumentContext> contextList = new List<DocumentContext>();

        /// <summary>
        /// Holds the proxy returned by WordHelper.DuplicateDocProxy in GetContext, which is also
        /// the document that comparisons in later lookups are made against.
        /// </summary>
        private Document wordDoc;
        
        private DocumentContext()
        {
            // DocID starts empty, so a non-report document without a __DocId variable keeps an
            // empty DocID, while ReportID stays null.
            DocID = string.Empty;
        }

        /// <summary>
        /// Set only during construction, when XbrlInfo reports a non-empty ReportCode.
        /// </summary>
        public bool IsReport {get; private set;}

        public ReportConfig ReportConfig { get; private set; }

        public Document Doc
        {
            get
            {
                return wordDoc;

            }
        }

        public string ReportID { get; private set; }

        public string DocID { get; private set; }

        public XBRLKernel.XbrlTaxonomy XbrlTaxonomy { get; private set; }

        //隶属于哪个财务报表
        string finacialStatement;
        public string FinacialStatement
        {
            get { return finacialStatement; }
            // Writes the value to the field, to a document variable and to a custom property with
            // the same name; construction reads it back from the variable.
            set
            {
                finacialStatement = value;
                SetVariable(wordDoc, "var_FinacialStatement", value);
                WordHelper0.TrySetCustomPropertyValue(wordDoc, "var_FinacialStatement", value);
            }
        }


        /// <summary>
        /// Updates an existing variable with the exact same name, or deletes it when the value is
        /// null or empty; otherwise it adds a new variable. It does nothing for a null, disposed or
        /// disposing document.
        /// </summary>
        private static void SetVariable(Document wordDoc, string name,string value)
        {
            if (wordDoc == null || wordDoc.IsDisposed || wordDoc.IsCurrentlyDisposing)
                return;

            using (Variables vars = wordDoc.Variables)
            {
                foreach (Variable v in vars)
                {
                    if (v.Name == name)
                    {
                        if(!string.IsNullOrEmpty(value))
                            v.Value = value;
                        else
                            v.Delete();

                        return;
                    }
                }

                vars.Add(name, value);
            }
        }

        /// <summary>
        /// Returns the cached context whose document equals the argument, or otherwise builds,
        /// caches and returns a new one. It returns null, after logging, for a null or disposed
        /// document or when construction throws.
        /// </summary>
        public static DocumentContext GetContext(Document document)
        {
            if(document == null)
            {
                LogHelper.LogErrMsg("当前文档是空的。");
                return null;
            }

            lock(contextList)
            {

            
                foreach (DocumentContext c in contextList)
                {
                    // Exceptions while checking a cached entry are ignored, so the search moves on
                    // to the next entry.
                    try
                    {
                        if (!c.wordDoc.IsDisposed && !c.wordDoc.IsCurrentlyDisposing && c.wordDoc == document)
                            return c;
                
                    }
                    catch(Exception ){}
                }

                try
                {
                    if (document.IsDisposed || document.IsCurrentlyDisposing)
                    {
                        LogHelper.LogErrMsg("当前文档已经被释放。");
                        return null;
                    }

                    var newDoc = WordHelper.DuplicateDocProxy(document);
                    var context = ConstructDocumentContext(newDoc);

                    contextList.Add(context);
                    return context;
                }
                catch (Exception ex)
                {
                    LogHelper.LogErrMsg(ex, "获取当前文档失败。");
                    return null;
                }
            }
        }

        private static DocumentContext ConstructDocumentContext(Document wordDoc)
        {
            using (new ProcessTimer(LogHelper, "获取当前文档失败。"))
            {

                DocumentContext context = new DocumentContext();

                context.wordDoc = wordDoc;
                using (Variables vars = wordDoc.Variables)
                {
                    foreach (Variable v in vars)
                    {
                        // Variable names are compared case-insensitively when read, but the
                        // existence checks below use exact names.
                        if (string.Equals(v.Name, "__ReportId", StringComparison.OrdinalIgnoreCase))
                        {
                            context.ReportID = v.Value;
                        }
                        else if (string.Equals(v.Name, "__DocId", StringComparison.OrdinalIgnoreCase))
                        {
                            context.DocID = v.Value;

                        }
                        else if(string.Equals(v.Name, "var_FinacialStatement", StringComparison.OrdinalIgnoreCase))
                        {
                            context.finacialStatement = v.Value;
                        }
                    }
                    XbrlInfo info = new XbrlInfo(wordDoc);

                    // Only a non-empty ReportCode marks the document as a report; non-reports get
                    // no ids, config or taxonomy.
                    if (!string.IsNullOrEmpty(info.ReportCode))
                        context.IsReport = true;

                    if (context.IsReport)
                    {
   
                        // Missing ids are created as new GUIDs in the document and stored as
                        // ReportID and DocID of this context.
                        if (!vars.Any(v => v.Name == "__DocId"))
                        {
                            context.DocID = Guid.NewGuid().ToString();
                            vars.Add("__DocId", context.DocID);
                        }
                        if (!vars.Any(v => v.Name == "__ReportId"))
                        {
                            context.ReportID = Guid.NewGuid().ToString();
                            vars.Add("__ReportId", context.ReportID);
                        }

                        string templateName = info.Template;
                        if (string.IsNullOrEmpty(templateName))
                            templateName = WordHelper.GetTemplateName(wordDoc);
                        context.ReportConfig = XbrlUtils0.GetConfig(info.ReportCode, templateName);

                        // A null config is only logged; the context is still returned, with no
                        // config and no taxonomy.
                        if(context.ReportConfig == null)
                        {
                            LogHelper.LogErrMsg("当前报表不属于任何一种报表。ReportCode: {0}", info.ReportCode);
                        }

                        // The taxonomy is loaded only for XBRL or summary configs. A failure is
                        // logged and leaves XbrlTaxonomy null, so construction still succeeds.
                        if (context.ReportConfig != null && 
                            (context.ReportConfig.IsXBRL || context.ReportConfig.Type == ReportType.Summary))
                        {
                            try
                            {
                                var t = new XbrlTemplate(context.ReportConfig);
                                context.XbrlTaxonomy = XbrlUtils0.GetXbrlTaxonomy(t);
                            }
                            catch (Exception ex)
                            {
                                LogHelper.LogErrMsg(ex, "加载Variables成功。");
                            }
                        }

                    }

                    return context;
                }
            }
        }



        /// <summary>
        /// Stores the id as a string, both in the property and in the __ReportId variable,
        /// overwriting an exact-name match or adding the variable when it is absent.
        /// </summary>
        public void SetReportId(Guid reportId)
        {
            ReportID = reportId.ToString();
            using (Variables vars = wordDoc.Variables)
            {
                Variable v = vars.FirstOrDefault(it => it.Name == "__ReportId");
                if (v != null)
                    v.Value = reportId.ToString();
                else
                    vars.Add("__ReportId", reportId.ToString());
            }
        }
    }
}
