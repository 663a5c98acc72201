/*
 * Classifies validation assertion ids as warnings or errors from a fixed list of warning ids.
 */
using System.Collections.Generic;
using System.Linq;

namespace PRILATO.Common.XbrlMapping
{
    /// <summary>
    /// 校验规则的级别，用于区分规则校验信息是错误还说警告
    /// </summary>
    public enum RuleLevel
    {
        Error = 1, Warn = 2
    }

    class RuleLevelHelper
    {
        private static HashSet<string> WarnAssertionIds = null;
        static RuleLevelHelper()
        {
            // Split once on commas by the static constructor; no entry is trimmed, so the list
            // must contain no spaces.
            string str = "SD0000-s-033,SD0000-s-034,SD0001-s-016,SD0001-s-017,SD0002-s-001,SD0002-s-010,SD0002-s-012,SD0002-s-013,SD0002-s-014";
            string[] arr = str.Split(',');
            WarnAssertionIds = new HashSet<string>(arr);
        }
        public static RuleLevel GetLevel(string assertionId)
        {
            // Lookup is exact and case-sensitive, and any id not in the set, null included, is
            // reported as Error.
            if (WarnAssertionIds.Contains(assertionId)) return RuleLevel.Warn;
            else return RuleLevel.Error;
        }
    }
}
