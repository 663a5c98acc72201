/*
 * Holds a set of report metadata fields and round-trips them as one XML element in the NAMESPACE
 * namespace. ConstructRootElement builds that element for ToString, SaveToWord and ExportToFile,
 * and Initialize reads it back for the constructors, TryGet and ImportFromFile, so both must agree
 * on names and value formats. In a Word document the element lives in a custom XML part found by
 * namespace. Reading requires exactly one such part, which SaveToWord keeps true.
 */
using System;
using System.Xml.Linq;

namespace PRILATO.Common
{
	public class XbrlInfo
	{
		/// <summary>
		/// Both the lookup key for Word custom XML parts and the namespace of every child element,
		/// so parts saved under another value are no longer found.
		/// </summary>
		public const string NAMESPACE = "http://wwww.reportinfo.example/xbrl/info2";
		/// <summary>
		/// Prefix bound to NAMESPACE by the xmlns declaration on the root, so serialized elements
		/// carry this prefix.
		/// </summary>
		public static string Check_NSLocalName = "foo";
		public static string Root_XElement = "XbrlInfo";
		/// <summary>
		/// Attribute names are written and read without a namespace, unlike the child element
		/// names, which are qualified with NAMESPACE.
		/// </summary>
		private static string XAtt_Version = "Version";
		private static string XAtt_ReportCode = "ReportCode";
		private static string XAtt_ReportType = "ReportType";
		private static string XNode_ZhengQuanDaiMa = "ZhengQuanDaiMa";
		private static string XNode_ZhengQuanJianChen = "ZhengQuanJianChen";
		private static string XNode_CompanyName = "CompanyName";
		private static string XNode_GongGaoRiQi = "GongGaoRiQi";
		private static string XNode_ZhuBanQuanShang = "ZhuBanQuanShang";
		private static string XNode_GongGaoBianHao = "GongGaoBianHao";
		private static string XNode_GongGaoMingChen = "GongGaoMingChen";
		private static string XNode_GongGaoRen = "GongGaoRen";
		private static string XNode_GongGaoNianDu = "GongGaoNianDu";

		private string thisVersion;

		private string thisReportCode;

		private ReportType thisReportType;

		private string thisZQDM;

		private string thisZQJC;

		private DateTime thisGGRQ;

		private string thisZBQS;

		private string thisGGBH;

		private string thisGGMC;

		private string thisGGR;

		private int thisGGND;

		public string ZhengQuanDaiMa
		{
			get
			{
				return thisZQDM;
			}
			set
			{
				thisZQDM = value;
			}
		}

		public string CompanyName
		{
			get;
			set;
		}

		public string ZhengQuanJianCheng
		{
			get
			{
				return thisZQJC;
			}
			set
			{
				thisZQJC = value;
			}
		}

		public DateTime GongGaoRiQi
		{
			get
			{
				return thisGGRQ;
			}
			set
			{
				thisGGRQ = value;
			}
		}

		public string ZhuBanQuanShang
		{
			get
			{
				return thisZBQS;
			}
			set
			{
				thisZBQS = value;
			}
		}

		public string GongGaoBianHao
		{
			get
			{
				return thisGGBH;
			}
			set
			{
				thisGGBH = value;
			}
		}

		public string GongGaoMingCheng
		{
			get
			{
				return thisGGMC;
			}
			set
			{
				thisGGMC = value;
			}
		}

		public string GongGaoRen
		{
			get
			{
				return thisGGR;
			}
			set
			{
				thisGGR = value;
			}
		}

		/// <summary>
		/// Stored as the GongGaoNianDu element; 0 when that element is absent.
		/// </summary>
		public int ReportYear
		{
			get
			{
				return thisGGND;
			}
			set
			{
				thisGGND = value;
			}
		}

		/// <summary>
		/// 上交所、深交所 xml文件所提供字段
		//附件小类，格式可以固定为：“年度报告”、“半年度报告”、“季度报告”
		// 年度报告、季度报告不够充分，需要加上季度

		/// </summary>
		public string ReportCode
		{
			get
			{
				return thisReportCode;
			}
			set
			{
				thisReportCode = value;
			}
		}

		/// <summary>
		/// YearReport，HcReport，FirstQuarter，ThirdQuarter
		/// </summary>
		public ReportType ReportType
		{
			get
			{
				return thisReportType;
			}
			set
			{
				thisReportType = value;
			}
		}

		public string Version
		{
			get
			{
				return thisVersion;
			}
			set
			{
				thisVersion = value;
			}
		}

		public string Template
		{
			get;
			set;
		}

		public bool IsRelated
		{
			get;
			set;
		}

		public string FinacialStatement
		{
			get;
			set;
		}

		/// <summary>
		/// Starting state is empty strings, DateTime.MinValue, year 0, ReportType.Temp and
		/// IsRelated true; Template and FinacialStatement remain null.
		/// </summary>
		public XbrlInfo()
		{

			thisVersion                       = "";
			thisReportCode                    = "";
			thisReportType               = ReportType.Temp;
			thisZBQS                          = "";
			thisZQJC                       = "";
			thisGGRQ                     = DateTime.MinValue;
			thisZQDM                   = "";
			thisGGBH                    = "";
			thisGGMC                   = "";
			thisGGR                         = "";
			thisGGND          = 0;
			CompanyName                    = "";

			IsRelated = true;
		}

		/// <summary>
		/// 从Word文档文件构建XbrlInfo对象
		/// </summary>
		/// <param name="doc"></param>
		public XbrlInfo(NetOffice.WordApi.Document doc):
			this()
		{
			using (var parts = doc.CustomXMLParts)
			{
				var nodes = parts.SelectByNamespace(NAMESPACE);
				// With zero or several parts in the namespace nothing is read, and the defaults
				// from this() remain.
				if (nodes.Count == 1)
				{
					foreach (NetOffice.OfficeApi.CustomXMLPart part in nodes)
						Initialize(XElement.Parse(part.XML));
				}
			}
		}

		/// <summary>
		/// 从自定义格式（XML格式）文件构建XbrlInfo对象
		/// </summary>
		/// <param name="xml"></param>
		public XbrlInfo(string xml)
		{
			// This constructor does not chain to this(), so any field Initialize does not reach
			// keeps its type default, such as null strings and IsRelated false.
			Initialize(XElement.Parse(xml));
		}

		/// <summary>
		/// Returns null, not a default object, when the part count is not exactly one, so callers
		/// can tell that the metadata is missing.
		/// </summary>
		public static XbrlInfo TryGet(NetOffice.WordApi.Document doc)
		{
			using (var parts = doc.CustomXMLParts)
			{
				var nodes = parts.SelectByNamespace(NAMESPACE);
				if (nodes.Count == 1)
				{
					foreach (NetOffice.OfficeApi.CustomXMLPart part in nodes)
					{
						var xbrl = new XbrlInfo();
						xbrl.Initialize(XElement.Parse(part.XML));
						return xbrl;
					}

					return null;
				}
				else
					return null;
			}
		}

		public bool SaveToWord(NetOffice.WordApi.Document doc)
		{
			using (var parts = doc.CustomXMLParts)
			{
				var nodes = parts.SelectByNamespace(NAMESPACE);

				// Deleting every existing part first leaves exactly one after the Add, the count
				// that TryGet and the Word constructor require.
				foreach (NetOffice.OfficeApi.CustomXMLPart part in nodes)
					part.Delete();

				parts.Add(ToString());
			}

			return true;
		}

		/// <summary>
		/// Returns the full XML text that SaveToWord stores as the custom part body.
		/// </summary>
		public override string ToString()
		{
			XElement xel = ConstructRootElement();
			XDocument xdoc = new XDocument();
			xdoc.Add(xel);
			return xdoc.ToString();
		}

		private XElement ConstructRootElement()
		{
			XNamespace ns = NAMESPACE;
			// ReportType is written by its enum name, which Enum.TryParse in Initialize reads
			// back.
			XElement newElement = new XElement(ns + Root_XElement,
				new XAttribute(XAtt_Version, thisVersion),
				new XAttribute(XAtt_ReportCode, thisReportCode),
				new XAttribute(XAtt_ReportType, thisReportType),
				new XAttribute(XNamespace.Xmlns + Check_NSLocalName, ns.NamespaceName));

			newElement.Add(new XElement(ns + XNode_ZhengQuanDaiMa, thisZQDM));
			newElement.Add(new XElement(ns + XNode_ZhengQuanJianChen, thisZQJC));
			newElement.Add(new XElement(ns + XNode_CompanyName, CompanyName));
			newElement.Add(new XElement(ns + XNode_ZhuBanQuanShang, thisZBQS));
			// LINQ to XML writes the DateTime in round-trip form, e.g. 0001-01-01T00:00:00 for the
			// default, which Convert.ToDateTime parses back.
			newElement.Add(new XElement(ns + XNode_GongGaoRiQi, thisGGRQ));
			newElement.Add(new XElement(ns + XNode_GongGaoBianHao, thisGGBH));
			newElement.Add(new XElement(ns + XNode_GongGaoMingChen, thisGGMC));
			newElement.Add(new XElement(ns + XNode_GongGaoRen, thisGGR));
			newElement.Add(new XElement(ns + XNode_GongGaoNianDu, thisGGND));

			newElement.Add(new XElement(ns + "Template", Template));
			newElement.Add(new XElement(ns + "FinacialStatement", FinacialStatement));

			// Written as "true" or "false", the form bool.TryParse accepts.
			newElement.Add(new XElement(ns + "IsRelated", IsRelated));

			return newElement;
		}

		/// <summary>
		/// Any exception is swallowed, so reading stops at the first failure and later fields keep
		/// their previous values. A missing Version, ReportCode or ReportType attribute ends it
		/// before any child element is read.
		/// </summary>
		private void Initialize(XElement root)
		{
			XNamespace ns = NAMESPACE;

			try
			{
				thisVersion = root.Attribute(XAtt_Version).Value;
				thisReportCode = root.Attribute(XAtt_ReportCode).Value;

				if (thisVersion == null)
					thisVersion = string.Empty;

				if (thisReportCode == null)
					thisReportCode = string.Empty;

				// An unknown name still assigns the out field, setting it to the enum's zero
				// value.
				Enum.TryParse<ReportType>(root.Attribute(XAtt_ReportType).Value, out thisReportType);
				var el = root.Element(ns + XNode_ZhengQuanDaiMa);
				if (el != null)
					thisZQDM = el.Value;
				else
					thisZQDM = "";

				el = root.Element(ns + XNode_ZhengQuanJianChen);
				if (el != null)
					thisZQJC = el.Value;
				else
					thisZQJC = "";

				el = root.Element(ns + XNode_CompanyName);
				if (el != null)
					CompanyName = el.Value;
				else
					CompanyName = "";

				// An absent or blank date gives DateTime.MinValue, and an unparsable date ends
				// reading here.
				el = root.Element(ns + XNode_GongGaoRiQi);
				if (el != null && !string.IsNullOrWhiteSpace(el.Value))
					thisGGRQ = Convert.ToDateTime(el.Value);
				else
					thisGGRQ = DateTime.MinValue;

				el = root.Element(ns + XNode_ZhuBanQuanShang);
				if (el != null)
					thisZBQS = el.Value;
				else
					thisZBQS = "";

				el = root.Element(ns + XNode_GongGaoBianHao);
				if (el != null)
					thisGGBH = el.Value;
				else
					thisGGBH = "";

				el = root.Element(ns + XNode_GongGaoMingChen);
				if (el != null)
					thisGGMC = el.Value;
				else
					thisGGMC = "";

				el = root.Element(ns + XNode_GongGaoRen);
				if (el != null)
					thisGGR = el.Value;
				else
					thisGGR = "";

				el = root.Element(ns + XNode_GongGaoNianDu);
				// int.Parse throws on empty or non-numeric text, which ends reading before
				// Template, FinacialStatement and IsRelated.
				if (el != null)
					thisGGND = int.Parse(el.Value);
				else
					thisGGND = 0;

				// These last three fields have no else branch, so when absent they keep the value
				// the instance already had.
				el = root.Element(ns + "Template");
				if (el != null)
					Template = el.Value;

				el = root.Element(ns + "FinacialStatement");
				if (el != null)
					FinacialStatement = el.Value;

				el = root.Element(ns + "IsRelated");
				if (el != null)
				{
					bool isr;
					// Text that is not a bool leaves IsRelated unchanged.
					if (bool.TryParse(el.Value, out isr))
						IsRelated = isr;
				}

			}
			catch (Exception)
			{
				
			}
		}

		public void ExportToFile(string fileName)
		{
			XElement xel = ConstructRootElement();
			XDocument xdoc = new XDocument();
			xdoc.Add(xel);
			xdoc.Save(fileName);
		}

		/// <summary>
		/// Overwrites this instance in place; errors from XDocument.Load are not caught, unlike
		/// parse errors inside Initialize.
		/// </summary>
		public void ImportFromFile(string fileName)
		{
			XDocument xdoc = XDocument.Load(fileName);
			Initialize(xdoc.Root);
		}
	}
}
