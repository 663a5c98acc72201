/*
 * Collects the outcome of a validation run: errors, extended errors, assertion results and
 * repeated items, with IsPerfect telling whether none of them shows a problem.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XBRLKernel;
using PRILATO.Common.WordAddin;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// 校验结果
    /// </summary>
    public class ValidationResult
    {
        /// <summary>
        /// 所有数值型错误
        /// </summary>
        public List<XbrlErrorBase> AllErrors { get; set; }
        /// <summary>
        /// 所有扩展错误
        /// </summary>
        public List<ExtXbrlErrorBase> AllExtErrors { get; set; }
        /// <summary>
        /// 所有断言结果
        /// </summary>
        public List<AssertionResult> AllAssertionResults { get; set; }

        /// <summary>
        /// 重复项
        /// </summary>
        public List<String> RepeatItems { get; set; }

        /// <summary>
        /// 是否没任何问题
        /// <para>若为true表示没任何问题，可以直接生成报送包</para>
        /// </summary>
        public bool IsPerfect
        {
            get
            {
                // A null list counts the same as an empty one; for example all four lists null, or
                // only assertion results that are all satisfied, gives true, while one unsatisfied
                // assertion among many gives false.
                if (AllErrors != null && AllErrors.Count > 0)
                    return false;
                if (AllExtErrors != null && AllExtErrors.Count > 0)
                    return false;
                if (RepeatItems != null && RepeatItems.Count > 0)
                    return false;
                if (AllAssertionResults != null && AllAssertionResults.Any(ar => !ar.Satisfied))
                    return false;
                return true;
            }
        }
    }
}
