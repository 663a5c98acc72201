/*
 * Runs two kinds of extra checks on an XBRL instance and returns their errors. Existence checks
 * require a concept, optionally in one context, to be present, possibly only when another element
 * has a given value, and can require its value to match a regex exactly once. Equation checks
 * parse "left=right" statements whose operands are <...> tokens, look the tokens up in a
 * dictionary built from the instance's items, substitute the values, resolve |...| absolute-value
 * segments and compute each side with DataTable.Compute. Instance must be set before Statement,
 * because the Statement setter reads that dictionary.
 */
using static PRILATO.Common.Utils.Logger;
using PRILATO.Common.XbrlMapping;
using NetOffice.ExcelApi;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using XBRLKernel;
using Item = XBRLKernel.Item;

namespace GarteLix.Addin
{
    internal static class ExtXbrlValidation
    {
        /// <summary>
        /// Existence errors come first in the result, then equation errors; each half adds nothing
        /// when the check has no rules of its kind.
        /// </summary>
        public static List<ExtXbrlErrorBase> VerifyAllExt(this XbrlInstance xbrlInstance, XbrlCheck xbrlCheck)
        {
            List<ExtXbrlErrorBase> _List = new List<ExtXbrlErrorBase>();
            _List.AddRange(VerifyExistence(xbrlInstance, xbrlCheck));
            _List.AddRange(VerifyEquations(xbrlInstance, xbrlCheck));
            return _List;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<ExistenceError> VerifyExistence(this XbrlInstance xbrlInstance, XbrlCheck xbrlCheck)
        {
            if (xbrlCheck == null || xbrlCheck.Existences == null || xbrlCheck.Existences.Count == 0)
                return new List<ExistenceError>();

            // Filtering works on the list returned by CloneFactList rather than on
            // xbrlInstance.Facts directly.
            List<Fact> facts = XbrlUtilities.CloneFactList(xbrlInstance.Facts);
            XbrlUtilities.RemoveEmptyItems(facts);
            XbrlUtilities.RemoveRepeatItems(facts);
            List<Item> items = XbrlUtilities.FetchAllItems(facts);
            List<ExistenceError> result = new List<ExistenceError>();
            foreach (Existence existence in xbrlCheck.Existences)
            {
                List<Item> itemsList = new List<Item>();
                // With no context given, the concept counts as present in any context.
                if (string.IsNullOrEmpty(existence.Context))
                {
                    itemsList = items.FindAll(f => ((Fact)f).Name == existence.Concept);
                }
                else
                {
                    itemsList = items.FindAll(f => ((Fact)f).Name == existence.Concept && f.ContextRefName == existence.Context);
                }

                if (itemsList.Count == 0)
                {
                    // Without a condition element a missing concept is always an error; with one,
                    // it is an error only when the first item of that name exists and its value
                    // equals Condition.Value as a string, so an absent condition element yields no
                    // error.
                    if (existence.Condition == null || string.IsNullOrEmpty(existence.Condition.Element))
                        result.Add(new ExistenceError { Existence = existence });
                    else
                    {
                        Item conditionItem = items.FirstOrDefault(f => ((Fact)f).Name == existence.Condition.Element);
                        if (conditionItem != null && conditionItem.Value == existence.Condition.Value)
                            result.Add(new ExistenceError { Existence = existence });
                    }
                    // A concept that is not present is never tested against the regex.
                    continue;
                }

                if (string.IsNullOrEmpty(existence.Regex))
                    continue;

                foreach (Item item in itemsList)
                {
                    try
                    {
                        // Exactly one match is required: for the pattern \d+, "12-34" gives two
                        // matches and "" gives none, and both are errors. The break keeps it to
                        // one error per existence rule.
                        MatchCollection matches = new Regex(existence.Regex).Matches(item.Value);
                        if (matches.Count != 1)
                        {
                            result.Add(new ExistenceError { Existence = existence });
                            break;
                        }
                    }
                    catch(Exception e)
                    {
                        // An invalid pattern adds no error; it is logged, and logged again for
                        // each remaining item.
                        LogHelper.LogErrMsg(existence.Concept + " unexcepted regex: " + existence.Regex, e);
                    }
                }
            }
            return result;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static List<EquationError> VerifyEquations(this XbrlInstance xbrlInstance, XbrlCheck xbrlCheck)
        {
            if (xbrlCheck == null || xbrlCheck.Expressions == null || xbrlCheck.Expressions.Count == 0)
                return new List<EquationError>();

            List<EquationError> errors = new List<EquationError>();
            // One Equation serves every expression, so the fact dictionary is built once and only
            // Statement is reassigned.
            Equation equation = new Equation(xbrlInstance);
            foreach (Expression expression in xbrlCheck.Expressions)
            {
                equation.Statement = expression.Element;
                try
                {
                    // IsEqual resets IsEffective to true and the evaluation may clear it, so a
                    // mismatch is reported only when the left side resolved at least one token,
                    // every right-side token resolved and both computations succeeded.
                    if (!equation.IsEqual() && equation.IsEffective)
                    {
                        // A separate Equation is stored because the shared one is overwritten on
                        // the next pass; building it rebuilds the dictionary from the instance.
                        Equation efect = new Equation(xbrlInstance, expression.Element);
                        errors.Add(new EquationError { Equation = efect });
                    }
                    
                }
                catch { }
            }
            return errors;
        }
    }

    #region ExtXbrlErrorMsg 类

    public class ExtXbrlErrorBase : XbrlErrorBase
    {
    }

    public class ExistenceError : ExtXbrlErrorBase
    {
        public Existence Existence { get; set; }
    }

    public class EquationError : ExtXbrlErrorBase
    {
        public Equation Equation { get; set; }
    }
    #endregion

    public class Equation
    {
        private string thisStatement = "";
        private string thisLeftStr;
        private string thisRightStr;
        private bool thisIsValid;
        /// <summary>
        /// Decimals of the item chosen in the Statement setter, passed to Round; it keeps its
        /// earlier value when a later statement picks no item.
        /// </summary>
        private int thisDimention = 0;
        private bool thisIsEffective;
        private Dictionary<string, Item> thisFactValueDic = new Dictionary<string, Item>();
        /// <summary>
        /// True when the right side is a single token and supplied the decimals, false when the
        /// whole left side did.
        /// </summary>
        private bool thisMainEx;
        private XbrlInstance thisInstance;
        private static Regex regex;

        /// <summary>
        /// With this constructor the dictionary stays empty, so any non-empty Statement fails its
        /// item lookup and becomes invalid.
        /// </summary>
        public Equation(){}

        public Equation(XbrlInstance instance, string statement = "")
        {
            // Instance is set first so that the Statement setter's lookups see the filled
            // dictionary.
            Instance = instance;
            Statement = statement;
        }


        public string Statement
        {
            get
            {
                return thisStatement;
            }
            set
            {
                // A fixed literal substring is removed from the statement before parsing; a null
                // value throws here because Replace is called on it.
                thisStatement = value.Replace("https://www.examplesite.com/ExamplePathFragment?x=x1comma;y=yyperiod#hash","");
                if (string.IsNullOrEmpty(thisStatement))
                {
                    thisIsValid = false;
                    thisLeftStr = "";
                    thisRightStr = "";
                }
                else
                {
                    thisIsValid = true;
                    // More than one "=" clears the flag, and it stays cleared even if the split
                    // below yields two parts, because later steps only ever clear it.
                    if (Regex.Matches(thisStatement, "=").Count != 1)
                        thisIsValid = false;
                    // RemoveEmptyEntries drops blank sides, so "=<X_c>" yields one part and is
                    // invalid.
                    string[] sArry = thisStatement.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                    if (sArry.Length != 2)
                    {
                        thisIsValid = false;
                        thisLeftStr = "";
                        thisRightStr = "";
                    }
                    else
                    {
                        thisLeftStr = sArry[0];
                        thisRightStr = sArry[1];
                        // Each side is trial-computed with every token replaced by 1.
                        if (!IsExpresstionValid(thisLeftStr) || !IsExpresstionValid(thisRightStr))
                        {
                            thisIsValid = false;
                        }
                        else
                        {
                            // In "<A_c>+<B_c>=<T_c>" the right side is exactly one token, so <T_c>
                            // supplies the decimals. Otherwise the entire left text must itself be
                            // a key, as in "<T_c>=<A_c>+<B_c>".
                            MatchCollection rightMatches = regex.Matches(thisRightStr);
                            if (rightMatches.Count == 1 && thisRightStr == rightMatches[0].Value)
                            {
                                Item item;
                                if (thisFactValueDic.TryGetValue(thisRightStr, out item))
                                {
                                    thisDimention = item.Decimals;
                                    thisMainEx = true;
                                }
                                else
                                    thisIsValid = false;
                            }
                            else
                            {
                                Item item;
                                if (thisFactValueDic.TryGetValue(thisLeftStr, out item))
                                {
                                    thisDimention = item.Decimals;
                                    thisMainEx = false;
                                }
                                else
                                {
                                    thisIsValid = false;
                                }
                            }
                            // This is set even when the lookup above failed and cleared IsValid.
                            thisIsEffective = true;
                        }
                    }
                }
            }
        }

        public string LeftStr
        {
            get
            {
                return thisLeftStr;
            }
            set
            {
                thisLeftStr = value;
            }
        }

        public string RightStr
        {
            get
            {
                return thisRightStr;
            }
            set
            {
                thisRightStr = value;
            }
        }

        public bool MainEx
        {
            get
            {
                return thisMainEx;
            }
            set
            {
                thisMainEx = value;
            }
        }

        public XbrlInstance Instance
        {
            set
            {
                thisInstance = value;
                // The dictionary is replaced, not merged. Keys are "<Name_ContextRefName>", and the
                // first item wins on duplicate keys.
                thisFactValueDic = new Dictionary<string, Item>();
                List<Fact> facts = XbrlUtilities.CloneFactList(value.Facts);
                XbrlUtilities.RemoveEmptyItems(facts);
                XbrlUtilities.RemoveRepeatItems(facts);
                foreach (Fact fact in facts)
                {
                    if (fact is Item)
                    {
                        Item item = (Item)fact;
                        string key = string.Format("<{0}_{1}>", item.Name, item.ContextRefName);
                        if (!thisFactValueDic.ContainsKey(key))
                            thisFactValueDic.Add(key, item);
                    }
                    else if (fact is XBRLKernel.Tuple)
                    {
                        // An exception partway through a tuple keeps the items already added and
                        // skips the rest of it; only direct children of a tuple are read, not
                        // tuples nested inside it.
                        try
                        {
                            XBRLKernel.Tuple tuple = (XBRLKernel.Tuple)fact;
                            foreach (Fact _fact in tuple.Facts)
                            {
                                if (_fact is Item)
                                {
                                    Item item = (Item)_fact;
                                    string key = string.Format("<{0}_{1}>", item.Name, item.ContextRefName);
                                    if (!thisFactValueDic.ContainsKey(key))
                                        thisFactValueDic.Add(key, item);
                                }
                            }
                        }
                        catch { }
                    }
                }
            }
        }
        
        public bool IsValid
        {
            get
            {
                return thisIsValid;
            }
            set
            {
                thisIsValid = value;
            }
        }

        public bool IsEffective
        {
            get
            {
                return thisIsEffective;
            }
            set
            {
                thisIsEffective = value;
            }
        }

        public Dictionary<string, Item> FactValueDic
        {
            get
            {
                return thisFactValueDic;
            }
            set
            {
                thisFactValueDic = value;
            }
        }

        public double LeftValue()
        {
            string leftStr = thisLeftStr;
            int count = 0;
            foreach (Match m in regex.Matches(thisLeftStr))
            {
                count++;
                string value = m.Value;
                Item item;
                string tmpVal = null;
                if (thisFactValueDic.TryGetValue(value, out item))
                {
                    tmpVal = item.Value;
                    try
                    {
                        tmpVal = Convert.ToDouble(tmpVal).ToString();
                    }
                    catch { }
                    // Replace substitutes every occurrence at once, so a token that appears twice
                    // is already gone when its second match is processed.
                    leftStr = leftStr.Replace(value, tmpVal);
                }
                else
                {
                    // An unresolved token stays in the text unchanged, and only the count is
                    // adjusted.
                    count--;
                    leftStr = leftStr.Replace(m.Value, value);
                }
            }
            // The left side stops being effective only when no token resolved at all, for example
            // when it has no tokens.
            if (count == 0)
                thisIsEffective = false;
            return GetExpresstionResult(leftStr, true);
        }

        public double RightValue()
        {
            string rightStr = thisRightStr;
            // Unlike the left side, any single unresolved token on the right clears IsEffective.
            foreach (Match m in regex.Matches(thisRightStr))
            {
                string value = m.Value;
                Item item;
                string tmpVal = null;
                if (thisFactValueDic.TryGetValue(value, out item))
                {
                    tmpVal = item.Value;
                    try
                    {
                        tmpVal = Convert.ToDouble(tmpVal).ToString();
                    }
                    catch { }
                    rightStr = rightStr.Replace(value, tmpVal);
                }
                else
                    thisIsEffective = false;
            }
            return GetExpresstionResult(rightStr, true);
        }

        public int GetDimention()
        {
            return thisDimention;
        }

        public bool IsEqual()
        {
            thisIsEffective = true;
            // The left side is evaluated before the right and both always run; the two rounded
            // doubles are compared for exact equality.
            return LeftValue() == RightValue();
        }

        private double GetExpresstionResult(string expresstion, bool parent = true)
        {
            // Pairs of '|' mark absolute values. For "2*|3-5|" the parts are "2*", "3-5" and "",
            // so "3-5" is computed as -2, made 2, and the text becomes "2*2", which gives 4. An
            // odd number of bars yields an even part count, which returns NaN.
            string[] stringSplit = expresstion.Split(new char[] { '|' }, StringSplitOptions.None);
            if (stringSplit.Length != 1)
            {
                if (stringSplit.Length % 2 != 1)
                {
                    thisIsEffective = false;
                    return double.NaN;
                }
                int index = 1;
                string text = "";
                text += stringSplit[index++];
                // Parts are joined until '(' and ')' counts match, so "|(1-|2-5|)|" takes "(1-",
                // "2-5" and ")" together as one segment and handles the inner bars in the
                // recursive call.
                while (text.Replace("(", "").Length != text.Replace(")", "").Length)
                {
                    if (index >= stringSplit.Length)
                    {
                        thisIsEffective = false;
                        return double.NaN;
                    }
                    text = text + "|" + stringSplit[index++];
                }
                // The inner segment is requested with parent false, which skips rounding only when
                // it contains no further bars.
                double num5 = Math.Abs(GetExpresstionResult(text, false));
                text = "|" + text + "|";
                string expresstion2 = expresstion.Replace(text, num5.ToString());
                return GetExpresstionResult(expresstion2, true);
            }

            DataTable dataTable = new DataTable();
            // This fixed value is returned when Compute or parsing fails; callers learn of the
            // failure only through IsEffective.
            double rtn = -19920104.19960208;
            try
            {
                // Only top-level results are rounded to thisDimention.
                string val = dataTable.Compute(expresstion, "").ToString();
                if (parent)
                    rtn = Round(double.Parse(val), thisDimention);
                else
                    rtn = double.Parse(val);
            }
            catch
            {
                thisIsEffective = false;
            }

            return rtn;
        }

        private double Round(double value, int decimals)
        {
            try
            {
                // Math.Round rounds midpoints to even by default, so 2.5 becomes 2; decimals above
                // 15 make it throw, and the catch then returns the value unrounded.
                if (decimals >= 0)
                    return Math.Round(value, decimals);

                // For negative decimals it rounds to a power of ten: 12345 with -3 gives div 1000,
                // 12.345 rounds to 12, and the result is 12000.
                double div = Math.Pow(10, 0 - decimals);
                double tm = value / div;
                double tmp = Math.Round(tm) * div;

                return Math.Round(tmp);
            }
            catch (Exception)
            {
                return value;
            }
        }

        private bool IsExpresstionValid(string expression)
        {
            // Tokens become 1, so "<A_c>-<B_c>" is tried as "1-1"; an exception escaping the trial
            // means invalid.
            string fromStr = regex.Replace(expression, "1");
            try
            {
                double tmp = GetExpresstionResult(fromStr, true);
            }
            catch (Exception)
            {
                return false;
            }

            return true;
        }


        static Equation()
        {
            // A token runs from '<' to the next '>', so a token's contents cannot include '>'.
            regex = new Regex(@"\<[^\>]*\>");
        }
    }
}
