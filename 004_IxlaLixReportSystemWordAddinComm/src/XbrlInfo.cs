/*
 * Keeps a report's header data (version, report code, report type, announcement fields, a year and
 * a template name) and moves it between memory, XML text, a file and a custom XML part of a Word
 * document opened through NetOffice. ConstructRootElement is the single writer used by ToString,
 * SaveToWord and ExportToFile, and Initialize is the single reader used by the constructors,
 * TryGet and ImportFromFile. Reads from Word happen only when exactly one custom XML part carries
 * SchemNamespace, and SaveToWord keeps it that way by deleting every such part before adding its
 * own.
 */
#region using

using System;
using System.IO;
using System.Xml;
using NetOffice.OfficeApi;
using IxlaLix.ReportSystem.Common;
using System.Xml.Linq;
using NetOffice.WordApi;

#endregion

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class XbrlInfo
    {

        /// <summary>
        /// Namespace of the root and of every child element, and the key used to find the part
        /// among the document's custom XML parts.
        /// </summary>
        public static string SchemNamespace = "http://reportsystem.example/XBRLInfo/ReportInfo";


        public static string Check_NSLocalName = "CheckNS";
        public static string Root_XElement = "ReportInfo";

        #region Attribute

        /// <summary>
        /// Attribute names on the root; Initialize needs all three, because a missing one stops
        /// reading.
        /// </summary>
        static string XAtt_Version = "Version";
        static string XAtt_ReportCode = "ReportCode";
        static string XAtt_ReportType = "ReportType";

        #endregion

        #region XNode

        static string XNode_ZhengQuanDaiMa = "ZhengQuanDaiMa";
        static string XNode_ZhengQuanJianChen = "ZhengQuanJianChen";
        static string XNode_GongGaoRiQi = "GongGaoRiQi";
        static string XNode_ZhuBanQuanShang = "ZhuBanQuanShang";
        static string XNode_GongGaoBianHao = "GongGaoBianHao";
        static string XNode_GongGaoMingChen = "GongGaoMingChen";
        static string XNode_GongGaoRen = "GongGaoRen";
        static string XNode_GongGaoNianDu = "GongGaoNianDu";

        #endregion

        #region Private

        private string thisVersion;
        private string thisReportCode;
        private ReportType thisReportType;

        private string thisZQDM;
        private string thisZQJC;
        /// <summary>
        /// DateTime.MinValue marks an unset date; Initialize also maps an empty or missing date
        /// element to it.
        /// </summary>
        private DateTime thisGGRQ;
        private string thisZBQS;
        private string thisGGBH;
        private string thisGGMC;
        private string thisGGR;
        private Int32 thisGGND;

        #endregion

        /// <summary>
        /// 公告年度
        /// </summary>
        public Int32 ReportYear
        {
            get { return thisGGND; }
            set { thisGGND = value; }
        }
        /// <summary>
        /// 报告代码
        /// </summary>
        public string ReportCode
        {
            get { return thisReportCode; }
            set { thisReportCode = value; }
        }

        public ReportType ReportType
        {
            get { return thisReportType; }
            set { thisReportType = value; }
        }
        

        public string Version
        {
            get { return thisVersion; }
            set { thisVersion = value; }
        }

        /// <summary>
        /// 证券代码
        /// </summary>
        public String ZhengQuanDaiMa
        {
            get { return thisZQDM; }
            set { thisZQDM = value; }
        }

        /// <summary>
        /// 证券简称
        /// </summary>
        public String ZhengQuanJianChen
        {
            get { return thisZQJC; }
            set { thisZQJC = value; }
        }


        /// <summary>
        /// 公告日期
        /// </summary>
        public DateTime GongGaoRiQi
        {
            get { return thisGGRQ; }
            set { thisGGRQ = value; }
        }


        /// <summary>
        /// 主办券商
        /// </summary>
        public String ZhuBanQuanShang
        {
            get { return thisZBQS; }
            set { thisZBQS = value; }
        }


        /// <summary>
        /// 公告编号
        /// </summary>
        public String GongGaoBianHao
        {
            get { return thisGGBH; }
            set { thisGGBH = value; }
        }

        /// <summary>
        /// 公告名称
        /// </summary>
        public String GongGaoMingChen
        {
            get { return thisGGMC; }
            set { thisGGMC = value; }
        }

        /// <summary>
        /// 公告人
        /// </summary>
        public String GongGaoRen
        {
            get { return thisGGR; }
            set { thisGGR = value; }
        }

        #region Clone Excel Maple 0.5 TreeView Template Usage

        string thisTemplate;

        /// <summary>
        /// 模板名称
        /// </summary>
        public string Template
        {
            get { return thisTemplate; }
            set { thisTemplate = value; }
        }

        #endregion

        #region Construction Function

        /// <summary>
        /// Gives every text field an empty string, the date DateTime.MinValue, the year 0 and the
        /// report type XbrlReport; Template stays null.
        /// </summary>
        public XbrlInfo()
        {
            thisVersion = "";
            thisReportCode = "";
            thisReportType = ReportType.XbrlReport;

            thisZBQS = "";
            thisZQJC = "";
            thisGGRQ = DateTime.MinValue;
            thisZQDM = "";
            thisGGBH = "";
            thisGGMC = "";
            thisGGR = "";
            thisGGND = 0;
        }

        /// <summary>
        /// Reads the matching part only if exactly one exists. With none or several it reads
        /// nothing, and the fields keep their type defaults (null strings) rather than the empty
        /// strings set by the parameterless constructor.
        /// </summary>
        public XbrlInfo(Document doc)
        {
            using(CustomXMLParts parts = doc.CustomXMLParts)
            using (CustomXMLParts wantParts = parts.SelectByNamespace(SchemNamespace))
            {
                if (wantParts.Count == 1)
                {
                    foreach (CustomXMLPart part in wantParts)
                    {
                        Initialize(XElement.Parse(part.XML));
                    }                    
                }
            }
        }

        /// <summary>
        /// Malformed XML makes XElement.Parse throw here, outside the catch in Initialize.
        /// </summary>
        public XbrlInfo(string xml)
        {
            Initialize(XElement.Parse(xml));
        }


        #endregion

        #region 函数

        /// <summary>
        /// 试着从word中获取数据
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static XbrlInfo TryGet(Document doc)
        {
            // Same lookup as the Word constructor, but it returns null when zero or several parts
            // match. Starting from the parameterless constructor means fields left unread after a
            // failure in Initialize keep its empty defaults.
            using (CustomXMLParts parts = doc.CustomXMLParts)
            using (CustomXMLParts wantParts = parts.SelectByNamespace(SchemNamespace))
            {
                if (wantParts.Count == 1)
                {
                    foreach (CustomXMLPart part in wantParts)
                    {
                        XbrlInfo info = new XbrlInfo();
                        info.Initialize(XElement.Parse(part.XML));
                        return info;
                    }
                }
            }
            return null;
        }

        public Boolean SaveToWord(Document doc)
        {
            using (CustomXMLParts parts = doc.CustomXMLParts)
            {
                // Deleting before adding leaves a single part in the namespace, which TryGet and
                // the Word constructor need; adding first would leave two, and neither would read
                // anything. The method returns true whenever it does not throw.
                foreach (CustomXMLPart part in parts.SelectByNamespace(SchemNamespace))
                {
                    part.Delete();
                }
                parts.Add(this.ToString());
            }
            return true;
        }

        /// <summary>
        /// XDocument.ToString emits no XML declaration; this text is what SaveToWord passes to
        /// CustomXMLParts.Add.
        /// </summary>
        public override string ToString()
        {
            XElement root = ConstructRootElement();
            XDocument doc = new XDocument();
            doc.Add(root);
            return doc.ToString();
        }

        private XElement ConstructRootElement()
        {
            XNamespace ns = SchemNamespace;

            
            // Version and ReportCode fall back to "" because XAttribute throws on a null value and
            // Initialize stops if either attribute is absent. ReportType is written as its enum
            // name, which Enum.TryParse reads back. The xmlns attribute declares CheckNS as a
            // prefix for the report namespace.
            XElement root = new XElement(ns + Root_XElement, new XAttribute(XAtt_Version, thisVersion ?? ""),
                new XAttribute(XAtt_ReportCode, thisReportCode ?? ""),
                new XAttribute(XAtt_ReportType, thisReportType),
                new XAttribute(XNamespace.Xmlns + Check_NSLocalName, ns.NamespaceName));

            root.Add(new XElement(ns + XNode_ZhengQuanDaiMa, thisZQDM));
            root.Add(new XElement(ns + XNode_ZhengQuanJianChen, thisZQJC));
            root.Add(new XElement(ns + XNode_ZhuBanQuanShang, thisZBQS));
            // The DateTime is written in XML date-time form, e.g. DateTime.MinValue as
            // 0001-01-01T00:00:00, which Convert.ToDateTime parses back in Initialize.
            root.Add(new XElement(ns + XNode_GongGaoRiQi, thisGGRQ));
            root.Add(new XElement(ns + XNode_GongGaoBianHao, thisGGBH));
            root.Add(new XElement(ns + XNode_GongGaoMingChen, thisGGMC));
            root.Add(new XElement(ns + XNode_GongGaoRen, thisGGR));
            root.Add(new XElement(ns + XNode_GongGaoNianDu, thisGGND));

            #region Clone Excel Maple 0.5 TreeView Template Usage
            
            // A null Template produces an empty element, which reads back as "" rather than null.
            root.Add(new XElement(ns + ("Template"), Template));
            
            #endregion

            return root;
        }

        /// <summary>
        /// Any exception is swallowed, so reading stops at the first failure. Fields set before it
        /// keep their new values, and the rest keep whatever they held.
        /// </summary>
        private void Initialize(XElement root)
        {
            XNamespace ns = SchemNamespace;
            try
            {
                thisVersion = root.Attribute(XAtt_Version).Value;
                thisReportCode = root.Attribute(XAtt_ReportCode).Value;
                // An unknown report type name leaves thisReportType at its default enum value,
                // since TryParse assigns its out argument even when it fails.
                Enum.TryParse<ReportType>(root.Attribute(XAtt_ReportType).Value, out thisReportType);

                // Each missing text element resets its field to "" instead of keeping an earlier
                // value.
                XElement ZhengQuanDaiMa = root.Element(ns + XNode_ZhengQuanDaiMa);
                if (ZhengQuanDaiMa != null)
                {
                    thisZQDM = ZhengQuanDaiMa.Value;
                }
                else
                {
                    thisZQDM = "";
                }

                XElement ZhengQuanJianChen = root.Element(ns + XNode_ZhengQuanJianChen);
                if (ZhengQuanJianChen != null)
                {
                    thisZQJC = ZhengQuanJianChen.Value;
                }
                else
                {
                    thisZQJC = "";
                }

                XElement GongGaoRiQi = root.Element(ns + XNode_GongGaoRiQi);
                // An empty or whitespace date counts as unset and is mapped to DateTime.MinValue
                // instead of reaching Convert.ToDateTime, which would throw.
                if (GongGaoRiQi != null && !String.IsNullOrWhiteSpace(GongGaoRiQi.Value))
                {
                    thisGGRQ = Convert.ToDateTime(GongGaoRiQi.Value);
                }
                else
                {
                    thisGGRQ = DateTime.MinValue;
                }

                XElement ZhuBanQuanShang = root.Element(ns + XNode_ZhuBanQuanShang);
                if (ZhuBanQuanShang != null)
                {
                    thisZBQS = ZhuBanQuanShang.Value;
                }
                else
                {
                    thisZBQS = "";
                }

                XElement GongGaoBianHao = root.Element(ns + XNode_GongGaoBianHao);
                if (GongGaoBianHao != null)
                {
                    thisGGBH = GongGaoBianHao.Value;
                }
                else
                {
                    thisGGBH = "";
                }

                XElement GongGaoMingChen = root.Element(ns + XNode_GongGaoMingChen);
                if (GongGaoMingChen != null)
                {
                    thisGGMC = GongGaoMingChen.Value;
                }
                else
                {
                    thisGGMC = "";
                }

                XElement GongGaoRen = root.Element(ns + XNode_GongGaoRen);
                if (GongGaoRen != null)
                {
                    thisGGR = GongGaoRen.Value;
                }
                else
                {
                    thisGGR = "";
                }

                XElement GongGaoNianDu = root.Element(ns + XNode_GongGaoNianDu);
                if (GongGaoNianDu != null)
                {
                    // A non-numeric year throws here, and the catch swallows it, so Template is
                    // then not read.
                    thisGGND = Int32.Parse(GongGaoNianDu.Value);
                }
                else
                {
                    thisGGND = 0;
                }

                #region Clone Excel Maple 0.5 TreeView Template Usage

                XElement template = root.Element(ns + ("Template"));
                // Unlike the other fields, an absent Template element leaves the current value
                // untouched.
                if (template != null)
                {
                    Template = template.Value;
                }

                #endregion
            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 导出到文件
        /// </summary>
        /// <param name="fileName"></param>
        public void ExportToFile(string fileName)
        {
            // Same root as ToString, but XDocument.Save also writes an XML declaration.
            XElement root = ConstructRootElement();
            XDocument doc = new XDocument();
            doc.Add(root);
            doc.Save(fileName);
        }

        /// <summary>
        /// 从文件导入
        /// </summary>
        /// <param name="fileName"></param>
        public void ImportFromFile(string fileName)
        {
            // DTDs are skipped and no resolver is set, so loading fetches no external entities or
            // schemas.
            XmlReaderSettings settings = new XmlReaderSettings();
            settings.DtdProcessing = DtdProcessing.Ignore;
            settings.XmlResolver = null;
            using (XmlReader reader = XmlReader.Create(fileName, settings))
            {
                XDocument doc = XDocument.Load(reader);
                // Overwrites the fields of this existing object, so a Template absent from the
                // file keeps its previous value.
                Initialize(doc.Root);
            }
        }

        #endregion
    }
}
