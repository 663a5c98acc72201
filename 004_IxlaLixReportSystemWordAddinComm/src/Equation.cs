/*
 * Checks whether an arithmetic equation over XBRL facts holds, for example
 * "[A];[c1]=[B];[c1]+[C];[c1]". Setting Instance indexes every item, top-level or directly inside
 * a tuple, under the key "[Name];[ContextRefName]". Setting Statement afterwards splits at the
 * single '=', checks both sides' syntax, and picks the main item, whose Decimals sets the rounding
 * precision. IsEqual substitutes fact values into each side, evaluates them with DataTable.Compute
 * (handling |...| absolute values by recursion), rounds, and compares the results. Instance must
 * be set before Statement; the two-argument constructor does this in that order.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Text.RegularExpressions;
using XBRLKernel;
using Tuple = XBRLKernel.Tuple;


namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class Equation
    {
        #region 成员变量
        /// <summary>
        /// 公式字符串
        /// </summary>
        string thisStatement = "";

        /// <summary>
        /// 等号左边的公式
        /// </summary>
        string thisLeftStr;

        /// <summary>
        /// 等号右边的公式
        /// </summary>
        string thisRightStr;

        /// <summary>
        /// 公式是否合法
        /// </summary>
        bool thisIsValid;

        /// <summary>
        /// 计算公式结果的精确度
        /// </summary>
        int thisDimention = 0;

        /// <summary>
        /// 公式是否有效（公式里的变量是否累计完整）
        /// </summary>
        bool thisIsEffective;

        /// <summary>
        /// 事实([名称];[上下文])的Dictionary
        /// </summary>
        Dictionary<string, Item> thisFactValueDic = new Dictionary<string, Item>();

        /// <summary>
        /// 主科目是否在公式右端
        /// </summary>
        bool thisMainEx;

        /// <summary>
        /// 报表实例
        /// </summary>
        XbrlInstance thisInstance;

        /// <summary>
        /// 公式里的变量名称规则
        /// </summary>
        static Regex regex = new Regex(@"\[([^\[\]\s]+)\];\[(c\d+)\]");
        #endregion

        #region 构造函数
        public Equation()
        {
        }

        public Equation(XbrlInstance instance, string statement = "")
        {
            Instance = instance;
            Statement = statement;
        }
        #endregion

        #region 属性
        /// <summary>
        /// 公式字符串
        /// </summary>
        public string Statement
        {
            // Spaces are stripped first, so "[A];[c1] = 5" and "[A];[c1]=5" are treated the same.
            set
            {
                //首先对公式字符串的空格进行过滤
                thisStatement = value.Replace(" ", "");

                //是否为空字符
                if (string.IsNullOrEmpty(thisStatement))
                {
                    thisIsValid = false;
                    thisLeftStr = "";
                    thisRightStr = "";
                    return;
                }

                // Validity starts true, and the checks below can only set it to false.
                thisIsValid = true;
                //是否有且只有1个等号
                if (Regex.Matches(thisStatement, @"\=").Count != 1)
                {
                    // The count check does not return. When the split still yields two parts, for
                    // example "a==b" giving "a" and "b" once empty entries are dropped, LeftStr
                    // and RightStr are filled but the statement stays invalid.
                    thisIsValid = false;
                }

                //分解出左右两个表达式
                string[] expressions = thisStatement.Split(new char[] { '=' }, StringSplitOptions.RemoveEmptyEntries);
                // "a=" or "=b" yields a single part and leaves both sides empty.
                if (expressions.Length != 2)
                {
                    thisIsValid = false;
                    thisLeftStr = "";
                    thisRightStr = "";
                    return;
                }
               
                thisLeftStr = expressions[0];
                thisRightStr = expressions[1];

                //等号左右两边的表达式是否合法
                if (IsExpresstionValid(thisLeftStr) == false || IsExpresstionValid(thisRightStr) == false)
                {
                    thisIsValid = false;
                    return;
                }

                //右端变量只有1个且为主科目时主科目在右端
                MatchCollection allMatches = regex.Matches(thisRightStr);
                // If the right side is exactly one variable, as in "[A];[c1]+[B];[c1]=[T];[c1]",
                // that variable is the main item. Otherwise the whole left side must be a known
                // key, so "[A];[c1]+1=[B];[c1]+1" is invalid. The lookup uses FactValueDic, which
                // is why Instance must be set first.
                if (allMatches.Count == 1 && thisRightStr == allMatches[0].Value)
                {
                    Item tempItem;
                    if (thisFactValueDic.TryGetValue(thisRightStr, out tempItem))
                    {
                        // The main item's Decimals becomes the precision to which both sides are
                        // rounded.
                        thisDimention = tempItem.Decimals;
                        thisMainEx = true; 
                    }
                    else
                    {
                        thisIsValid = false;
                    }
                }
                else
                {
                    Item tempItem;
                    if (thisFactValueDic.TryGetValue(thisLeftStr, out tempItem))
                    {
                        thisDimention = tempItem.Decimals;
                        thisMainEx = false;
                    }
                    else
                    {
                        thisIsValid = false;
                    }
                }

                // Set to true even when the main item was missing; only the early returns above
                // skip this.
                thisIsEffective = true;
            }
            get
            {
                return thisStatement;
            }
        }

        /// <summary>
        /// 等号左边的公式
        /// </summary>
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

        /// <summary>
        /// 等号右边的公式
        /// </summary>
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

        /// <summary>
        /// 主科目是否在公式右端
        /// </summary>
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

        /// <summary>
        /// 报表实例
        /// </summary>
        public XbrlInstance Instance
        {
            set
            {
                // The index is rebuilt from scratch. For a duplicate key the first fact is kept,
                // and only items directly inside a tuple are indexed, not deeper levels. An
                // exception while walking a tuple is swallowed, and that tuple's remaining items
                // are skipped.
                thisInstance = value;

                thisFactValueDic = new Dictionary<string, Item>();
                foreach (Fact fact in value.Facts)
                {
                    if (fact is Item)
                    {
                        Item item = fact as Item;
                        string key = string.Format(@"[{0}];[{1}]", item.Name, item.ContextRefName);
                        if (thisFactValueDic.ContainsKey(key) == false)
                        {
                            thisFactValueDic.Add(key, item);
                        }
                    }
                    else if (fact is Tuple)
                    {
                        try
                        {
                            foreach (Fact subFact in ((Tuple)fact).Facts)
                            {
                                if (subFact is Item)
                                {
                                    Item item = subFact as Item;
                                    string key = string.Format(@"[{0}];[{1}]", item.Name, item.ContextRefName);
                                    if (thisFactValueDic.ContainsKey(key) == false)
                                    {
                                        thisFactValueDic.Add(key, item);
                                    }
                                }
                            }
                        }
                        catch
                        { }
                    }

                }
            }
        }

        /// <summary>
        /// 公式是否合法
        /// </summary>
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

        /// <summary>
        /// 公式是否有效（公式里的变量是否累计完整）
        /// </summary>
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

        /// <summary>
        /// 事实([名称];[上下文])的Dictionary
        /// </summary>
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
        #endregion

        #region 公有方法
        /// <summary>
        /// 求公式左端简单表达式的值
        /// </summary>
        /// <returns></returns>
        public double LeftValue()
        {
            string expresstion = thisLeftStr;
            MatchCollection allMatches = regex.Matches(expresstion);
            int eleCount = 0;
            foreach (Match match in allMatches)
            {
                eleCount++;
                string key = match.Value;
                Item bigItem;
                string replaceStr = null;
                if (thisFactValueDic.TryGetValue(key, out bigItem))
                {
                    replaceStr = bigItem.Value;
                    try
                    {
                        replaceStr = Convert.ToDouble(replaceStr).ToString();
                    }
                    catch { }
                    expresstion = expresstion.Replace(key, replaceStr);
                }
                else
                {
                    // A missing variable becomes 0 and is not counted. Example:
                    // "[A];[c1]+[B];[c1]" with A=5 and B missing becomes "5+0" with eleCount 1 and
                    // stays effective. If every variable is missing, the side is marked
                    // ineffective.
                    eleCount--;
                    expresstion = expresstion.Replace(match.Value,"0");
                }
            }

            if (eleCount == 0)
            {
                thisIsEffective = false;
            }

            return GetExpresstionResult(expresstion, true);
        }

        /// <summary>
        /// 求公式右端简单表达式的值
        /// </summary>
        /// <returns></returns>
        public double RightValue()
        {
            string expresstion = thisRightStr;
            // Unlike the left side, a missing variable stays in the text as written and
            // immediately marks the result ineffective.
            MatchCollection allMatches = regex.Matches(thisRightStr);
            foreach (Match match in allMatches)
            {
                string key = match.Value;
                Item bigItem;
                string replaceStr = null;
                if (thisFactValueDic.TryGetValue(key, out bigItem))
                {
                    replaceStr = bigItem.Value;
                    try
                    {
                        replaceStr = Convert.ToDouble(replaceStr).ToString();
                    }
                    catch { }
                    expresstion = expresstion.Replace(key, replaceStr);
                }
                else
                {
                    thisIsEffective = false;
                }
            }

            return GetExpresstionResult(expresstion, true);
        }

        /// <summary>
        /// 获取计算精度
        /// </summary>
        /// <returns></returns>
        public int GetDimention()
        {
            return thisDimention;
        }

        /// <summary>
        /// 公式是否成立
        /// </summary>
        /// <returns></returns>
        public bool IsEqual()
        {
            // Resetting here keeps a failure from an earlier evaluation from carrying over.
            // Callers should read IsEffective after this call, since false can come from an
            // unevaluable side. The left side is evaluated first, and both results are rounded to
            // GetDimention() before the exact == comparison.
            thisIsEffective = true;

            return (LeftValue() == RightValue());
        }


        #endregion

        #region 私有方法

        /// <summary>
        /// 计算表达式的结果
        /// </summary>
        /// <param name="expresstion">表达式</param>
        /// <param name="parent">是否为该公式左右表达式中的一个(主方法调用)</param>
        /// <returns></returns>
        private double GetExpresstionResult(string expresstion, bool parent = true)
        {
            //对表达式以绝对值符号进行分割
            string[] eles = expresstion.Split(new char[] { '|' });

            //没有绝对值符号，直接调用System.DataTable.Compute()求公式结果
            if (eles.Length == 1)
            {
                DataTable dt = new DataTable();
                // If Compute fails, this fixed value is returned and the equation is marked
                // ineffective, so a result means something only while IsEffective is true.
                double value = -1.992010419960208e+07;
                try
                {
                    string tmpResult = dt.Compute(expresstion, "").ToString();
                    // Only top-level results are rounded. The content of |...| stays unrounded
                    // until the enclosing expression is evaluated.
                    if (parent)
                    {
                        value = Round(double.Parse(tmpResult), thisDimention);
                    }
                    else
                    {
                        value = double.Parse(tmpResult);
                    }
                }
                catch { 
                    thisIsEffective = false;
                }

                return value;
            }
            else //有绝对值符号
            {
                //绝对值符号的数量只能是偶数
                if (eles.Length % 2 != 1)
                {
                    // n bars split into n+1 parts, so an even part count means an unpaired bar;
                    // for example "|2-5" gives two parts.
                    thisIsEffective = false;
                    return double.NaN;
                }

                //提取绝对值符号对里的一个完整表达式
                string subExpresstion = "";
                // Starts after the first bar and rejoins parts with '|' until the counts of '('
                // and ')' match, so a bar inside parentheses is not taken as the closing one.
                // Example: "|2-5|+1" splits into "", "2-5" and "+1". "2-5" is already balanced and
                // evaluates to -3, its absolute value 3 replaces "|2-5|", and "3+1" gives 4.
                int index = 1;
                subExpresstion += eles[index++];
                while (subExpresstion.Replace("(", "").Length != subExpresstion.Replace(")", "").Length)
                {
                    // Running out of parts means the parentheses never balance, so NaN is
                    // returned.
                    if (index >= eles.Length)
                    {
                        thisIsEffective = false;
                        return double.NaN;
                    }

                    subExpresstion += "|" + eles[index++];
                }

                //求绝对值符号对里的完整表达式的值
                double subValue = Math.Abs(GetExpresstionResult(subExpresstion, false));
                // The bars are added back so Replace removes them together with their content;
                // every identical |...| is replaced at once.
                subExpresstion = '|' + subExpresstion + '|';

                //将绝对值符号替换成表达式值
                string newExpresstion = expresstion.Replace(subExpresstion, subValue.ToString());

                //求减掉绝对值符号后表达式的值
                return GetExpresstionResult(newExpresstion, true);
            }
        }

        /// <summary>
        /// 根据精度对数值进行取整计算
        /// </summary>
        /// <param name="value">需要计算的数值</param>
        /// <param name="decimals">计算精度</param>
        /// <returns></returns>
        private double Round(double value, int decimals)
        {
            double result;

            try
            {
                // Math.Round with non-negative decimals rounds halves to even. Values above 15
                // make it throw, and the catch returns the value unrounded.
                if (decimals >= 0)
                {
                    result = Math.Round(value, decimals);
                }
                else
                {
                    // Negative decimals round to tens, hundreds and so on. For 12345 with -2, step
                    // is 100, 123.45 rounds to 123, and 123 × 100 gives 12300. The outer
                    // Math.Round removes floating-point residue from the multiplication.
                    double step = Math.Pow(10.0, 0 - decimals);
                    double result1 = Math.Round(value / step);
                    result = Math.Round(result1 * step);
                }
            }
            catch (Exception)
            {
                result = value;
            }
            return result;
        }

        /// <summary>
        /// 表达式是否合法(只要有一个变量所对应的值找不到，都不合法)
        /// </summary>
        /// <param name="expression"></param>
        /// <returns></returns>
        private bool IsExpresstionValid(string expression)
        {
            // Variables are replaced by the number 1 so only the operator and parenthesis structure is
            // evaluated.
            string tmpExpresstion = regex.Replace(expression, @"1");
            // Only syntax is checked here, since every variable is replaced by 1 and no values are
            // looked up. The current IsEffective is saved and restored so the check leaves state
            // unchanged; the result is whether evaluation stayed effective. Example: "[A];[c1]+*2"
            // becomes "1+*2", Compute fails, and false is returned.
            bool wasEffective = thisIsEffective;
            thisIsEffective = true;
            try
            {
                GetExpresstionResult(tmpExpresstion, true);
            }
            catch (Exception)
            {
                thisIsEffective = wasEffective;
                return false;
            }

            bool computed = thisIsEffective;
            thisIsEffective = wasEffective;
            return computed;
        }
        #endregion
    }
}
