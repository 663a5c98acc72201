/*
 * Collects the outcome of one validation run in four lists (XBRL calculation errors,
 * extended-check errors, assertion results and repeated items) and reduces them to one pass or
 * fail verdict through IsPerfect. Any list may be left null, and the verdict treats a null list
 * the same as an empty one.
 */
using System.Collections.Generic;
using System.Linq;
using XBRLKernel;

namespace IxlaLix.ReportSystem.WordAddinCommon {
    /// <summary>
    /// 数据检测结果
    /// </summary>
    public class ValidationResult {
        private List<XbrlErrorBase> _AllErrors;
        private List<ExtXbrlErrorBase> _AllExtErrors;
        private List<AssertionResult> _AllAssertionResults;
        private List<string> _RepeatItems;

        /// <summary>
        /// 所有XBRL验算逻辑错误对象列表
        /// </summary>
        public List<XbrlErrorBase> AllErrors {
            get { return _AllErrors; }
            set { _AllErrors = value; }
        }

        /// <summary>
        /// 所有扩展检查的错误对象列表
        /// </summary>
        public List<ExtXbrlErrorBase> AllExtErrors {
            get { return _AllExtErrors; }
            set { _AllExtErrors = value; }
        }

        /// <summary>
        /// 所有断言
        /// </summary>
        public List<AssertionResult> AllAssertionResults {
            get {
                return _AllAssertionResults;
            }
            set {
                _AllAssertionResults = value;
            }
        }

        /// <summary>
        /// 重复项
        /// </summary>
        public List<string> RepeatItems {
            get { return _RepeatItems; }
            set { _RepeatItems = value; }
        }

        /// <summary>
        /// 判断所检测的结果是否完全符合要求，是则返回true，否则返回false。
        /// </summary>
        public bool IsPerfect {
            get {
                // The checks run in order and the first list with entries returns false; for these
                // three lists any entry at all counts as a failure.
                if (AllErrors != null && AllErrors.Count > 0) {
                    return false;
                }
                if (AllExtErrors != null && AllExtErrors.Count > 0) {
                    return false;
                }
                if (RepeatItems != null && RepeatItems.Count > 0) {
                    return false;
                }
                if (AllAssertionResults != null) {
                    // Assertions differ from the other lists: one fails the result only when its
                    // Satisfied flag is false, so a list of only satisfied assertions still allows
                    // true.
                    if (AllAssertionResults.Any(ar => !ar.Satisfied)) {
                        return false;
                    }
                }
                return true;
            }
        }
    }
}
