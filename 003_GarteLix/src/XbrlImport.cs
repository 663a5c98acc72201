/*
 * Imports an XBRL instance file by creating a new document from a matching Word template in a
 * visible Word instance. ImportXbrl drives the flow. It parses the symbol, report code, date and
 * version from the file name, then resolves the template path from the report configurations,
 * asking the user through a dialog when several configurations share the code. Next it starts Word
 * and reads a boolean flag from the instance to choose a statement string. All of this goes into
 * an AppParas object passed to ApplicationHelper.SetAppParas before Documents.Add is called.
 */
using IxlaLix.ReportSystem.Common;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Windows;
using System.Xml;

namespace GarteLix
{
    /// <summary>
    /// Stateless helper: all members are static and share no fields.
    /// </summary>
    class XbrlImport
    {
        /// <summary>
        /// 打开xbrl实例文档
        /// </summary>
        /// <param name="xbrlFile"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        static public void ImportXbrl(string xbrlFile, Action onComplete)
        {
            try
            {
                string symbol, reportType;
                DateTime repDate;
                string xbrlVer;
                try
                {
                    // A name that does not split into exactly four underscore-separated parts, or
                    // whose third part matches neither date format, throws here and ends the
                    // import with a message.
                    GetInfoFromInstanceFileName(xbrlFile, out symbol, out reportType, out repDate, out xbrlVer);
                }
                catch (Exception ex)
                {
                    if (App.LogHelper != null)
                        App.LogHelper.LogErrMsg(ex, a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee(), new object[] { xbrlFile });
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                    MessageBox.Show(System.Windows.Application.Current.MainWindow, "XBRL实例文件名称格式不正确！");
                    return;
                }

                // Only the year of the parsed date is kept, so any date in 2023 gives ReportYear
                // 2023.
                int repYear = repDate.Year;

                string wordFullPath = null;
                try
                {
                    wordFullPath = GetWordTemplateFullPath(reportType, xbrlFile);
                }
                catch (Exception ex)
                {
                    if (App.LogHelper != null)
                        App.LogHelper.LogErrMsg(ex, a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee(), new object[] { xbrlFile });
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                    MessageBox.Show(ex.Message);
                    return;
                }
                // A null path comes from the template dialog being closed without confirming, and
                // the import then stops without a message.
                if (string.IsNullOrEmpty(wordFullPath))
                    return;

                WinHelper.SetWordAccessVBOM();

                NetOffice.WordApi.Application wordApp = null;
                try
                {
                    // StartupWord(false) may throw or return null, and each case is handled
                    // separately below with the same log, callback and message.
                    wordApp = WordHelper.StartupWord(false);
                }
                catch (Exception ex)
                {
                    if (App.LogHelper != null)
                        App.LogHelper.LogErrMsg(ex, a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee(), new object[] { });
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                    MessageBox.Show(System.Windows.Application.Current.MainWindow, a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee(), a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }
                if (wordApp == null)
                {
                    if (App.LogHelper != null)
                        App.LogHelper.LogErrMsg(a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee(), new object[] { });
                    if (onComplete != null)
                    {
                        onComplete();
                    }
                    MessageBox.Show(System.Windows.Application.Current.MainWindow, a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee(), a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee(), MessageBoxButton.OK, MessageBoxImage.Asterisk);
                    return;
                }

                wordApp.Visible = true;
                try
                {
                    // Maximizing can fail without affecting the import, so any error from it is
                    // ignored.
                    wordApp.WindowState = WdWindowState.wdWindowStateMaximize;
                }
                catch { }

                // The result may be null when the instance cannot be read or has no matching flag
                // node, and that null is passed on as FinacialStatement.
                string eFinacialStatement = GetFinacialStatement(xbrlFile);

                AppParas paras = new AppParas()
                {
                    OpType = OperationType.ImportXbrl,
                    XbrlInstanceFullPath = xbrlFile,
                    ReportCode = reportType,
                    SymbolCode = symbol,
                    FinacialStatement = eFinacialStatement,
                    ReportYear = repYear,
                };
                paras.WordAppProcessIds = new List<int>();
                // The snapshot is taken after StartupWord and lists every process running under
                // the looked-up name at that moment; their IDs go into the parameters.
                Process[] wordPs = Process.GetProcessesByName(a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee());
                foreach (Process wordP in wordPs)
                {
                    paras.WordAppProcessIds.Add(wordP.Id);
                }
                // Parameters are stored before the document is created from the template.
                ApplicationHelper.SetAppParas(paras);

                try
                {
                    // Documents.Add with a path creates a new document based on that template
                    // rather than opening the template file itself.
                    var wordDoc = wordApp.Documents.Add(wordFullPath);
                    // With no window there is nothing to activate, so the method returns here.
                    if (wordApp.Windows.Count < 1)
                    {
                        return; ;
                    }

                    var mainWinWord = wordApp.ActiveWindow;
                    using (mainWinWord)
                    {
                        if (mainWinWord != null)
                        {
                            mainWinWord.Activate();
                            mainWinWord.Dispose();
                        }
                    }
                    wordApp.Activate();

                    // Disposing the NetOffice wrappers releases the COM references held here,
                    // while Word stays open with the new document.
                    wordDoc.Dispose();
                    wordApp.Dispose();
                }
                catch (Exception ex)
                {
                    // Failures once Word is running are only logged at debug level, and no message
                    // is shown.
                    if (App.LogHelper != null)
                        App.LogHelper.LogDebugMsg(ex, a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee(), new object[] { xbrlFile });
                }
            }
            catch
            {

            }
        }

        /// <summary>
        /// Splits the file name, extension included, on underscores. For example "S_R_D_V.xml"
        /// gives symbol S, report code R, date part D and version "V.xml", because Path.GetFileName
        /// leaves the extension attached to the last part.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static void GetInfoFromInstanceFileName(string xbrlInstanceFullFileName, out string symbolCode, out string reportCode, out DateTime reportDate, out string version)
        {
            string fileName = Path.GetFileName(xbrlInstanceFullFileName);
            string[] ss = fileName.Split(new char[] { '_' });
            if (ss.Length == 4)
            {
                symbolCode = ss[0];
                reportCode = ss[1];
                string endYmStr = ss[2];
                // Two format strings from the lookup are tried with a null provider, meaning the
                // current culture, and the first that succeeds sets reportDate.
                if (!DateTime.TryParseExact(endYmStr, a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee(), null, System.Globalization.DateTimeStyles.None, out reportDate) &&
                    !DateTime.TryParseExact(endYmStr, a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee(), null, System.Globalization.DateTimeStyles.None, out reportDate))
                {
                    throw new Exception(a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee());
                }
                version = ss[3];
            }
            else
            {
                // Any other part count, such as three or five, throws.
                throw new Exception(a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee());
            }
        }

        /// <summary>
        /// Matches configurations by Code, ignoring case. A single match is used directly. Several
        /// matches lead to reading the schemaRef from the instance and letting the user choose,
        /// where cancelling returns null. No match throws.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetWordTemplateFullPath(string reportCode, string xbrlInstanceFileFullPath)
        {
            ReportConfig tmp = null;
            List<ReportConfig> cfgs = Configuration.AllReportConfigs.Where(c => string.Equals(c.Code, reportCode, StringComparison.OrdinalIgnoreCase)).ToList();
            if (cfgs.Count == 1)
            {
                tmp = cfgs.First();
            }
            else if (cfgs.Count > 1)
            {
                // TryGetSchemaRef loads the whole instance, and a load failure propagates to the
                // catch in ImportXbrl, which shows its message.
                string xbrlSchemaRef = TryGetSchemaRef(xbrlInstanceFileFullPath);
                tmp = SelectTemplate(cfgs, xbrlSchemaRef);
                if (tmp == null)
                    return null;
            }
            if (tmp == null)
                throw new Exception(a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee());

            string configssPath = null;
            // The template file name is combined under a path segment from the lookup beneath the
            // application base directory, and the file must exist there or an exception is thrown.
            configssPath = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee(), tmp.WordTemplateFileName);

            if (!System.IO.File.Exists(configssPath))
            {
                throw new Exception(a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee());
            }

            return configssPath;
        }

        /// <summary>
        /// Shows TemplateSelectionWindow modally through Dispatcher.Invoke, which runs the delegate
        /// on the UI thread and blocks the caller until the dialog closes. Only a true dialog
        /// result yields SelectedItem, while false or null yields null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static ReportConfig SelectTemplate(List<ReportConfig> reportConfigs, string schemaRef = null)
        {
            ReportConfig rtn = null;
            System.Windows.Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                TemplateSelectionWindow wd = new TemplateSelectionWindow(reportConfigs, schemaRef);
                var res = wd.ShowDialog();
                if (res == true)
                {
                    rtn = wd.SelectedItem;
                }
            }));
            return rtn;
        }

        /// <summary>
        /// Registers two namespace prefixes and selects the first node matching a looked-up XPath
        /// relative to the document element. It returns the value of a namespaced attribute on that
        /// node, or null when no node matches.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string TryGetSchemaRef(string xbrlInstanceFullFileName)
        {
            XmlDocument doc = new XmlDocument();
            // With XmlResolver set to null, Load does not resolve external DTDs or entities.
            doc.XmlResolver = null;
            doc.Load(xbrlInstanceFullFileName);

            XmlNamespaceManager mgr = new XmlNamespaceManager(doc.NameTable);
            mgr.AddNamespace(a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee(), a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee());
            mgr.AddNamespace(a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee(), a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee());
            var schemaRefNode = doc.DocumentElement.SelectSingleNode(a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee(), mgr);
            if (schemaRefNode != null)
            {
                return schemaRefNode.Attributes[a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee(), a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee()].Value;
            }
            return null;
        }

        /// <summary>
        /// Scans the root's direct children in order and stops at the first hit. A hit is either a
        /// grandchild with one looked-up name under a child with another, or a direct child with a
        /// third name. Its text is read with Convert.ToBoolean, which accepts only "True" or
        /// "False" ignoring case and surrounding whitespace, and selects one of two strings. Any
        /// failure, including no match or non-boolean text, returns null.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private static string GetFinacialStatement(string xbrlPath)
        {
            try
            {
                XmlDocument doc = new XmlDocument();
                doc.XmlResolver = null;
                doc.Load(xbrlPath);

                XmlNode findNode = null;
                foreach (XmlNode node in doc.DocumentElement.ChildNodes)
                {
                    if (node.Name == a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee())
                    {
                        // Within a matching child the last matching grandchild wins, since the
                        // inner loop does not break.
                        foreach (XmlNode tNode in node.ChildNodes)
                        {
                            if (tNode.Name == a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee())
                            {
                                findNode = tNode;
                            }
                        }
                    }
                    if (node.Name == a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee())
                    {
                        findNode = node;
                    }
                    if (findNode != null)
                        break;
                }

                if (Convert.ToBoolean(findNode.InnerText))
                    return a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee();
                else
                    return a5f8b90768d649e58a03cf6e69a7c1c0.aa99758a80f449a987c620e9aa0694ee();
            }
            catch
            {
                return null;
            }
        }

    }
}
