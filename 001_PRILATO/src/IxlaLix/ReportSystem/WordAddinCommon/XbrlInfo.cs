/*
 * Holds a report's version, report code, report type, template and a set of descriptive fields,
 * and moves them between memory and XML. The XML is kept in a Word document as a custom XML part
 * selected by SchemNamespace, or in a file for export and import. ConstructRootElement builds a
 * root element with three attributes and namespace-qualified child elements, and Initialize reads
 * the same shape back, so the two must change together. Loading from a document happens only when
 * exactly one part exists in that namespace. Saving replaces every such part with one new part.
 */
using System;
using System.Xml.Linq;
using PRILATO.Common;
using NetOffice.OfficeApi;
using NetOffice.WordApi;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class XbrlInfo
    {
        #region XML Element and Attribute Names
        /// <summary>
        /// Selects the custom XML part in a document and qualifies every child element. Parts saved
        /// under another value are no longer found by TryGet or the constructor, and SaveToWord no
        /// longer deletes them.
        /// </summary>
        public static string SchemNamespace = "http://xbrl.prilato.net/PRILATOData/Info/2012-05-04";
        /// <summary>
        /// Used only as the xmlns prefix on the root element, so it changes how the XML text looks,
        /// not how elements are matched.
        /// </summary>
        public static string Check_NSLocalName = "PRILATOData";
        public static string Root_XElement = "PRILATODataSet";

        /// <summary>
        /// The attribute names are unqualified, while the XNode_ names are looked up inside
        /// SchemNamespace.
        /// </summary>
        private static string XAtt_Version = "version";
        private static string XAtt_ReportCode = "ReportCode";
        private static string XAtt_ReportType = "ReportType";
        private static string XNode_ZhengQuanDaiMa = "ZhengQuanDaiMa";
        private static string XNode_ZhengQuanJianChen = "ZhengQuanJianChen";
        private static string XNode_GongGaoRiQi = "GongGaoRiQi";
        private static string XNode_ZhuBanQuanShang = "ZhuBanQuanShang";
        private static string XNode_GongGaoBianHao = "GongGaoBianHao";
        private static string XNode_GongGaoMingChen = "GongGaoMingChen";
        private static string XNode_GongGaoRen = "GongGaoRen";
        private static string XNode_GongGaoNianDu = "GongGaoNianDu";
        #endregion

        private string thisVersion;
        private string thisReportCode;
        private ReportType thisReportType;
        private string thisZQDM;
        private string thisZQJC;
        /// <summary>
        /// DateTime.MinValue stands for no date: it is the default, and Initialize sets it when the
        /// element is missing or blank.
        /// </summary>
        private DateTime thisGGRQ;
        private string thisZBQS;
        private string thisGGBH;
        private string thisGGMC;
        private string thisGGR;
        /// <summary>
        /// 0 means no year; Initialize also sets it when the element is missing.
        /// </summary>
        private int thisGGND;

        /// <summary>
        /// No constructor sets this, so it is null until it is assigned or loaded;
        /// ConstructRootElement then writes an empty element, and reloading that element yields an
        /// empty string.
        /// </summary>
        public string Template { get; set; }

        /// <summary>
        /// Backed by the GongGaoNianDu field; there is no property with that name.
        /// </summary>
        public int ReportYear
        {
            get { return this.thisGGND; }
            set { this.thisGGND = value; }
        }

        public string ReportCode
        {
            get { return this.thisReportCode; }
            set { this.thisReportCode = value; }
        }

        public ReportType ReportType
        {
            get { return this.thisReportType; }
            set { this.thisReportType = value; }
        }

        public string Version
        {
            get { return this.thisVersion; }
            set { this.thisVersion = value; }
        }

        public string ZhengQuanDaiMa
        {
            get { return this.thisZQDM; }
            set { this.thisZQDM = value; }
        }

        public string ZhengQuanJianChen
        {
            get { return this.thisZQJC; }
            set { this.thisZQJC = value; }
        }

        public DateTime GongGaoRiQi
        {
            get { return this.thisGGRQ; }
            set { this.thisGGRQ = value; }
        }

        public string ZhuBanQuanShang
        {
            get { return this.thisZBQS; }
            set { this.thisZBQS = value; }
        }

        public string GongGaoBianHao
        {
            get { return this.thisGGBH; }
            set { this.thisGGBH = value; }
        }

        public string GongGaoMingChen
        {
            get { return this.thisGGMC; }
            set { this.thisGGMC = value; }
        }

        public string GongGaoRen
        {
            get { return this.thisGGR; }
            set { this.thisGGR = value; }
        }

        /// <summary>
        /// Starts every string empty and the date at MinValue so ToString works without setting
        /// anything first.
        /// </summary>
        public XbrlInfo()
        {
            this.thisVersion = "";
            this.thisReportCode = "";
            this.thisReportType = ReportType.Temp;
            this.thisZBQS = "";
            this.thisZQJC = "";
            this.thisGGRQ = DateTime.MinValue;
            this.thisZQDM = "";
            this.thisGGBH = "";
            this.thisGGMC = "";
            this.thisGGR = "";
            this.thisGGND = 0;
        }

        /// <summary>
        /// Loads nothing when the document has zero or several parts in the namespace. The fields
        /// then keep their type defaults, so strings are null here, unlike the empty strings of the
        /// parameterless constructor. Malformed part XML makes XElement.Parse throw out of this
        /// constructor.
        /// </summary>
        public XbrlInfo(Document doc)
        {
            // The using block releases the NetOffice proxy for the parts collection when reading
            // ends.
            using (CustomXMLParts _parts = doc.CustomXMLParts)
            {
                CustomXMLParts _ccparts = _parts.SelectByNamespace(XbrlInfo.SchemNamespace);

                if (_ccparts.Count == 1)
                {
                    foreach (CustomXMLPart _part in _ccparts)
                    {
                        Initialize(XElement.Parse(_part.XML));
                    }
                }
            }
        }

        /// <summary>
        /// Parsing happens outside Initialize's try block, so malformed XML throws to the caller,
        /// while missing elements or attributes do not.
        /// </summary>
        public XbrlInfo(string xml)
        {
            Initialize(XElement.Parse(xml));
        }

        /// <summary>
        /// 检查一个文档是否有XBRLInfo，没有返回null。
        /// </summary>
        /// <param name="doc"></param>
        /// <returns></returns>
        public static XbrlInfo TryGet(Document doc)
        {
            using (CustomXMLParts _parts = doc.CustomXMLParts)
            {
                CustomXMLParts _ccparts = _parts.SelectByNamespace(XbrlInfo.SchemNamespace);

                if (_ccparts.Count == 1)
                {
                    foreach (CustomXMLPart _part in _ccparts)
                    {
                        // Starts from the parameterless constructor, so any field Initialize does
                        // not reach stays an empty string rather than null. The loop returns on
                        // its single element; zero or several parts give null.
                        XbrlInfo info = new XbrlInfo();
                        info.Initialize(XElement.Parse(_part.XML));
                        return info;
                    }
                    return null;
                }
                return null;
            }
        }

        public bool SaveToWord(Document doc)
        {
            using (CustomXMLParts _parts = doc.CustomXMLParts)
            {
                CustomXMLParts _ccparts = _parts.SelectByNamespace(XbrlInfo.SchemNamespace);

                // Deletes every existing part in the namespace, not just one, so after saving the
                // document holds exactly one and TryGet finds it. The method always returns true;
                // any exception from these calls propagates.
                foreach (CustomXMLPart _part in _ccparts)
                {
                    _part.Delete();
                }
                // The new part receives the full XDocument text produced by ToString.
                _parts.Add(this.ToString());
            }

            return true;
        }

        public override string ToString()
        {
            XElement rootelem = this.ConstructRootElement();

            // XDocument.ToString returns the XML without a declaration; ExportToFile saves the
            // same root element to a file.
            XDocument xd = new XDocument();
            xd.Add(rootelem);

            return xd.ToString();
        }

        private XElement ConstructRootElement()
        {
            // 定义命名空间
            XNamespace ns = SchemNamespace;

            // 构造根元素
            XElement rootelem = new XElement(ns + Root_XElement,
                    new XAttribute(XAtt_Version, thisVersion ?? ""),
                    new XAttribute(XAtt_ReportCode, thisReportCode ?? ""),
                    new XAttribute(XAtt_ReportType, thisReportType),
                    new XAttribute(XNamespace.Xmlns + Check_NSLocalName, ns.NamespaceName));

            // 逐个添加节点
            rootelem.Add(new XElement(ns + XNode_ZhengQuanDaiMa, thisZQDM));
            // The attributes above fall back to empty strings because XAttribute rejects a null
            // value, while child elements such as these accept null content and become empty
            // elements.
            rootelem.Add(new XElement(ns + XNode_ZhengQuanJianChen, thisZQJC));
            rootelem.Add(new XElement(ns + XNode_ZhuBanQuanShang, thisZBQS));
            // LINQ to XML writes the date in XML date-time form, and Initialize reads it back with
            // Convert.ToDateTime; MinValue is written too, not left out.
            rootelem.Add(new XElement(ns + XNode_GongGaoRiQi, thisGGRQ));
            rootelem.Add(new XElement(ns + XNode_GongGaoBianHao, thisGGBH));
            rootelem.Add(new XElement(ns + XNode_GongGaoMingChen, thisGGMC));
            rootelem.Add(new XElement(ns + XNode_GongGaoRen, thisGGR));
            rootelem.Add(new XElement(ns + XNode_GongGaoNianDu, thisGGND));
            // This element's name comes from Constants.XBRLINFO_TEMPLATE, and Initialize reads the
            // same constant.
            rootelem.Add(new XElement(ns + Constants.XBRLINFO_TEMPLATE, Template));
            return rootelem;
        }

        private void Initialize(XElement root)
        {
            XNamespace ns = SchemNamespace;

            // All the reads sit in one try whose catch discards the exception, so loading stops at
            // the first failure. Fields read before the failure keep their new values, and later
            // ones keep what they held. A missing version, ReportCode or ReportType attribute
            // fails at once, because Attribute returns null.
            try
            {
                //获取属性：版本
                thisVersion = root.Attribute(XAtt_Version).Value;
                thisReportCode = root.Attribute(XAtt_ReportCode).Value;
                // An unrecognized ReportType leaves the field at the enum's default value instead
                // of throwing, and loading continues.
                Enum.TryParse(root.Attribute(XAtt_ReportType).Value, out thisReportType);

                //猎取元素值
                //证券代码
                XElement elem = root.Element(ns + XNode_ZhengQuanDaiMa);
                if (elem != null) thisZQDM = elem.Value;
                else thisZQDM = "";

                //证券简称
                elem = root.Element(ns + XNode_ZhengQuanJianChen);
                if (elem != null) thisZQJC = elem.Value;
                else thisZQJC = "";

                //公告日期
                elem = root.Element(ns + XNode_GongGaoRiQi);
                // A blank or missing date becomes MinValue, which matches the parameterless
                // default; text that Convert.ToDateTime cannot read ends the rest of the load.
                if (elem != null && !String.IsNullOrWhiteSpace(elem.Value)) thisGGRQ = Convert.ToDateTime(elem.Value);
                else thisGGRQ = DateTime.MinValue;

                //主办券商
                elem = root.Element(ns + XNode_ZhuBanQuanShang);
                if (elem != null) thisZBQS = elem.Value;
                else thisZBQS = "";

                //公告编号
                elem = root.Element(ns + XNode_GongGaoBianHao);
                if (elem != null) thisGGBH = elem.Value;
                else thisGGBH = "";

                //公告名称
                elem = root.Element(ns + XNode_GongGaoMingChen);
                if (elem != null) thisGGMC = elem.Value;
                else thisGGMC = "";

                //公告人
                elem = root.Element(ns + XNode_GongGaoRen);
                if (elem != null) thisGGR = elem.Value;
                else thisGGR = "";

                //公告年度
                elem = root.Element(ns + XNode_GongGaoNianDu);
                // A year that is not an integer throws here, which skips the Template read that
                // follows.
                if (elem != null) thisGGND = int.Parse(elem.Value);
                else thisGGND = 0;

                //模板
                elem = root.Element(ns + Constants.XBRLINFO_TEMPLATE);
                // Unlike the other fields, a missing Template element leaves the current value
                // untouched.
                if (elem != null) Template = elem.Value;

            }
            catch (Exception)
            {
            }
        }

        /// <summary>
        /// 导出文件 备用
        /// </summary>
        /// <param name="fileName"></param>
        public void ExportToFile(string fileName)
        {
            // Writes the same structure as ToString; errors from the file write are not caught.
            XElement rootelem = this.ConstructRootElement();

            XDocument xd = new XDocument();
            xd.Add(rootelem);

            xd.Save(fileName);
        }

        /// <summary>
        /// 导入文件 备用
        /// </summary>
        /// <param name="fileName"></param>
        public void ImportFromFile(string fileName)
        {
            // Load errors propagate to the caller. Once the file is parsed, Initialize overwrites
            // the fields it reaches and ignores later failures.
            XDocument xd = XDocument.Load(fileName);

            this.Initialize(xd.Root);
        }
    }
}
