/*
 * Reads report metadata from an XBRL instance file name and writes a year-adjusted copy of an
 * instance document. GenerateXbrlInstanceCopy loads the source file, takes the report year from
 * the caller or from TryGetReportYear, and hands the document to ResetContextAndRef, which picks a
 * renaming strategy by report code. Each strategy rewrites context id attributes and then calls
 * UpdateContextRef so that every element's contextRef follows its renamed context. Only the
 * in-memory document and a new temporary file are written; the source file is left as it was.
 */
using PRILATO.Common.Utils;
using System;
using System.IO;
using System.Text.RegularExpressions;
using System.Xml;

namespace GarteLix.Addin
{
    /// <summary>
    /// xbrl的一些工具方法
    /// </summary>
    internal class XbrlUtils
    {
        /// <summary>
        /// 从xbrl实例文档的文件名中获取相关的xbrl实例文档信息
        /// </summary>
        /// <param name="xbrlInstanceFullFileName">xbrl实例文档的文件全名</param>
        /// <returns>xbrl实例文档信息</returns>
        public static XbrlReportInfo GetInfoFromInstanceFileName(string xbrlInstanceFullFileName)
        {
            // Only the file name is split, so underscores in directory names don't affect the part
            // count; the extension stays attached, so for 600000_159_20110102_1.xml the version
            // becomes "1.xml".
            var file = Path.GetFileName(xbrlInstanceFullFileName);
            var fileNameParts = file.Split(new char[] { '_' });
            // Exactly four underscore-separated parts are required; three or five parts throw the
            // same format exception as a bad date.
            if (fileNameParts.Length == 4)
            {
                XbrlReportInfo xInfo = new XbrlReportInfo();
                xInfo.SymbolCode = fileNameParts[0];
                xInfo.ReportCode = fileNameParts[1];

                // Every letter i is removed, not just a suffix: "20110630i" becomes "20110630"
                // before parsing.
                string dateString = fileNameParts[2].Replace("i", "");// 去掉期末或者中期这些
                DateTime date;
                // The exact pattern accepts only eight digits such as 20110102; a null provider
                // means the current culture is used.
                if (!DateTime.TryParseExact(dateString,  "yyyyMMdd", null, System.Globalization.DateTimeStyles.None, out date))
                {
                    throw new Exception("xbrl实例文件的文件名不符合要求。xbrl实例文件的文件名的格式为：股票代码_报告代码_报告日期(yyyyMMdd)_版本号.xml");
                }
                
                xInfo.ReportDate = date;
                xInfo.Version = fileNameParts[3];

                return xInfo;
            }
            else
            {
                throw new Exception("xbrl实例文件的文件名不符合要求。xbrl实例文件的文件名的格式为：股票代码_报告代码_报告日期(yyyyMMdd)_版本号.xml");
            }
        }

        /// <summary>
        /// 根据原始的xbrl实例文档生成一个新的xbrl实例文档，并将此新的xbrl实例文档的context和contextRef的日期设定为指定的年份
        /// </summary>
        /// <remarks>
        /// 此实例文档的日期设定方式如下：
        /// 当报告代码是年报或者半年报时，
        ///     1）则在此实例文档中把context当作年度报告或者半年度报告来处理，即设定为年度末或者中期末，
        ///         此年份就是通过参数指定的那个年份，而不是此网络附注中对应的那个年份
        ///     2）而网络附注中的各个context依旧为报告本身的年份
        /// 当报告代码为其他时（如一季报、二季报或者三季报时），
        ///     此实例文档中个context及附注中的context的年份就都是为此网络附注中对应的那个年份
        ///     
        /// 此方法主要是为了处理实例文档中的context日期与报告期数不相符的情况，如一般年报的context都是报告期末，
        /// 而半年报的context的日期为中期末，如果有些人偷懒直接修改报告期时，就会出现context的日期与报告期不一致的情况
        /// 此方法的处理方式是：
        ///     将xbrl实例文档的备份拷贝一份，但在这份拷贝中对报告中的context进行处理，其中：
        ///         当报告代码为年报或者半年报时
        ///             将context的日期设定为给定的那个年份，如参数reportYear中所指定的那个年份
        ///             同时在此实例文档的备份拷贝中，对各个contextRef的值进行相应的设定
        ///             
        /// </remarks>
        /// <param name="xbrlInstanceFile">xbrl实例文档</param>
        /// <param name="reportCode">准备导入内容到的网络附注中的报告代码</param>
        /// <param name="reportYear">报告年份</param>
        /// <returns>实例文档的副本</returns>
        public static string GenerateXbrlInstanceCopy(string xbrlInstanceFile, string reportCode, int? reportYear = null)
        {
            // 获取一个临时文件
            using (ProcessTimer timeProcess = new ProcessTimer(PRILATO.Common.Utils.Logger.LogHelper, "处理副本", 0))
            {
                // GetTempFileName creates an empty file on disk and returns its path, which later
                // receives the saved document and is returned to the caller.
                var tempFile = Path.GetTempFileName();
                var xmlDoc = new XmlDocument();
                xmlDoc.Load(xbrlInstanceFile);
                // A year supplied by the caller always wins; the document is only searched for a
                // year when none is given.
                if (!reportYear.HasValue)
                    reportYear = TryGetReportYear(xmlDoc);

                // 重置context和contextRef
                ResetContextAndRef(xmlDoc, reportCode, reportYear.Value);

                // 保存文件
                xmlDoc.Save(tempFile);

                return tempFile;
            }
        }

        /// <summary>
        /// 尝试获取实例文档中的报告年份
        /// </summary>
        /// <param name="xmlDoc">上下文是实例文档</param>
        /// <returns>报告年份</returns>
        private static int TryGetReportYear(XmlDocument xmlDoc)
        {
            // Stays at DateTime.MinValue when no instant or endDate parses, so a document without
            // fiscalYear or dates yields year 1.
            DateTime maxDate = DateTime.MinValue;
            // local-name() ignores namespace prefixes, so these elements are found whatever prefix
            // the document uses.
            var contextNodes = xmlDoc.SelectNodes("//*[local-name()='fiscalYear' or local-name()='instant' or local-name()='endDate']");
            foreach (XmlNode node in contextNodes)
            {
                if (node.LocalName == "fiscalYear")
                {
                    int year;
                    // The first parsable fiscalYear in document order returns at once, even if
                    // later dates are newer.
                    if (Int32.TryParse(node.InnerText, out year))
                        return year;
                }
                else if (node.LocalName == "instant" || node.LocalName == "endDate")
                {
                    DateTime date;
                    // DateTime.TryParse uses the current culture; text that doesn't parse is
                    // skipped rather than failing.
                    if (DateTime.TryParse(node.InnerText, out date))
                    {
                        // Keeps the latest date: instants 2010-12-31 and 2011-06-30 give year
                        // 2011.
                        if (date > maxDate)
                            maxDate = date;
                    }
                }
            }

            return maxDate.Year;
        }

        /// <summary>
        /// 重置实例文档的上下文及其引用（根据具体情况进行重置）
        /// </summary>
        /// <param name="xmlDoc">包含实例文档对象</param>
        /// <param name="reportCode">准备导入内容到的网络附注中的报告代码</param>
        /// <param name="reportYear">报告年份</param>
        private static void ResetContextAndRef(XmlDocument xmlDoc, string reportCode, int reportYear)
        {
            // Report codes are compared exactly as strings; any other code, including null, takes
            // the temp-report path.
            if (reportCode == "159" || reportCode == "150")
            {
                // 年报或者半年报
                ResetContextAndRef_RegularReport(xmlDoc, reportCode, reportYear);
            }
            else
            {
                ResetContextAndRef_TempReport(xmlDoc, reportYear);
            }
        }

        /// <summary>
        /// 重置临时数据对应的实例文档的上下文及其引用
        /// </summary>
        /// <remarks>
        /// 此方法主要针对那些不是以年报或者半年报为生成目标的网络附注，在 实例文档生成副本之后
        /// 此方法会把副本中的每个上下文切换到指定的年份中，以便网络附注中对年份进行判断时确认
        /// 都是以指定的年份中所生成的附注
        ///
        /// 在对具体的上下文切换时，会保证上下文的类型依旧是切换之前的类型
        ///     比如切换为年初时就会是年初时间段
        ///     切换为期初时就会是时间点
        /// </remarks>
        /// <param name="xmlDoc">实例文档</param>
        /// <param name="reportYear">报告年份</param>
        private static void ResetContextAndRef_TempReport(XmlDocument xmlDoc, int reportYear)
        {
            // 需要处理的就是context节点下的内容
            var contextNodeList = xmlDoc.GetElementsByTagName("context");
            // GetElementsByTagName matches the qualified name, so only elements written as plain
            // context, without a prefix, are visited.
            foreach (XmlElement contextNode in contextNodeList)
            {
                if (contextNode.HasAttribute("id"))
                {
                    string oldId = contextNode.GetAttribute("id");
                    // An id containing _ICD_ is handled here even if it also contains endDate; the
                    // two branches differ only in the ThisYear or LastYear prefix.
                    if (oldId.Contains("_ICD_"))
                    {
                        // 这就是需要处理的context
                        // 1、根据context的名称获取相对应的年份，如是本期还是上期
                        string newId = null;
                        // Any id starting with OneYearOne_ becomes OneYear regardless of its date.
                        if (oldId.StartsWith("OneYearOne_"))
                        {
                            newId = "OneYear";
                        }
                        else if (oldId.StartsWith("FourYearOne_"))
                        {
                            // Takes the first run of eight digits in the id and reads its first
                            // four as the context year.
                            var match = Regex.Match(oldId, "[0-9]{8}");
                            if (match.Success)
                            {
                                var contextYear = Int32.Parse(match.Value.Substring(0, 4));
                                // Offset from the report year: with reportYear 2011, a context
                                // dated 20100101 gives -1 and id ThisYear-1, while 2011 dates give
                                // plain ThisYear.
                                var yearDiff = contextYear - reportYear;
                                if (yearDiff == 0)
                                {
                                    newId = "ThisYear";
                                }
                                else
                                    newId = "ThisYear" + yearDiff.ToString();
                            }
                        }
                        // Ids with neither prefix, or a FourYearOne_ id without eight digits, keep
                        // their id and their references untouched.
                        if (newId == null)
                            continue;

                        // 将当前节点的id替换为指定为新的id
                        contextNode.SetAttribute("id", newId);
                        // 在xml文档中搜索引用了当前节点的实例，并将新节点的id设定为新的id，
                        UpdateContextRef(xmlDoc, oldId, newId);
                    }
                    else if (oldId.Contains("endDate"))
                    {
                        // 这就是需要处理的context
                        // 1、根据context的名称获取相对应的年份，如是本期还是上期
                        string newId = null;
                        if (oldId.StartsWith("OneYearOne_"))
                        {
                            newId = "OneYear";
                        }
                        else if (oldId.StartsWith("FourYearOne_"))
                        {
                            var match = Regex.Match(oldId, "[0-9]{8}");
                            if (match.Success)
                            {
                                var contextYear = Int32.Parse(match.Value.Substring(0, 4));
                                var yearDiff = contextYear - reportYear;
                                if (yearDiff == 0)
                                {
                                    // Same offset rule as above with LastYear: reportYear 2011 and
                                    // date 20121231 give LastYear1.
                                    newId = "LastYear";
                                }
                                else
                                    newId = "LastYear" + yearDiff.ToString();
                            }
                        }
                        if (newId == null)
                            continue;

                        // 将当前节点的id替换为指定为新的id
                        contextNode.SetAttribute("id", newId);
                        // 在xml文档中搜索引用了当前节点的实例，并将新节点的id设定为新的id，
                        UpdateContextRef(xmlDoc, oldId, newId);
                    }
                }
            }
        }

        /// <summary>
        /// 重置定期报告（如年报、半年报等）对应的实例文档的上下文及其引用
        /// </summary>
        /// <remarks>
        /// 此方法主要针对那些以年报或者半年报为生成目标的网络附注，在 实例文档生成副本之后
        /// 此方法会把副本中的每个上下文切换到指定的年份中，以便网络附注中对年份进行判断时确认
        /// 都是以指定的年份中所生成的附注
        ///
        /// 在对具体的上下文切换时，会保证上下文的类型依旧是切换之前的类型
        ///     比如切换为年初时就会是年初时间段
        ///     切换为期初时就会是时间点
        /// </remarks>
        /// <param name="xmlDoc">实例文档</param>
        /// <param name="reportCode">准备导入内容到的网络附注中的报告代码</param>
        /// <param name="reportYear">报告年份</param>
        private static void ResetContextAndRef_RegularReport(XmlDocument xmlDoc, string reportCode, int reportYear)
        {
            // 需要处理的就是context节点下的内容
            var contextNodeList = xmlDoc.GetElementsByTagName("context");
            // Unlike the temp-report path, every context that has an id is renamed here, whatever
            // the id contains.
            foreach (XmlElement contextNode in contextNodeList)
            {
                if (contextNode.HasAttribute("id"))
                {
                    string oldId = contextNode.GetAttribute("id");
                    string newId = null;

                    // The new id comes entirely from ContextHelper.GetContextPlaceholder, given
                    // the old id, the target year and the report code.
                    newId = ContextHelper.GetContextPlaceholder(oldId, reportYear, reportCode);

                    // 将当前节点的id替换为指定为新的id
                    contextNode.SetAttribute("id", newId);
                    // 在xml文档中搜索引用了当前节点的实例，并将新节点的id设定为新的id，
                    UpdateContextRef(xmlDoc, oldId, newId);
                }
            }
        }

        /// <summary>
        /// 更新实例文档中上下文引用
        /// </summary>
        /// <param name="xmlDoc">实例文档</param>
        /// <param name="oldValue">上下文</param>
        /// <param name="newValue">上下文引用</param>
        private static void UpdateContextRef(XmlDocument xmlDoc, string oldValue, string newValue)
        {
            // Matches any element at any depth whose unprefixed contextRef attribute equals the
            // old id, so lookups use the old value even after the context itself was renamed.
            var factNodeList = xmlDoc.SelectNodes(String.Format("//*[@{0}='{1}']", "contextRef", oldValue));
            foreach (XmlElement factNode in factNodeList)
            {
                factNode.SetAttribute("contextRef", newValue);
            }
        }
    }
}
