/*
 * Carries the parameters of one report operation as a plain property bag: the process ids
 * involved, the operation type, the symbol code and name, the hosting broker's id, names and code,
 * the report code, date and year, a serial value, and paths to the XBRL instance, template,
 * statement and sub-file. Serialize turns the whole object into a string through
 * XmlSerializeHelper, and Deserialze rebuilds an AppParas from such a string. A caller fills the
 * properties and serializes them, and the receiving side deserializes the string before reading
 * them.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;

namespace IxlaLix.ReportSystem.Common
{
	public class AppParas
	{
		public int ProcessId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		/// <summary>
		/// The class never creates this list, so it stays null until a caller assigns one, and
		/// readers must check for null before enumerating.
		/// </summary>
		public List<int> WordAppProcessIds { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public OperationType OpType { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public string SymbolCode { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public string SymbolName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public string HostingBrokerId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public string HostingBrokerShortName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public string HostingBrokerFullName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public string HostingBrokerCode { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public string ReportCode { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		/// <summary>
		/// ReportDate and ReportYear are set independently, and nothing here keeps the year equal
		/// to ReportDate.Year.
		/// </summary>
		public DateTime ReportDate { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public int ReportYear { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public string SN { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public string XbrlInstanceFullPath { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public string ReportTemplate { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
	    public string FinacialStatement { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
	    public string SubFilePath { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
        /// <summary>
        /// Like WordAppProcessIds, this list starts as null and must be assigned before use.
        /// </summary>
        public List<bool> CombineProof { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public string Serialize()
		{
			return XmlSerializeHelper.Serialize(this);
		}

		[MethodImpl(MethodImplOptions.NoInlining)]
		public static AppParas Deserialze(string str)
		{
			return XmlSerializeHelper.Deserialize<AppParas>(str);
		}
	}
}
