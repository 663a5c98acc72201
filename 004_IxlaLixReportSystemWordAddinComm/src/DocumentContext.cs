/*
 * Keeps one DocumentContext per open Word document in a static list. Each context holds the report
 * identity stored in document variables, together with the report configuration and XBRL taxonomy.
 * GetContext is the only way to get a context: it returns a cached entry or builds a new one.
 * Building one reads the document variables and decides whether the document is a report. For
 * reports, it adds missing DocID/ReportID variables, loads the config and, for XBRL or MingXi
 * configs, reconciles the financial-statement value and loads the taxonomy. The setters for
 * FinacialStatement and SetReportId write back to the document, so the in-memory values and the
 * stored variables stay in step.
 */
using IxlaLix.ReportSystem.Common;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using XBRLKernel;
using Application=NetOffice.WordApi.Application;
using Document = NetOffice.WordApi.Document;
using XBRLKernel.Common;
using System.Diagnostics.CodeAnalysis;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class DocumentContext
    {
        /// <summary>
        /// Shared by all documents. GetContext locks on it while it searches and adds.
        /// </summary>
        private static List<DocumentContext> contextList;

        private Document wordDoc;

        private bool _isReport;
        private ReportConfig _reportConfig;
        private string _reportID;
        private string _docID;
        private XbrlTaxonomy _xbrlTaxonomy;
        private string finacialStatement;

        static DocumentContext()
        {
            contextList = new List<DocumentContext>();
        }

        [SuppressMessage("ReSharper", "RedundantOverridenMember")]
        private DocumentContext()
        {
            // DocID starts as an empty string, but ReportID stays null when the document has no
            // such variable and is not a report.
            DocID = string.Empty;
        }

        //是否为报表文档.
        public bool IsReport
        {
            get { return _isReport; }
            private set { _isReport = value; }
        }

        //所属报表的配置信息.
        public ReportConfig ReportConfig
        {
            get { return _reportConfig; }
            private set { _reportConfig = value; }
        }


        //当前文档所属的报表文档对象.
        public Document Doc
        {
            get { return wordDoc; }
        }

        //报表ID.
        public string ReportID
        {
            get { return _reportID; }
            private set { _reportID = value; }
        }

        // 文档ID;
        public string DocID
        {
            get { return _docID; }
            private set { _docID = value; }
        }

        //当前文档所属的报表文档对应的XBRL内核. 
        public XbrlTaxonomy XbrlTaxonomy
        {
            get { return _xbrlTaxonomy; }
            private set { _xbrlTaxonomy = value; }
        }

        /// <summary>
        /// Setting the value writes the field, the document variable and the custom property. An
        /// empty or null value deletes the variable rather than storing it empty.
        /// </summary>
        public string FinacialStatement
        {
            get { return finacialStatement; }
            set 
            { 
                finacialStatement = value;
                SetVariable(wordDoc, Strings.FinacialStatement, value);

                WordHelper.TrySetCustomPropertyValue(wordDoc, Strings.FinacialStatement, value);
            }
        }

        /// <summary>
        /// Updates the first variable with a matching name, or deletes it when the value is null or
        /// empty. When no variable matches, a new one is added with the value as given. Does
        /// nothing for a null, disposed or disposing document.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("ReSharper", "CSharpWarnings::CS0168")]
        [SuppressMessage("ReSharper", "UnusedVariable")]
        [SuppressMessage("ReSharper", "ExceptionNotDocomented")]
        private static void SetVariable(Document wordDoc, string name, string value)
        {
            if (wordDoc == null || wordDoc.IsDisposed || wordDoc.IsCurrentlyDisposing)
            {
                return;
            }
            using (Variables variables = wordDoc.Variables)
            {
                foreach (Variable v in variables)
                {
                    if (v.Name == name)
                    {
                        if (!string.IsNullOrEmpty(value))
                        {
                            v.Value = value;
                        }
                        else
                        {
                            v.Delete();
                        }
                        return;
                    }
                }
                variables.Add(name, value);
            }
        }

        /// <summary>
        /// Returns null when the document is null, disposed or fails during construction. Otherwise
        /// it returns the cached context whose document equals the argument, or builds, caches and
        /// returns a new one.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("ReSharper", "ExceptionNotDocomented")]
        public static DocumentContext GetContext(Document document)
        {
            if (document == null)
            {
                LogHelperLocator.LogHelper.LogErrMsg("Document为null！");
                return null;
            }
            lock (contextList)
            {
                foreach (DocumentContext dc in contextList)
                {
                    // An entry whose proxy throws is skipped, so one broken entry cannot stop the
                    // search.
                    try
                    {
                        if (!dc.wordDoc.IsDisposed && !dc.wordDoc.IsCurrentlyDisposing && dc.wordDoc == document)
                        {
                            return dc;
                        }
                    }
                    catch (Exception ex)
                    {

                    }
                }
                try
                {
                    if (document.IsDisposed || document.IsCurrentlyDisposing)
                    {
                        LogHelperLocator.LogHelper.LogErrMsg("document已经Disposed！");
                        return null;
                    }
                    // The context stores the proxy from WordHelper.DuplicateDocProxy rather than
                    // the caller's object, so later disposal of the argument does not reach the
                    // cached entry.
                    var dc2 = ConstructDocumentContext(WordHelper.DuplicateDocProxy(document));
                    contextList.Add(dc2);
                    return dc2;
                }
                catch (Exception ex)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(ex, "GetContext发生错误！");
                    return null;
                }
            }
            
        }

        /// <summary>
        /// Variable names are matched ignoring case when they are read. If several variables match,
        /// the last one read wins.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static DocumentContext ConstructDocumentContext(Document wordDoc)
        {
            using (new ProcessTimer(LogHelperLocator.LogHelper, "GetContext发生错误！", 0))
            {
                var dc = new DocumentContext();
                dc.wordDoc = wordDoc;
                using (Variables variables = wordDoc.Variables)
                {
                    foreach (Variable v in variables)
                    {
                        if (string.Equals(v.Name, Strings.ReportID, StringComparison.OrdinalIgnoreCase))
                        {
                            dc.ReportID = v.Value;
                        }
                        else if (string.Equals(v.Name, Strings.DocID, StringComparison.OrdinalIgnoreCase))
                        {
                            dc.DocID = v.Value;
                        }
                        else if (string.Equals(v.Name, Strings.FinacialStatement, StringComparison.OrdinalIgnoreCase))
                        {
                            dc.finacialStatement = v.Value;
                        }
                    }

                    var xbrl = new XbrlInfo(wordDoc);
                    // A non-empty ReportCode is the only thing that marks a document as a report.
                    // Non-reports keep just the values read from variables and get no config or
                    // taxonomy.
                    if (!string.IsNullOrEmpty(xbrl.ReportCode))
                    {
                        dc.IsReport = true;
                    }
                    if (dc.IsReport)
                    {
                        // Here the check for an existing variable compares names exactly, and a
                        // new GUID is stored only when none matches. Because of this, DocID and
                        // ReportID are always non-empty for a report whose variables were missing.
                        if (!variables.Any((v => v.Name == Strings.DocID)))
                        {
                            dc.DocID = Guid.NewGuid().ToString();
                            variables.Add(Strings.DocID, dc.DocID);
                        }

                        if (!variables.Any((Func<Variable, bool>) (v => v.Name == Strings.ReportID)))
                        {
                            dc.ReportID = Guid.NewGuid().ToString();
                            variables.Add(Strings.ReportID, dc.ReportID);
                        }

                        string templateName = xbrl.Template;
                        // Falls back to WordHelper.GetTemplateName when the XBRL info has no
                        // template name.
                        if (string.IsNullOrEmpty(templateName))
                        {
                            templateName = WordHelper.GetTemplateName(wordDoc);
                        }
                        dc.ReportConfig = XbrlUtils.GetConfig(xbrl.ReportCode, templateName);
                        // A missing config is logged and construction goes on. The context is
                        // still returned, with a null ReportConfig and no taxonomy.
                        if (dc.ReportConfig == null)
                        {
                            LogHelperLocator.LogHelper.LogErrMsg(Strings.NoConfigFoundLabelName, xbrl.ReportCode);
                        }

                        //添加对新模版的处理 
                        if (dc.ReportConfig != null && (dc.ReportConfig.IsXBRL || dc.ReportConfig.Type == ReportType.MingXi))
                        {
                            TransferFinacialStatement(dc);

                            // A taxonomy load failure is logged and leaves XbrlTaxonomy null
                            // instead of failing GetContext.
                            try
                            {
                                var template = new XbrlTemplate(dc.ReportConfig);
                                dc.XbrlTaxonomy = XbrlUtils.GetXbrlTaxonomy(template);
                            }
                            catch (Exception ex)
                            {
                                LogHelperLocator.LogHelper.LogErrMsg(ex, Strings.SHFCExceptionLabelName);
                            }
                        }
                    }
                    return dc;
                }
            }
        }

        //添加对新模版的处理
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("ReSharper", "IdentifierTypo")]
        private static void TransferFinacialStatement(DocumentContext dc)
        {
            if (dc.ReportConfig.Type == ReportType.YongTu)
            {
                var fs = WordHelper.TryGetCustomPropertyValue(dc.Doc, Strings.FinacialStatement);
                if ((dc.finacialStatement == Strings.HeBing || dc.finacialStatement == Strings.MS))
                {
                    if (fs != dc.finacialStatement)
                    {
                        WordHelper.TrySetCustomPropertyValue(dc.Doc, Strings.FinacialStatement, dc.finacialStatement);
                    }
                }
                else
                {
                    if (fs == Strings.HeBing || fs == Strings.MS)
                    {
                        dc.finacialStatement = fs;
                    }
                }
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("ReSharper", "ExceptionNotDocumentedOptional")]
        public void SetReportId(Guid reportId)
        {
            ReportID = reportId.ToString();
            using (Variables variables = wordDoc.Variables)
            {
                Variable variable = variables.FirstOrDefault(v => v.Name == Strings.ReportID);
                if (variable != null)
                {
                    variable.Value = reportId.ToString();
                }
                else
                {
                    variables.Add(Strings.ReportID, reportId.ToString());
                }

            }
        }
    }
}
