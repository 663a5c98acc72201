/*
 * Checks an XBRL instance against a set of rules and collects each failure as an error object
 * instead of throwing. Existence rules require an element to be present, optionally in a given
 * context or only when another fact has a given value, and, if a pattern is given, to match it
 * exactly once. Balance rules are "left=right" statements whose operands are fact tokens. Equation
 * parses a statement, builds a lookup from token key to fact, substitutes the fact values,
 * evaluates each side with DataTable.Compute and compares the sides after rounding to the main
 * fact's decimals. VerifyAllExt runs the existence checks, then the equation checks, and joins
 * their errors.
 */
using PRILATO.Common.Utils.Logger;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using XBRLKernel;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Extension methods on XbrlInstance; each check returns its failures as a list so that callers
    /// can collect them in one pass.
    /// </summary>
    public static class ExtXbrlValidation
    {
        /// <summary>
        /// 检查xbrl
        /// </summary>
        /// <param name="xbrlInstance"></param>
        /// <param name="xbrlCheck"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<ExtXbrlErrorBase> VerifyAllExt(this XbrlInstance xbrlInstance, XbrlCheck xbrlCheck)
        {
            List<ExtXbrlErrorBase> list = new List<ExtXbrlErrorBase>();
            // Existence errors come first in the list, then equation errors; the null-coalesce
            // covers VerifyExistence returning null when there are no existence rules.
            list.AddRange(xbrlInstance.VerifyExistence(xbrlCheck) ?? new List<ExistenceError>());
            list.AddRange(xbrlInstance.VerifyEquations(xbrlCheck));
            return list;
        }

        /// <summary>
        /// 存在性检查
        /// </summary>
        /// <param name="xbrlInstance"></param>
        /// <param name="xbrlCheck"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<ExistenceError> VerifyExistence(this XbrlInstance xbrlInstance, XbrlCheck xbrlCheck)
        {
            // Returns null rather than an empty list when there is nothing to check, so callers
            // other than VerifyAllExt must test for null.
            if (xbrlCheck == null || xbrlCheck.Existences == null || xbrlCheck.Existences.Count == 0)
                return null;
            List<ExistenceError> list = new List<ExistenceError>();

            foreach (var existence in xbrlCheck.Existences)
            {
                List<Item> items = new List<Item>();
                // Without a context, the element satisfies the rule in any context; with one, both
                // the name and the context ref must match.
                if (string.IsNullOrEmpty(existence.Context))
                {
                    items = xbrlInstance.FetchAllItems().FindAll(f => f.Name == existence.Element);
                }
                else
                {
                    items = xbrlInstance.FetchAllItems().FindAll(f => f.Name == existence.Element && f.ContextRefName == existence.Context);
                }

                if (items.Count == 0)
                {
                    //条件性的不为实际存在（是否应该按照判断值，如果和判断值相等，则报错。）
                    if (existence.Condition == null || string.IsNullOrEmpty(existence.Condition.Element))
                        list.Add(new ExistenceError() { Existence = existence });
                    else
                    {
                        // Only the first Item with the condition's element name is consulted,
                        // whatever its context. If there is no such fact, the missing element is
                        // not reported. Values are compared as strings, so "1" and "1.0" differ.
                        Fact fact = xbrlInstance.Facts.FirstOrDefault(f => f.Name == existence.Condition.Element && f is Item);
                        if (fact != null)
                        {
                            //判断值存在且相等
                            //如果值不相等，就不是不存在性错误
                            if ((fact as Item).Value == existence.Condition.Value)
                                list.Add(new ExistenceError() { Existence = existence });
                        }
                    }
                }
                else
                {
                    // When the element exists, a Regex rule also requires each matching item's
                    // value to contain exactly one match; both zero and two matches fail.
                    if (!string.IsNullOrEmpty(existence.Regex)) //正则表达式
                    {
                        foreach (var item in items)
                        {
                            try
                            {
                                var rs = new System.Text.RegularExpressions.Regex(existence.Regex).Matches(item.Value);
                                if (rs.Count != 1)
                                {
                                    list.Add(new ExistenceError() { Existence = existence });
                                    // Each rule gives at most one error: the first failing item
                                    // ends the loop, so later items are not checked.
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                // A pattern that fails to build or run is logged for that item and
                                // produces no existence error.
                                LogHelper.LogErrMsg(String.Format(existence.Element + "的正则表达式{0}出错！", existence.Regex), ex);
                            }
                        }
                    }
                }

            }
            return list;
        }

        /// <summary>
        /// 平衡性检查
        /// </summary>
        /// <param name="xbrlInstance"></param>
        /// <param name="xbrlCheck"></param>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<EquationError> VerifyEquations(this XbrlInstance xbrlInstance, XbrlCheck xbrlCheck)
        {
            List<EquationError> list = new List<EquationError>();
            // A single Equation is reused for every expression, so the fact lookup is built only
            // once; assigning Statement reparses it.
            Equation tquation = new Equation(xbrlInstance);
            foreach (var expression in xbrlCheck.Expressions)
            {
                tquation.Statement = expression.Element;
                try
                {
                    // IsEqual must run before IsEffective is read. It resets IsEffective, then
                    // clears it if no left fact resolves, if any right fact is missing, or if
                    // evaluation fails, so a mismatch counts only when the values resolved.
                    if (!tquation.IsEqual() && tquation.IsEffective)
                    {
                        // A fresh Equation is stored because tquation is overwritten on the next
                        // iteration.
                        Equation equation = new Equation(xbrlInstance, expression.Element);
                        list.Add(new EquationError() { Equation = equation });
                    }
                }
                catch (Exception)
                {
                }
            }
            return list;
        }
    }

    /// <summary>
    /// Common base for the errors these checks return, so that existence and equation errors can
    /// share one list.
    /// </summary>
    public class ExtXbrlErrorBase : XbrlErrorBase
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExtXbrlErrorBase()
        {

        }
    }

    /// <summary>
    /// Records which existence rule failed; nothing about the offending fact is kept.
    /// </summary>
    public class ExistenceError : ExtXbrlErrorBase
    {
        public Existence Existence { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public ExistenceError()
        { }

    }
    /// <summary>
    /// Holds an Equation parsed from the failing statement, whose LeftValue and RightValue can be
    /// evaluated again to show the mismatch.
    /// </summary>
    public class EquationError : ExtXbrlErrorBase
    {
        public Equation Equation { get; set; }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public EquationError()
        { }
    }

    /// <summary>
    /// Parses one balance statement, resolves its fact tokens through FactValueDic and compares the
    /// two sides. Instance must be set before Statement, because parsing looks up the main fact in
    /// the table that Instance builds.
    /// </summary>
    public class Equation
    {
        private string thisStatement;

        private string thisLeftStr;
        private string thisRightStr;
        private bool thisIsValid;
        /// <summary>
        /// Decimals of the main fact; top-level results are rounded to this precision.
        /// </summary>
        private int thisDimention;
        /// <summary>
        /// Cleared when facts fail to resolve or evaluation fails; a false result from IsEqual only
        /// counts while this stays true.
        /// </summary>
        private bool thisIsEffective;
        private Dictionary<string, XBRLKernel.Item> thisFactValueDic;
        /// <summary>
        /// True when the main fact is the single token on the right side, false when it is the
        /// whole left side.
        /// </summary>
        private bool thisMainEx;

        private XbrlInstance thisInstance;
        /// <summary>
        /// Shared token pattern, built once in the static constructor.
        /// </summary>
        private static Regex regex;

        /// <summary>
        /// Leaves the lookup empty, so a Statement assigned later finds no main fact and is marked
        /// invalid.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Equation()
        {
            thisStatement = "";
            thisDimention = 0;
            thisFactValueDic = new Dictionary<string, Item>();
        }

        /// <summary>
        /// Order matters: Instance fills the fact lookup that the Statement setter reads.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public Equation(XbrlInstance instance, string statement = "")
        {
            thisStatement = "";
            thisDimention = 0;
            thisFactValueDic = new Dictionary<string, Item>();
            this.Instance = instance;
            this.Statement = statement;
        }

        public String Statement
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return thisStatement;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                // Removes every "() " before parsing; an empty result leaves the equation invalid
                // with both sides blank.
                thisStatement = value.Replace("() ", "");
                if (String.IsNullOrEmpty(thisStatement))
                {
                    thisIsValid = false;
                    thisLeftStr = "";
                    thisRightStr = "";
                    return;
                }
                else
                {
                    thisIsValid = true;
                }

                // A statement must contain exactly one '='.
                if (Regex.Matches(thisStatement, "=").Count != 1)
                    thisIsValid = false;

                // RemoveEmptyEntries means "=x" or "x=" yields only one part and is rejected here.
                String[] strResult = thisStatement.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                if (strResult.Length != 2)
                {
                    thisIsValid = false;
                    thisLeftStr = "";
                    thisRightStr = "";
                    return;
                }

                thisLeftStr = strResult[0];
                thisRightStr = strResult[1];

                // Each side is test-evaluated with every fact token replaced by 1, so
                // "_p_A_c1+_p_B_c1" is evaluated as "1+1".
                if (!IsExpresstionValid(thisLeftStr) || !IsExpresstionValid(thisRightStr))
                {
                    thisIsValid = false;
                    return;
                }

                // The main fact sets the rounding precision. In "_p_A_c1+_p_B_c1=_p_T_c1" the
                // right side is exactly one token, so T is the main fact and MainEx is true;
                // otherwise the whole left string must itself be a fact key.
                var rightCollections = regex.Matches(thisRightStr);
                if (rightCollections.Count == 1 && thisRightStr == rightCollections[0].Value)
                {
                    XBRLKernel.Item item;
                    if (thisFactValueDic.TryGetValue(thisRightStr, out item))
                    {
                        thisDimention = item.Decimals;
                        this.thisMainEx = true;
                    }
                    else
                    {
                        // VerifyEquations still evaluates a statement marked invalid here, because
                        // it reads only IsEqual and IsEffective.
                        thisIsValid = false;
                    }
                }
                else
                {
                    XBRLKernel.Item item;
                    if (thisFactValueDic.TryGetValue(thisLeftStr, out item))
                    {
                        thisDimention = item.Decimals;
                        this.thisMainEx = false;
                    }
                    else
                    {
                        thisIsValid = false;
                    }
                }
                // Set only when both sides parsed; the early returns above leave the previous
                // value in place.
                thisIsEffective = true;
            }
        }

        /// <summary>
        /// Setting LeftStr or RightStr directly skips Statement parsing, so validity, MainEx and
        /// precision are not updated.
        /// </summary>
        public String LeftStr
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return thisLeftStr;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                thisLeftStr = value;
            }
        }

        public String RightStr
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return thisRightStr;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                thisRightStr = value;
            }
        }

        public bool MainEx
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return thisMainEx;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                thisMainEx = value;
            }
        }

        /// <summary>
        /// Write-only; rebuilds the fact lookup from the instance's facts and discards any previous
        /// table.
        /// </summary>
        public XbrlInstance Instance
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                thisInstance = value;
                thisFactValueDic = new Dictionary<string, XBRLKernel.Item>();
                foreach (var f in value.Facts)
                {
                    if (f is XBRLKernel.Item)
                    {
                        XBRLKernel.Item item = (XBRLKernel.Item)f;
                        // Facts are keyed as the statements name them, "_prefix_elementName_contextRef"
                        // (an element's id is "prefix_elementName"), and for duplicates the first
                        // fact wins. Items inside tuples are included one level deep, and a tuple
                        // that throws is skipped.
                        string key = String.Format("_{0}_{1}", item.SchemaElement.Id, item.ContextRefName);
                        if (!thisFactValueDic.ContainsKey(key))
                            thisFactValueDic.Add(key, item);
                    }
                    else if (f is XBRLKernel.Tuple)
                    {
                        try
                        {
                            XBRLKernel.Tuple tuple = (XBRLKernel.Tuple)f;
                            foreach (var fTuple in tuple.Facts)
                            {
                                if (fTuple is XBRLKernel.Item)
                                {
                                    XBRLKernel.Item item = (XBRLKernel.Item)fTuple;
                                    string key = String.Format("_{0}_{1}", item.SchemaElement.Id, item.ContextRefName);
                                    if (!thisFactValueDic.ContainsKey(key))
                                        thisFactValueDic.Add(key, item);
                                }
                            }
                        }
                        catch (Exception)
                        { }
                    }
                }
            }
        }

        public bool IsValid
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return thisIsValid;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                thisIsValid = value;
            }
        }

        public bool IsEffective
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return thisIsEffective;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                thisIsEffective = value;
            }
        }

        /// <summary>
        /// Replacing the table does not reparse Statement, so precision and validity still reflect
        /// the earlier table.
        /// </summary>
        public Dictionary<string, XBRLKernel.Item> FactValueDic
        {
            [MethodImpl(MethodImplOptions.NoInlining)]
            get
            {
                return thisFactValueDic;
            }
            [MethodImpl(MethodImplOptions.NoInlining)]
            set
            {
                thisFactValueDic = value;
            }
        }

        /// <summary>
        /// Replaces each left-side token with its fact value and evaluates the result. An
        /// unresolved token stays in the text; DataTable.Compute then cannot evaluate it, which
        /// also clears IsEffective.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public double LeftValue()
        {
            string leftstr = thisLeftStr;
            int count = 0;
            foreach (Match m in regex.Matches(thisLeftStr))
            {
                count++;
                string key = m.Value;
                XBRLKernel.Item item;

                string value = null;
                if (thisFactValueDic.TryGetValue(key, out item))
                {
                    value = item.Value;
                    try
                    {
                        // A value that cannot be converted to a number is substituted as its raw
                        // text.
                        value = Convert.ToDouble(value).ToString();
                    }
                    catch (Exception)
                    {
                    }
                    leftstr = leftstr.Replace(key, value);
                }
                else
                {
                    count--;
                    leftstr = leftstr.Replace(m.Value, key);
                }
            }
            // count holds resolved tokens only: two tokens with one found gives 1, and only 0
            // marks the equation ineffective here.
            if (count == 0) this.thisIsEffective = false;
            return GetExpresstionResult(leftstr);
        }

        /// <summary>
        /// Unlike the left side, a single missing fact on the right marks the equation ineffective.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public double RightValue()
        {
            string rightstr = thisRightStr;
            foreach (Match m in regex.Matches(thisRightStr))
            {
                string key = m.Value;
                XBRLKernel.Item item;

                string value = null;
                if (thisFactValueDic.TryGetValue(key, out item))
                {
                    value = item.Value;
                    try
                    {
                        value = Convert.ToDouble(value).ToString();
                    }
                    catch (Exception)
                    {
                    }
                    rightstr = rightstr.Replace(key, value);
                }
                else
                    this.thisIsEffective = false;
            }

            return GetExpresstionResult(rightstr);
        }

        /// <summary>
        /// Precision taken from the main fact when Statement was parsed; 0 for a new Equation.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public int GetDimention()
        {
            return thisDimention;
        }

        /// <summary>
        /// Resets IsEffective so that it reflects only this evaluation. The left side is evaluated
        /// before the right, and both are rounded before the comparison. NaN on either side
        /// compares unequal, but those paths also clear IsEffective.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        public bool IsEqual()
        {
            this.thisIsEffective = true;
            return LeftValue() == RightValue();
        }

        /// <summary>
        /// Evaluates an arithmetic string in which |...| means absolute value. The segment after
        /// the first pipe is extended across further pipes until its parentheses balance, evaluated
        /// without rounding, passed through Math.Abs and substituted back, and then the method
        /// recurses. For example, "|3-5|+1" splits into "", "3-5", "+1"; the inner part gives 2,
        /// and "2+1" evaluates to 3.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private double GetExpresstionResult(string expresstion, bool parent = true)
        {
            string[] strs = expresstion.Split(new char[] { '|' });
            if (strs.Length != 1)
            {
                // An odd number of pipes cannot pair up, so the result is NaN and the equation
                // becomes ineffective.
                if (strs.Length % 2 != 1)
                {
                    this.thisIsEffective = false;
                    return double.NaN;
                }
                string newexp = "";
                int index = 1;
                newexp = newexp + strs[index++];
                // Comparing lengths after removing each kind of bracket compares the counts of '('
                // and ')'; "(1" has one '(' and no ')', so the next segment is appended.
                while (newexp.Replace("(", "").Length != newexp.Replace(")", "").Length)
                {
                    if (index >= strs.Length)
                    {
                        this.thisIsEffective = false;
                        return double.NaN;
                    }
                    newexp = newexp + "|" + strs[index++];
                }
                double result = Math.Abs(GetExpresstionResult(newexp, false));
                // Every occurrence of the same |inner| text is replaced at once.
                newexp = "|" + newexp + "|";
                string replaceresult = expresstion.Replace(newexp, result.ToString());
                return GetExpresstionResult(replaceresult);
            }
            else
            {
                // DataTable.Compute with an empty filter evaluates the expression as a constant.
                DataTable dt = new DataTable();
                // Returned unchanged when evaluation or parsing throws, and IsEffective is cleared
                // in that case.
                double Dresult = -19920104.19960208;
                try
                {
                    string result = dt.Compute(expresstion, "").ToString();
                    // Only the outermost call rounds; inner absolute-value parts stay exact until
                    // the whole side has been computed.
                    if (parent)
                        Dresult = Round(double.Parse(result), thisDimention);
                    else
                        Dresult = double.Parse(result);
                }
                catch
                {
                    this.thisIsEffective = false;
                }
                return Dresult;
            }
        }

        /// <summary>
        /// Non-negative decimals round to that many places. Negative decimals round to tens,
        /// hundreds and so on: 12345 with -2 gives a = 100, b = 123.45, Math.Round(b) = 123 and c =
        /// 12300. Math.Round rounds halves to even by default. It rejects more than 15 places, and
        /// then the value is returned unrounded.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private double Round(double value, int decimals)
        {
            try
            {
                if (decimals >= 0)
                    return Math.Round(value, decimals);

                double a = Math.Pow(10, 0 - decimals);
                double b = value / a;
                double c = Math.Round(b) * a;
                return Math.Round(c);
            }
            catch (Exception)
            {
                return value;
            }
        }

        /// <summary>
        /// Evaluation goes through GetExpresstionResult, so it shares that method's effect on
        /// IsEffective and its rounding to the current precision.
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private bool IsExpresstionValid(string expression)
        {
            String regexstr = regex.Replace(expression, "1");
            try
            {
                double value = GetExpresstionResult(regexstr);
            }
            catch (Exception)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// A token is an underscore, then a prefix of letters, hyphens or underscores, an
        /// underscore, an element name of letters, digits or underscores, another underscore, and a
        /// context ref of word characters, in which '|' is also a literal character. Because the
        /// parts may contain underscores, greedy matching decides where they split.
        /// </summary>
        static Equation()
        {
            regex = new Regex("_(?<prefix>[A-Za-z\\-_]+)_(?<elementName>[A-Za-z_0-9]+)_(?<contextRef>[\\d|\\w]+)");
        }
    }
}
