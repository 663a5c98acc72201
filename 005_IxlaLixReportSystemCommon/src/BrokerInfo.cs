/*
 * Holds one broker's id, code, full name and short name. ToString returns only BrokerSimpleName,
 * so anything that formats the object as text shows the short name, or nothing when that name is
 * unset.
 */
using System.Runtime.CompilerServices;

namespace IxlaLix.ReportSystem.Common
{
	public class BrokerInfo
	{
		public string BrokerSimpleName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public string BrokerCode { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public string BrokerFullName { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
		public string BrokerId { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

		[MethodImpl(MethodImplOptions.NoInlining)]
		public override string ToString()
		{
			return BrokerSimpleName;
		}
	}
}
