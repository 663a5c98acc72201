/*
 * Gathers constants shared across the report system: the Word add-in registry path and add-in name
 * prefixes, a registration failure message, report type codes, and account-service product and
 * service ids. Nested classes group the data directory names, the XBRL namespaces, the tag and
 * attribute names and context placeholders, and the message numbers. Every member is const or
 * static readonly, so nothing here holds changing state.
 */
namespace IxlaLix.ReportSystem.Common
{
	public class GlobalConsts
	{
		/// <summary>
		/// The registry path is relative and ends in a backslash, so an add-in key name can be
		/// appended to it directly.
		/// </summary>
		public const string REGISTORYKEY_WORDADDINS = @"Software\Microsoft\Office\Word\AddIns\";

		// The prefix of two kinds of word-plug-in's name (x86 and x64).
		public const string PRODUCTID_X64 = "GarteLix.AddIn.x64";
		public const string PRODUCTID_X86 = "GarteLix.AddIn.x86";

		/// <summary>
		/// Each product has an x64 name and an x86 name, matching the two kinds of add-in that the
		/// comment above describes.
		/// </summary>
		public const string BROKER_CENTER_PRODUCTID_X64 = "DorvaVel.AddIn.x64";
		public const string BROKER_CENTER_PRODUCTID_X86 = "DorvaVel.AddIn.x86";

		public const string SUPERVISIONASSISTANT_PRODUCTID_X64 = "DorvaVel360.AddIn.x64";
		public const string SUPERVISIONASSISTANT_PRODUCTID_X86 = "DorvaVel360.AddIn.x86";

		/// <summary>
		/// This is user-facing Chinese text. It tells the user that the connection timed out and
		/// asks them to check the network or the local firewall, or to contact customer service.
		/// </summary>
		public const string REGISTER_FAILURE_MESSAGE = "连接超时。请检查网络或本地防火墙设置，或联系客服。QQ：10000001/手机：10000000000";

		public const string REPORTCODE_ANNUALREPORT = "GB0101";       // 报告类型代码，年度报告
		public const string REPORTCODE_SEMIANNUALREPORT= "GB0301";    // 报告类型代码，半年报告

		/// <summary>
		/// Products and services of the account service (ids it knows them by): the VIP edition,
		/// the report-notice subscriptions, and the Market Value Express basic package.
		/// </summary>
		public static readonly System.Guid PRODUCTID_创新版 = new System.Guid("20e09399-8c4f-4383-adfc-fbad230c5b79");
		/// <summary>
		/// These are static readonly rather than const because a Guid cannot be a compile-time
		/// constant.
		/// </summary>
		public static readonly System.Guid PRODUCTID_NOTICE1MONTH = new System.Guid("600536d3-e6c5-4a3e-a9aa-2bb60097e9cd");
		public static readonly System.Guid PRODUCTID_NOTICE1YEAR = new System.Guid("83d6c066-31b9-475f-a358-3e52c9c5897c");
		public static readonly System.Guid SERVICEID_市值直通车基础套餐 = new System.Guid("a6ea8959-2a07-4e5b-83f1-f068f9c72470");

		public class Path
		{
			public const string DIR_DATA_WORDINSTANCE = "Data";
			public const string DIR_CACHE = "Cache";
			/// <summary>
			/// These are relative directory names, and DIR_DATA_XBRLINSTANCE nests under the same
			/// Data folder as DIR_DATA_WORDINSTANCE, using a Windows backslash separator.
			/// </summary>
			public const string DIR_DATA_XBRLINSTANCE = @"Data\XBRL";
			public const string DIR_TEMPLATE = "Template";
		}

		public class XBRL
		{
			public const string NAMESPACE_IFRS = "ifrs";
			public const string NAMESPACE_DIS_CORE = "dis-core";
			public const string NAMESPACEURI_XBRLISNTANCE = "http://www.xbrl.org/2003/instance";
			public const string NAMESPACEURI_DIS_CORE = "http://www.neeq.com.cn/neeq/dis/core/2014-01-01";
			public const string NAMESPACEURI_IFRS = "http://xbrl.iasb.org/taxonomy/2010-04-30/ifrs";

			public const string NAMESPACE_NEEQ_URL = "http://www.neeq.com.cn/neeq/cor/2017-12-31";
			public const string NAMESPACE_NEEQ_PREFIX = "neeq";
			public const string CONTEXTPREFIX = "neeq";
			public const string CONTEXTTYPE_DURATION = "duration";
			public const string CONTEXTTYPE_INSTANT = "instant";
			public const string ATTRIBUTE_CONTEXTREF = "contextRef";
			public const string ATTRIBUTE_UNITREF = "unitRef";
			public const string ATTRIBUTE_ID = "id";
			public const string ATTRIBUTE_LINKHREF = "xlink:href";
			public const string TAG_PERIOD = "period";
			public const string TAG_STARTDATE = "startDate";
			public const string TAG_ENDDATE = "endDate";
			public const string TAG_INSTANT = "instant";
			public const string TAG_CONTEXT = "context";
			public const string TAG_IDENTIFIER = "identifier";
			public const string TAG_UNIT = "unit";
			public const string VALUE_BLANK = "-";

			/// <summary>
			/// Each placeholder reads as a context prefix, a context type and a trailing T joined
			/// by underscores. The neeq tokens pair with CONTEXTPREFIX, and the C tokens pair with
			/// CONTEXTPREFIX_C.
			/// </summary>
			public const string PLACEHOLDER_DURATION = "neeq_duration_T";
			public const string PLACEHOLDER_INSTANT = "neeq_instant_T";

			public const string CONTEXTPREFIX_C = "C";
			public const string PLACEHOLDER_DURATION_C = "C_duration_T";
			public const string PLACEHOLDER_INSTANT_C = "C_instant_T";

		}

		public class MsgNum
		{
			public const int RECENTFILESAVED = 0xC001;
			public const int MSGBOXSHOWED = 0xC002;
			public const int SHOWMAINWINDOW = 0xC003;
            public const int NEWFILETASK = 74;
		}


	}
}
