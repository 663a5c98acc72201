/*
 * Checks an XBRL instance against a set of existence rules and reports the rules it fails. For
 * each rule, GetUnAssignedItem collects top-level facts with the required element name, and with
 * the required context if the rule gives one. A rule with no matching fact fails unless its
 * condition points at an item whose value differs or is absent. A rule with matching facts fails
 * when any fact's value does not contain exactly one match of its regular expression. Each failed
 * rule is returned wrapped in an UnassignedItem, while the GetFacts pair searches recursively
 * through tuples for items with a given name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text.RegularExpressions;
using XBRLKernel;
using Tuple = XBRLKernel.Tuple;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class XbrlChecker
    {
        /// <summary>
        /// 获取未归属的项目
        /// </summary>
        public static List<UnassignedItem> GetUnAssignedItem(XbrlCheck xbrlCheck, XbrlInstance xbrlInstance)
        {
            // Null, rather than an empty list, signals that there were no rules to check.
            if (xbrlCheck == null || xbrlCheck.Existences == null || xbrlCheck.Existences.Count == 0)
            {
                return null;
            }

            List<UnassignedItem> unAssignedItems = new List<UnassignedItem>();

            foreach (Existence existence in xbrlCheck.Existences)
            {
                List<Fact> facts = new List<Fact>();

                if (string.IsNullOrEmpty(existence.Context))
                {
                    // Only the instance's top-level Facts are searched, so items nested inside
                    // tuples are not found here.
                    facts = xbrlInstance.Facts.FindAll(f => f.Name == existence.Element);
                }
                else
                {
                    facts = xbrlInstance.Facts.FindAll(f => f.Name == existence.Element && f is Item && ((Item)f).ContextRefName == existence.Context);
                }

                if (facts.Count == 0)
                {
                    // A rule with a condition fails only when the first item named by the
                    // condition exists and its value equals the condition value; if that item is
                    // absent, the missing fact is not reported.
                    if (existence.Condition == null || string.IsNullOrEmpty(existence.Condition.Element))
                    {
                        unAssignedItems.Add(new UnassignedItem() { Existence = existence });
                    }
                    else
                    {
                        Fact fact = xbrlInstance.Facts.FirstOrDefault(f => f.Name == existence.Condition.Element && f is Item);
                        if (fact != null && ((Item)fact).Value == existence.Condition.Value)
                        {
                            unAssignedItems.Add(new UnassignedItem() { Existence = existence });
                        }
                    }
                }
                else
                {
                    if (!string.IsNullOrEmpty(existence.Regex))
                    {
                        foreach (Fact fact in facts)
                        {
                            try
                            {
                                MatchCollection matches = new Regex(existence.Regex).Matches(((Item)fact).Value);
                                // Zero matches or more than one both fail the rule; the rule is
                                // added once and the remaining facts are skipped.
                                if (matches.Count != 1)
                                {
                                    unAssignedItems.Add(new UnassignedItem() { Existence = existence });
                                    break;
                                }
                            }
                            catch (Exception ex)
                            {
                                LogHelperLocator.LogHelper.LogErrMsg(existence.Element + " 必须匹配如下正则表达式： " + existence.Regex, ex);
                            }
                        }
                    }
                }
            }

            return unAssignedItems;
        }

        private static List<Fact> GetFacts(XbrlInstance xbrlInstance, string elementName)
        {
            List<Fact> facts = new List<Fact>();
            foreach (Fact item in xbrlInstance.Facts)
            {
                if (item is Tuple)
                {
                    // Tuples are descended into but not added themselves; only Items with the
                    // given name are collected.
                    GetFacts(item as Tuple, elementName, facts);
                }
                else if (item is Item && item.Name == elementName)
                {
                    facts.Add(item);
                }
            }
            return facts;
        }

        private static void GetFacts(Tuple tuple, string elementName, List<Fact> facts)
        {
            foreach (Fact item in tuple.Facts)
            {
                if (item is Tuple)
                {
                    GetFacts(item as Tuple, elementName, facts);
                }
                else if (item is Item && item.Name == elementName)
                {
                    facts.Add(item);
                }
            }
        }
    }

    /// <summary>
    /// 未归属的项目
    /// </summary>
    public class UnassignedItem
    {
        /// <summary>
        /// The existence rule that the instance failed.
        /// </summary>
        public Existence Existence { get; set; }
    }
}
