/*
 * Checks an XBRL instance against structural rules and against its taxonomy, and collects the
 * failures as error or result objects in lists. VerifyAll runs the context, unit, per-item,
 * tuple-sequence and calculation checks in a fixed order and concatenates their lists.
 * VerifyAssertions handles the linkbase's existence and value assertions separately. For those,
 * each assertion test is rewritten into an XPath 2.0 expression over the instance serialized to
 * XML and evaluated with Wmhelp.XPath2. Value assertions first bind each fact variable to groups
 * of items, then pair a driving group with matching groups of the other variables by period,
 * scenario and context, and substitute values or node paths for every $variable before evaluating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Globalization;
using System.Xml;
using System.Xml.XPath;
using System.Text.RegularExpressions;
using Wmhelp.XPath2;

namespace XBRLKernel
{
    /// <summary>
    /// Extension methods on XbrlInstance. Each public Verify method builds a new list and returns
    /// it, and the list is empty when no rule fails.
    /// </summary>
    public static class XbrlInstanceValidation
    {
        /// <summary>
        /// 全部验证
        /// </summary>
        /// <param name="xbrlInstance"></param>
        /// <returns></returns>
        public static List<XbrlErrorBase> VerifyAll(this XbrlInstance xbrlInstance)
        {
            // Results come grouped by check in this order: context definitions, unreferenced
            // contexts, unreferenced units, per-item checks, tuple order, summations. Assertion
            // results are not part of this list and come only from VerifyAssertions.
            var list = new List<XbrlErrorBase>();
            list.AddRange(VerifyContextDefs(xbrlInstance));
            list.AddRange(VerifyUnreferencedContexts(xbrlInstance));
            list.AddRange(VerifyUnreferencedUnits(xbrlInstance));
            list.AddRange(VerifyItems(xbrlInstance));
            list.AddRange(VerifyItemSequence(xbrlInstance));
            list.AddRange(VerifySummations(xbrlInstance));
            return list;
        }

        /// <summary>
        /// 验证上下文定义
        /// </summary>
        /// <param name="xbrlInstance"></param>
        /// <returns></returns>
        public static List<ContextDefinitionError> VerifyContextDefs(this XbrlInstance xbrlInstance)
        {
            // A null Contexts collection yields an empty list. One context can add several errors,
            // for example a missing id together with a missing scheme and an empty identifier
            // value.
            var result = new List<ContextDefinitionError>();
            if (xbrlInstance.Contexts != null)
            {
                foreach (var item in xbrlInstance.Contexts)
                {
                    if (string.IsNullOrEmpty(item.Id))
                    {
                        var ex = new ContextDefinitionError() { Context = item, ErrorMessage = "context元素须包含id属性" };
                        result.Add(ex);
                    }

                    if (item.Entity == null)
                    {
                        var ex = new ContextDefinitionError() { Context = item, ErrorMessage = "context元素下必须包含entity元素" };
                        result.Add(ex);
                        // Skipping the rest is required because the checks below dereference
                        // Entity and Identifier. A context without an entity therefore reports at
                        // most the id error and this one.
                        continue;
                    }
                    if (item.Entity.Identifier == null)
                    {
                        var ex = new ContextDefinitionError() { Context = item, ErrorMessage = "entity元素下必须包含identifier元素" };
                        result.Add(ex);
                        continue;
                    }
                    // The scheme and value checks do not skip each other, so an identifier that
                    // lacks both produces two errors.
                    if (string.IsNullOrEmpty(item.Entity.Identifier.Scheme))
                    {
                        var ex = new ContextDefinitionError() { Context = item, ErrorMessage = "identifier元素必须包含scheme属性" };
                        result.Add(ex);
                    }
                    if (string.IsNullOrEmpty(item.Entity.Identifier.Value))
                    {
                        var ex = new ContextDefinitionError() { Context = item, ErrorMessage = "identifier元素必须包含内容" };
                        result.Add(ex);
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// 验证未被引用的上下文
        /// </summary>
        /// <param name="xbrlInstance"></param>
        /// <returns></returns>
        public static List<ContextDefinitionWithNoReferenceError> VerifyUnreferencedContexts(this XbrlInstance xbrlInstance)
        {
            var result = new List<ContextDefinitionWithNoReferenceError>();
            // Matching is by the string ContextRefName against the context Id. An item that names
            // an undefined context counts toward no defined context. Because two null strings
            // compare equal, a context without an id counts as referenced by any item that has no
            // context name.
            var items = xbrlInstance.FetchAllItems();
            foreach (var item in xbrlInstance.Contexts)
            {
                if (!items.Any(i => i.ContextRefName == item.Id))
                {
                    var ex = new ContextDefinitionWithNoReferenceError() { Context = item, ErrorMessage = string.Format("id为{0}的上下文未被引用", item.Id) };
                    result.Add(ex);
                }
            }
            return result;
        }

        /// <summary>
        /// 验证未被引用的单位
        /// </summary>
        /// <param name="xbrlInstance"></param>
        /// <returns></returns>
        public static List<UnitDefinitionWithNoReferenceError> VerifyUnreferencedUnits(this XbrlInstance xbrlInstance)
        {
            var result = new List<UnitDefinitionWithNoReferenceError>();
            var items = xbrlInstance.FetchAllItems();
            foreach (var item in xbrlInstance.Units)
            {
                // Matching uses the resolved UnitRef object's Id, not UnitRefName. An item whose
                // unit name did not resolve to a unit therefore references no unit here.
                if (!items.Any(i => i.UnitRef != null && i.UnitRef.Id == item.Id))
                {
                    var ex = new UnitDefinitionWithNoReferenceError() { Unit = item, ErrorMessage = string.Format("id为{0}的单位未被引用", item.Id) };
                    result.Add(ex);
                }
            }
            return result;
        }

        /// <summary>
        /// 验证具体内容
        /// </summary>
        /// <param name="xbrlInstance"></param>
        /// <returns></returns>
        public static List<XbrlErrorBase> VerifyItems(this XbrlInstance xbrlInstance)
        {
            // Every item goes through five independent checks. Each check returns null or one
            // error, so one item adds between zero and five errors, always in this order.
            var result = new List<XbrlErrorBase>();
            var allItems = xbrlInstance.FetchAllItems();
            foreach (var item in allItems)
            {
                var er1 = VerifyContextRef(xbrlInstance, item);
                if (er1 != null) result.Add(er1);

                var er2 = VerifyUnitRef(xbrlInstance, item);
                if (er2 != null) result.Add(er2);

                var er3 = VerifyPrecisionOrDecimals(item);
                if (er3 != null) result.Add(er3);

                var er4 = VerifyItemValue(item);
                if (er4 != null) result.Add(er4);

                var er5 = VerifyAbstractEle(item);
                if (er5 != null) result.Add(er5);
            }
            return result;
        }

        private static ContextReferenceError VerifyContextRef(XbrlInstance xbrlInstance, Item item)
        {
            // A null ContextRef means the reference did not resolve. The two messages separate an
            // item with no context name from an item whose name points at no defined context.
            if (item.ContextRef == null)
            {
                if (string.IsNullOrEmpty(item.ContextRefName))
                {
                    return new ContextReferenceError() { Item = item, ErrorMessage = string.Format("科目{0}未引用上下文", item.Name) };
                }
                else
                {
                    return new ContextReferenceError() { Item = item, ErrorMessage = string.Format("科目{0}引用了未定义的上下文{1}", item.Name, item.ContextRefName) };
                }
            }
            else
            {
                // With a resolved context, the element's declared period type must match the
                // context's period type. For example, an Instant element that points at a Duration
                // context is reported. Any other declared period type passes without a check.
                switch (item.SchemaElement.PeriodType)
                {
                    case Enums.ElementPeriodType.Instant:
                        if (item.ContextRef.Period.Type != Enums.ContextPeriodType.Instant)
                        {
                            return new ContextReferenceError() { Item = item, ErrorMessage = string.Format("科目{0}应引用instant类型的上下文", item.Name) };
                        }
                        break;
                    case Enums.ElementPeriodType.Duration:
                        if (item.ContextRef.Period.Type != Enums.ContextPeriodType.Duration)
                        {
                            return new ContextReferenceError() { Item = item, ErrorMessage = string.Format("科目{0}应引用duration类型的上下文", item.Name) };
                        }
                        break;
                    default:
                        break;
                }
                return null;
            }
        }

        private static UnitReferenceError VerifyUnitRef(XbrlInstance xbrlInstance, Item item)
        {
            // Only numeric elements need a unit. A non-numeric item without a unit passes, and so
            // does a numeric item whose unit resolved.
            if (item.SchemaElement.IsNumeric() && item.UnitRef == null)
            {
                if (string.IsNullOrEmpty(item.UnitRefName))
                {
                    return new UnitReferenceError() { Item = item, ErrorMessage = string.Format("科目{0}未引用单位", item.Name, item.UnitRef) };
                }
                else
                {
                    return new UnitReferenceError() { Item = item, ErrorMessage = string.Format("科目{0}引用了未定义的单位{1}", item.Name, item.UnitRefName) };
                }
            }
            else
            {
                return null;
            }
        }

        /// <summary>
        /// Nil numeric items are exempt from both rules. Any other numeric item must carry exactly
        /// one of precision and decimals. A non-numeric item must carry neither.
        /// </summary>
        private static PrecisionOrDecimalsError VerifyPrecisionOrDecimals(Item item)
        {
            if (item.SchemaElement.IsNumeric())
            {
                //数字类型科目至少需要设置精确度或位数
                if (item.NilSpecified)
                {
                    return null;
                }

                //科目属性同时指定了两个属性
                if (item.PrecisionSpecified && item.DecimalsSpecified)
                {
                    return new PrecisionOrDecimalsError() { Item = item, ErrorMessage = string.Format("科目{0}同时指定了precision和decimals属性", item.Name) };
                }

                if (!item.PrecisionSpecified && !item.DecimalsSpecified)
                {
                    return new PrecisionOrDecimalsError() { Item = item, ErrorMessage = string.Format("科目{0}未指定precision或decimals属性", item.Name) };
                }
                return null;
            }
            else
            {
                //非数字类型科目不能指定精确度或者位数
                if (item.PrecisionSpecified || item.DecimalsSpecified)
                {
                    return new PrecisionOrDecimalsError() { Item = item, ErrorMessage = string.Format("科目{0}为非数字类型，不能指定precision或decimals属性", item.Name) };
                }
                return null;
            }
        }

        private static InvalidItemValueError VerifyItemValue(Item item)
        {
            // The message shows the raw value and the local name of the element's type. The
            // decision itself is made by IsItemValueValid.
            if (!IsItemValueValid(item))
            {
                return new InvalidItemValueError() { Item = item, ErrorMessage = string.Format("科目{0}的值{1}不是有效的{2}类型", item.Name, item.Value, item.SchemaElement.TypeName.Name) };
            }
            return null;
        }

        private static AbstractElementInstantiatedError VerifyAbstractEle(Item item)
        {
            // Any item whose schema element is abstract is reported, whatever its value.
            if (item.SchemaElement.Abstract)
            {
                return new AbstractElementInstantiatedError() { Item = item, ErrorMessage = string.Format("{0}为抽象元素，不能被实例化", item.Name) };
            }
            else
            {
                return null;
            }
        }

        private static bool IsItemValueValid(Item item)
        {
            // Empty and nil values are accepted before any parsing. The type is then chosen by a
            // case-insensitive substring test on the type's local name, and the first branch that
            // matches wins. A name containing "integerItemType" anywhere, such as
            // "nonNegativeIntegerItemType", takes the integer branch. Type names that match no
            // branch are accepted.
            if (string.IsNullOrEmpty(item.Value))
            {
                return true;
            }

            if (item.NilSpecified)
            {
                return true;
            }

            var val = item.Value.Trim();

            // One trailing "%" is stripped, and the rest is trimmed and parsed as a decimal with
            // NumberStyles.Any and the current culture. For example, "12.5 %" becomes "12.5" and
            // parses. NumberStyles.Any also admits currency symbols, thousands separators,
            // parentheses and exponents.
            if (item.SchemaElement.TypeName.Name.IndexOf("percentItemType", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                var dec = 0.0M;
                if (val.EndsWith("%"))
                {
                    val = val.Substring(0, val.Length - 1);
                }
                return decimal.TryParse(val.Trim(), NumberStyles.Any, null, out dec);
            }
            else if (item.SchemaElement.TypeName.Name.IndexOf("pureItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                item.SchemaElement.TypeName.Name.IndexOf("monetaryItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                item.SchemaElement.TypeName.Name.IndexOf("decimalItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                item.SchemaElement.TypeName.Name.IndexOf("perShareItemType", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                double dec;
                return double.TryParse(val, NumberStyles.Any, null, out dec);
            }
            else if (item.SchemaElement.TypeName.Name.IndexOf("sharesItemType", StringComparison.OrdinalIgnoreCase) >= 0 ||
                item.SchemaElement.TypeName.Name.IndexOf("integerItemType", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                // Shares and integer values are parsed as double, so a value such as "1.5" is
                // accepted here as well.
                double dec;
                return double.TryParse(val, NumberStyles.Any, null, out dec);
            }
            else if (item.SchemaElement.TypeName.Name.IndexOf("dateItemType", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                System.DateTime dt;
                // Dates are parsed with DateTime.TryParse under the current culture. A value that
                // has no time zone is taken as local time.
                return System.DateTime.TryParse(val, null, DateTimeStyles.AssumeLocal, out dt);
            }

            return true;
        }

        /// <summary>
        /// 验证科目顺序
        /// </summary>
        /// <param name="xbrlInstance"></param>
        /// <returns></returns>
        public static List<XbrlErrorBase> VerifyItemSequence(this XbrlInstance xbrlInstance)
        {
            // Starts the walk at the top-level facts. Non-tuple facts are passed over, and every
            // error found in nested tuples is added to the same list.
            var result = new List<XbrlErrorBase>();
            VerifyItemSequence(xbrlInstance.Facts, result);
            return result;
        }

        /// <summary>
        /// Only tuples whose schema element defines a non-empty sequence are checked. Errors are
        /// appended to the caller's list.
        /// </summary>
        private static void VerifyItemSequence(List<Fact> facts, List<XbrlErrorBase> errors)
        {
            foreach (var fact in facts)
            {
                if (fact is Tuple)
                {
                    var tuple = fact as Tuple;

                    var ele = (fact as Tuple).SchemaElement;
                    if (ele.Sequence != null && ele.Sequence.Elements != null && ele.Sequence.Elements.Count > 0)
                    {
                        // tupleFactList gathers the children in schema sequence order, one entry
                        // after another. restFacts keeps the children that no sequence entry
                        // names, in document order.
                        var tupleFactList = new List<Fact>(tuple.Facts.Count);
                        var restFacts = new List<Fact>(tuple.Facts);
                        foreach (var seq in ele.Sequence.Elements)
                        {
                            tupleFactList.AddRange(tuple.Facts.Where(f => f.QualifiedName == seq.Ref));
                            restFacts.RemoveAll(f => f.QualifiedName == seq.Ref);

                            //验证科目的出现次数
                            if (seq.MinOccurs.HasValue)
                            {
                                // The count is of children with this entry's name. For example,
                                // with a sequence (A minOccurs 1, B maxOccurs 1) and children B,
                                // A, B, the count for A is 1 and passes, while the count for B is
                                // 2 and is reported.
                                var num = tupleFactList.Count(f => f.QualifiedName == seq.Ref);
                                if (num < seq.MinOccurs.Value)
                                {
                                    var err = new ItemOccursError() { Tuple = tuple, Seq = seq, ErrorMessage = string.Format("科目{0}应至少出现{1}次", seq.Ref.Name, seq.MinOccurs) };
                                    errors.Add(err);
                                }
                            }

                            if (seq.MaxOccurs.HasValue)
                            {
                                var num = tupleFactList.Count(f => f.QualifiedName == seq.Ref);
                                if (num > seq.MaxOccurs.Value)
                                {
                                    var err = new ItemOccursError() { Tuple = tuple, Seq = seq, ErrorMessage = string.Format("科目{0}至多出现{1}次", seq.Ref.Name, seq.MaxOccurs) };
                                    errors.Add(err);
                                }
                            }
                        }

                        //验证科目的顺序
                        restFacts.AddRange(tupleFactList);
                        // The expected order places the unlisted children first and then the
                        // listed ones in sequence order. It is compared with the actual children
                        // position by position, and the first difference adds a single error for
                        // the tuple. For example, sequence A, B with children B, A gives expected
                        // A, B, which differs at position 0.
                        for (int i = 0; i < tuple.Facts.Count; i++)
                        {
                            if (tuple.Facts[i] != restFacts[i])
                            {
                                var err = new ItemSequenceError() { Tuple = tuple, ErrorMessage = "Tuple下的科目顺序错误" };
                                errors.Add(err);
                                break;
                            }
                        }

                        // Nested tuples are checked by recursing from here, so descent happens
                        // only beneath tuples that define a sequence.
                        foreach (var item in tuple.Facts)
                        {
                            if (item is Tuple)
                            {
                                var itemTuple = item as Tuple;
                                if (itemTuple.Facts != null)
                                {
                                    VerifyItemSequence(itemTuple.Facts, errors);
                                }
                            }
                        }
                    }
                }
            }
        }

        /// <summary>
        /// 验证计算关系
        /// </summary>
        /// <param name="xbrlInstance"></param>
        /// <returns></returns>
        public static List<SummationError> VerifySummations(this XbrlInstance xbrlInstance)
        {
            //验证合计聚合
            var result = new List<SummationError>();
            // The calculation check works on a cloned fact list from which RemoveRepeatItems has
            // taken repeated items, and flattens it to items. Without a taxonomy, linkbase or
            // calculation links it returns an empty list.
            var facts = XbrlUtilities.CloneFactList(xbrlInstance.Facts);
            XbrlUtilities.RemoveRepeatItems(facts);
            var items = XbrlUtilities.FetchAllItems(facts);
            if (xbrlInstance.Taxonomy != null && xbrlInstance.Taxonomy.Linkbase != null && xbrlInstance.Taxonomy.Linkbase.CalculationLinks != null)
            {
                foreach (var link in xbrlInstance.Taxonomy.Linkbase.CalculationLinks)
                {
                    result.AddRange(VerifySummationConcepts(xbrlInstance, link, items));
                }
            }
            return result;
        }

        /// <summary>
        /// Collects the errors of every summation in one calculation link.
        /// </summary>
        private static List<SummationError> VerifySummationConcepts(XbrlInstance xbrlInstance, CalculationLink calLink, List<Item> items)
        {
            var result = new List<SummationError>();
            foreach (var summation in calLink.Summations)
            {
                result.AddRange(VerifySummationConcepts(xbrlInstance, calLink, summation, items));
            }
            return result;
        }

        /// <summary>
        /// Locates the summation element and each contributing element with its arc weight. A
        /// contributor is skipped when it has no arc in this link or its element cannot be located.
        /// If no item belongs to any of these elements, nothing is reported.
        /// </summary>
        private static List<SummationError> VerifySummationConcepts(XbrlInstance xbrlInstance, CalculationLink calLink, Summation summation, List<Item> items)
        {
            List<SummationError> list = new List<SummationError>();
            List<Item> relatedItems = new List<Item>();
            var sumEle = xbrlInstance.LocateElement(summation.SummationLocator);

            List<Tuple<Element, decimal>> contributingElements = new List<Tuple<Element, decimal>>();
            //加入累加科目
            relatedItems.AddRange(items.Where(i => i.SchemaElement.Equals(sumEle)));
            //加入被累加科目
            foreach (var contLocator in summation.ContributingLocators)
            {
                var calArc = calLink.GetCalculationArc(contLocator);
                if (calArc != null)
                {
                    var contElement = xbrlInstance.LocateElement(contLocator);
                    if (contElement != null)
                    {
                        contributingElements.Add(new Tuple<Element, decimal>(contElement, calArc.Weight));
                        relatedItems.AddRange(items.Where(i => i.SchemaElement.Equals(contElement)));
                    }
                }
            }
            if (relatedItems.Count == 0)
            {
                return list;
            }

            // Items are compared separately for each pair of context name and unit name. As a
            // result, facts in different contexts or units never add up together.
            foreach (var item in relatedItems.GroupBy(i => new { i.ContextRefName, i.UnitRefName }))
            {
                double sum = 0;
                double partialSum = 0;
                // decimals starts with a value of 0 and is replaced by the sum item's Decimals.
                // Only if that is null does the first contributing item's Decimals take over.
                int? decimals = 0;

                SummationError error = new SummationError() { ContItems = new List<ContItem>() };
                error.SumConcept = sumEle;
                error.ContextRefName = item.Key.ContextRefName;

                // The total comes from the first item of the sum element in the group. If the
                // group has no such item, the total stays 0 while the contributions are still
                // added up.
                error.SumItem = item.FirstOrDefault(i => i.SchemaElement.Equals(sumEle));
                if (error.SumItem != null)
                {
                    sum = error.SumItem.RoundedValue;
                    decimals = error.SumItem.Decimals;
                }

                foreach (var ele in contributingElements)
                {
                    var iItems = item.Where(i => i.SchemaElement.Equals(ele.Item1));
                    foreach (var iItem in iItems)
                    {
                        var item2 = new ContItem();
                        item2.Concept = ele.Item1;
                        item2.Item = iItem;
                        item2.Weight = ele.Item2;
                        item2.ContextRefName = item.Key.ContextRefName;

                        var decItemVal = item2.Item.RoundedValue;
                        // Each contribution is multiplied by its weight. For example, with A = 100
                        // at weight 1 and B = 30 at weight -1, partialSum is 70.
                        if (ele.Item2 != 1)
                        {
                            decItemVal = decItemVal * (double)ele.Item2;
                        }
                        partialSum += (double)decItemVal;
                        error.ContItems.Add(item2);

                        if (!decimals.HasValue)
                        {
                            decimals = iItem.Decimals;
                        }
                    }
                    // A contributor that has no fact in this group is still listed, as an entry
                    // without an Item. The error therefore names every expected concept.
                    if (iItems.Count() == 0)
                    {
                        var itemX = new ContItem();
                        itemX.Concept = ele.Item1;
                        itemX.Weight = ele.Item2;
                        itemX.ContextRefName = item.Key.ContextRefName;
                        error.ContItems.Add(itemX);
                    }
                }
                // Only the partial sum is rounded here; the total is taken as RoundedValue and
                // compared with exact double equality. For example, with decimals -3 and
                // contributions 400.4 and 599.7, the partial sum 1000.1 rounds to 1000 and matches
                // a total of 1000, so no error is added.
                partialSum = Round(partialSum, decimals.Value);

                if (sum != partialSum)
                {
                    list.Add(error);
                }
            }

            return list;
        }

        /// <summary>
        /// Non-negative decimals use Math.Round(value, decimals). That call throws for more than 15
        /// digits, and the catch then returns the value unrounded. Negative decimals round to a
        /// multiple of 10^-decimals with round-half-to-even. For example, 2500 with -3 gives 2.5,
        /// which rounds to 2 and returns 2000.
        /// </summary>
        private static double Round(double value, int decimals)
        {
            double result;
            try
            {
                if (decimals >= 0)
                {
                    result = System.Math.Round(value, decimals);
                }
                else
                {
                    var ele = System.Math.Pow(10, 0 - decimals);
                    result = System.Math.Round(System.Math.Round(value / ele) * ele);
                }
            }
            catch (Exception)
            {
                result = value;
            }
            return result;
        }

        /// <summary>
        /// 计算断言验证
        /// </summary>
        /// <param name="xbrlInstance"></param>
        /// <returns></returns>
        public static List<AssertionResult> VerifyAssertions(this XbrlInstance xbrlInstance)
        {
            // Existence assertions come first, then value assertions. Each assertion adds at most
            // one result per evaluation.
            var list = new List<AssertionResult>();
            list.AddRange(VerifyExitenceAssertions(xbrlInstance));
            list.AddRange(VerifyValueAssertions(xbrlInstance));
            return list;
        }

        /// <summary>
        /// 存在断言
        /// </summary>
        /// <param name="xbrlInstance"></param>
        /// <returns></returns>
        public static List<AssertionResult> VerifyExitenceAssertions(this XbrlInstance xbrlInstance)
        {
            // The XML that XPath runs on is built from a trimmed clone of the instance. The items
            // that are counted come from the instance itself, without removing repeated items.
            var list = new List<AssertionResult>();
            var eas = xbrlInstance.Taxonomy.Linkbase.ExistenceAssertions;
            var instanceXml = xbrlInstance.TryClone();
            instanceXml.Trim();
            var xml = instanceXml.ToXml();
            if (eas != null)
            {
                var items = xbrlInstance.FetchAllItems();
                foreach (var ea in eas)
                {
                    VerifyExistenceAssertion(ea, items, xml, list);
                }
            }
            return list;
        }

        private static void VerifyExistenceAssertion(ExistenceAssertion ea, List<Item> items, XmlDocument instanceXml, List<AssertionResult> result)
        {
            // Only the first fact variable is used. With no test, the assertion is satisfied
            // exactly when at least one item of that concept has a non-empty value.
            var item = new AssertionResult() { Assertion = ea, Concepts = new List<XmlQualifiedName>() };
            item.Items = items.Where(i => i.QualifiedName == ea.FactVariables[0].ConceptName.Name && !string.IsNullOrEmpty(i.Value)).ToList();
            if (string.IsNullOrEmpty(ea.Test))
            {
                if (item.Items.Count > 0)
                {
                    item.Satisfied = true;
                }
                else
                {
                    item.Satisfied = false;
                }
            }
            else
            {
                var navigator = instanceXml.CreateNavigator();
                var nm = XbrlUtilities.GetNamespaceManager(instanceXml);
                var scp = ea.Test;
                scp = PreprocessXapthScript(scp);
                // After preprocessing, each "." in the test is replaced by a count of the
                // concept's elements in the document. For example, ". gt 0" first becomes ". > 0"
                // and then "count(/descendant::p:Name) > 0", where p is the prefix the namespace
                // manager holds for the concept's namespace.
                scp = scp.Replace(".", string.Format("count(/descendant::{0}:{1})", nm.LookupPrefix(ea.FactVariables[0].ConceptName.Name.Namespace), ea.FactVariables[0].ConceptName.Name.Name));
                var xResult = navigator.XPath2Evaluate(scp, nm);
                if (xResult is bool)
                {
                    // A result that is not a bool leaves Satisfied unset, but the result is still
                    // added.
                    item.Satisfied = (bool)xResult;
                }
            }
            item.Concepts.Add(ea.FactVariables[0].ConceptName.Name);
            result.Add(item);
        }

        /// <summary>
        /// 数值断言
        /// </summary>
        /// <param name="xbrlInstance"></param>
        /// <returns></returns>
        public static List<AssertionResult> VerifyValueAssertions(this XbrlInstance xbrlInstance)
        {
            // The XML here is serialized from the instance without trimming. The items come from a
            // clone with repeated items removed, as in the calculation check.
            var list = new List<AssertionResult>();
            var asses = xbrlInstance.Taxonomy.Linkbase.ValueAssertions;
            var xml = xbrlInstance.ToXml();
            if (asses != null)
            {
                var facts = XbrlUtilities.CloneFactList(xbrlInstance.Facts);
                XbrlUtilities.RemoveRepeatItems(facts);
                var items = XbrlUtilities.FetchAllItems(facts);
                foreach (var ass in asses)
                {
                    VerifyValueAssertion(xbrlInstance.Taxonomy, ass, items, xml, list);
                }
            }
            return list;
        }

        private static void VerifyValueAssertion(XbrlTaxonomy taxonomy, ValueAssertion va, List<Item> items, XmlDocument instanceXml, List<AssertionResult> result)
        {
            // The test is preprocessed once, and each variable's items are filtered by concept and
            // explicit dimension and then grouped. Variables are then visited in declaration
            // order. Each group not yet marked Calculated drives one evaluation, and groups taken
            // as partners are marked as well so they do not drive later.
            var nm = XbrlUtilities.GetNamespaceManager(instanceXml);
            var rawScript = PreprocessXapthScript(va.Test);
            var vars = va.FactVariables;
            var navigator = instanceXml.CreateNavigator();

            var variableToGroupedItems = new Dictionary<FactVariable, List<GroupedItems>>();

            //处理va-comm_098
            if (va.AspectModel == "non-dimensional" && va.ImplicitFiltering == true)
            {
                items = items.Where(i => i.ContextRef != null && i.ContextRef.Scenario == null).ToList();
            }

            foreach (var v in vars)
            {
                var fName = va.GetFactName(v);

                var eleItems = FilterByConcept(items, v);
                var ele = taxonomy.GetElement(v.ConceptName.Name.Namespace, v.ConceptName.Name.Name);

                eleItems = FilterByExplicitDimension(eleItems, v);

                variableToGroupedItems[v] = GroupItems(va, v, eleItems);
            }

            for (int i = 0; i < vars.Count; i++)
            {
                var curVar = vars[i];
                var curVarItems = variableToGroupedItems[curVar];
                if (curVarItems.Any())
                {
                    foreach (var factItem in curVarItems)
                    {
                        if (factItem.Calculated)
                        {
                            continue;
                        }
                        var assRes = Assert(variableToGroupedItems, factItem, rawScript, nm, taxonomy, navigator, va);
                        factItem.Calculated = true;
                        if (assRes != null)
                        {
                            result.Add(assRes);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// One binding candidate for a fact variable: its items, and whether the group has already
        /// driven an evaluation or been taken as a partner.
        /// </summary>
        class GroupedItems
        {
            public FactVariable FactVar;
            public IEnumerable<Item> Items;
            public bool Calculated;
        }

        /// <summary>
        /// Builds one result from a driving group. The driver's variable is substituted first, then
        /// every other variable with its first matching group. If another variable has no match and
        /// no fallback value, no result is produced. Concepts always lists every variable of the
        /// assertion.
        /// </summary>
        private static AssertionResult Assert(Dictionary<FactVariable, List<GroupedItems>> dic, GroupedItems groupedSeqItems, string rawScript, XmlNamespaceManager nm, XbrlTaxonomy taxonomy, XPathNavigator navigator, ValueAssertion va)
        {
            var item = new AssertionResult() { Assertion = va, Items = new List<Item>(), Concepts = new List<XmlQualifiedName>() };
            foreach (var v in va.FactVariables)
            {
                item.Concepts.Add(v.ConceptName.Name);
            }

            var script = rawScript;
            item.Items.AddRange(groupedSeqItems.Items);
            var ele = taxonomy.GetElement(groupedSeqItems.FactVar.ConceptName.Name.Namespace, groupedSeqItems.FactVar.ConceptName.Name.Name);
            var fName = va.GetFactName(groupedSeqItems.FactVar);
            script = ProcessScript(script, ele, groupedSeqItems.Items, groupedSeqItems.FactVar, fName, nm);

            foreach (var kv in dic)
            {
                if (kv.Key == groupedSeqItems.FactVar)
                {
                    continue;
                }
                var match = GetMatched(kv.Key, kv.Value, groupedSeqItems, va, dic);
                // With a fallback value and no match, the variable is substituted with no items.
                // That gives a count of 0, the value 0 for numeric concepts, or a path whose
                // predicate requires an empty contextRef.
                if (match == null && string.IsNullOrEmpty(kv.Key.FallbackValue))
                {
                    return null;
                }
                ele = taxonomy.GetElement(kv.Key.ConceptName.Name.Namespace, kv.Key.ConceptName.Name.Name);
                var suFName = va.GetFactName(kv.Key);
                IEnumerable<Item> items = null;
                if (match != null)
                {
                    items = match.Items;
                    item.Items.AddRange(items);
                    // Marking the partner stops it from starting an evaluation of its own later.
                    // GetMatched can still pick it as a partner for another driver.
                    match.Calculated = true;
                }
                script = ProcessScript(script, ele, items, kv.Key, suFName, nm);

            }



            try
            {
                // The script runs against the whole instance document. A result that is not a bool
                // leaves Satisfied unset. Any exception during evaluation drops this result, so it
                // does not appear in the list.
                var res = navigator.XPath2Evaluate(script, nm);
                if (res is bool)
                {
                    item.Satisfied = (bool)res;
                }
                return item;
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>
        /// Starts from the target variable's groups that have some item with a period equal to the
        /// driver's first item. Unless either variable sets Scenario, scenarios must also be equal.
        /// Without aspect cover, without instant-duration links and with implicit filtering, the
        /// same context is also required. The filters run lazily, and the first surviving group in
        /// GroupItems order is returned.
        /// </summary>
        private static GroupedItems GetMatched(FactVariable targetVar, List<GroupedItems> items, GroupedItems groupedItems, ValueAssertion va, Dictionary<FactVariable, List<GroupedItems>> dic)
        {
            if (items == null || items.Count == 0 || groupedItems.Items == null || !groupedItems.Items.Any())
            {
                return null;
            }
            var matches = items as IEnumerable<GroupedItems>;
            matches = items.Where(i => i.Items.Any(ii => PeriodEq(ii, groupedItems.Items.First(), i.FactVar, groupedItems.FactVar, va, dic, groupedItems)));

            bool varHasScenario = false;

            if (targetVar.Scenario || groupedItems.FactVar.Scenario)
            {
                varHasScenario = true;
            }

            if (!varHasScenario)
            {
                matches = matches.Where(i => i.Items.Any(ii => ScenarioEq(ii, groupedItems.Items.First(), i.FactVar, groupedItems.FactVar, va)));
            }

            if (targetVar.AspectCover == null && groupedItems.FactVar.AspectCover == null && !varHasScenario)
            {
                if (targetVar.InstantDuration == null && groupedItems.FactVar.InstantDuration == null)
                {
                    if (va.ImplicitFiltering == true)
                    {
                        matches = matches.Where(i => i.Items.Any(ii => ii.ContextRef == groupedItems.Items.First().ContextRef));
                    }
                }
            }

            return matches.FirstOrDefault();
        }

        /// <summary>
        /// Either variable having aspect cover makes periods irrelevant. With an instant-duration
        /// link, an instant fact matches a duration fact whose end date equals the instant date.
        /// Otherwise periods must be structurally equal under implicit filtering, and anything
        /// matches without it.
        /// </summary>
        private static bool PeriodEq(Item item1, Item item2, FactVariable var1, FactVariable var2, ValueAssertion va,
            Dictionary<FactVariable, List<GroupedItems>> dic, GroupedItems groupedItems)
        {
            if (var1.AspectCover != null || var2.AspectCover != null)
            {
                return true;
            }

            if (var1.InstantDuration != null || var2.InstantDuration != null)
            {
                var fname1 = va.GetFactName(var1);
                var fname2 = va.GetFactName(var2);
                if (var1.InstantDuration != null)
                {
                    if (var1.InstantDuration.Variable == fname2)
                    {
                        return item1.ContextRef.Period.InstantDate == item2.ContextRef.Period.EndDate;
                    }
                    else
                    {
                        // The link names a third variable, so a match for it is found for the same
                        // driver. This item's period is then checked against that variable's items
                        // instead.
                        var innnerVar = va.GetVarByName(var1.InstantDuration.Variable);
                        var matches = GetMatched(innnerVar, dic[innnerVar], groupedItems, va, dic);
                        return matches != null && matches.Items.Any() && matches.Items.Any(i => PeriodEq(item1, i, var1, innnerVar, va, dic, matches));
                    }
                }
                else
                {
                    if (var2.InstantDuration.Variable == fname1)
                    {
                        return item1.ContextRef.Period.EndDate == item2.ContextRef.Period.InstantDate;
                    }
                    else
                    {
                        var innnerVar = va.GetVarByName(var2.InstantDuration.Variable);
                        var matches = GetMatched(innnerVar, dic[innnerVar], groupedItems, va, dic);
                        return matches != null && matches.Items.Any() && matches.Items.Any(i => PeriodEq(i, item2, innnerVar, var2, va, dic, groupedItems));
                    }
                }
            }

            if (va.ImplicitFiltering == true)
            {
                return Period.StructureEquals(item1.ContextRef.Period, item2.ContextRef.Period);
            }
            return true;
        }

        /// <summary>
        /// Under implicit filtering, scenarios must be structurally equal. Without it, any pair of
        /// items matches.
        /// </summary>
        private static bool ScenarioEq(Item item1, Item item2, FactVariable var1, FactVariable var2, ValueAssertion va)
        {
            if (va.ImplicitFiltering == true)
            {
                return Scenario.StructureEquals(item1.ContextRef.Scenario, item2.ContextRef.Scenario);
            }
            return true;
        }

        /// <summary>
        /// Under implicit filtering, compares the explicit dimension members of the two items'
        /// contexts. Without it, any pair matches.
        /// </summary>
        private static bool DimentionEq(Item item1, Item item2, FactVariable var1, FactVariable var2, ValueAssertion va)
        {
            if (va.ImplicitFiltering == true)
            {
                return DimentionEq(item1.ContextRef, item2.ContextRef);
            }
            return true;
        }

        /// <summary>
        /// Two contexts without a scenario are equal, and a context with a scenario never equals
        /// one without. Otherwise they differ only when they share a dimension with different
        /// members. For example, {D1=M1} and {D1=M1, D2=M3} count as equal.
        /// </summary>
        private static bool DimentionEq(Context ctx1, Context ctx2)
        {
            if (ctx1.Scenario == null && ctx2.Scenario == null)
            {
                return true;
            }
            else if (ctx1.Scenario == null || ctx2.Scenario == null)
            {
                return false;
            }
            else
            {
                foreach (var item in ctx1.Scenario.ExplicitMembers)
                {
                    if (ctx2.Scenario.ExplicitMembers.Any(m => m.Dimension == item.Dimension && m.Value != item.Value))
                    {
                        return false;
                    }
                }
                return true;
            }
        }


        /// <summary>
        /// A variable not bound as a sequence gets one group per item, so each fact is evaluated on
        /// its own. A sequence variable with aspect cover gets all its items in one group. Without
        /// cover, items are grouped by structurally equal period and then by context. For the two
        /// assertion ids listed below, the result is one group per period.
        /// </summary>
        private static List<GroupedItems> GroupItems(ValueAssertion va, FactVariable factVar, IEnumerable<Item> items)
        {
            var gItems = new List<GroupedItems>();
            if (factVar.BindAsSequence == true)
            {
                if (factVar.AspectCover == null)
                {
                    // The comparer lets periods held in different Period objects but with the same
                    // structure fall into one group.
                    var pc = new PeriodComparer();
                    var periodGroup = items.GroupBy(i => i.ContextRef.Period, pc);
                    bool noSplit = false;
                    //ar-comm_va_024 ar-comm-va_035
                    if (va.Id == "ar-comm_va_024" || va.Id == "ar-comm-va_035")
                    {
                        noSplit = true;
                    }
                    if (!noSplit)
                    {
                        foreach (var pGroup in periodGroup)
                        {
                            var ctxGroup = pGroup.GroupBy(i => i.ContextRef);
                            foreach (var cGroup in ctxGroup)
                            {
                                var gItem = new GroupedItems() { FactVar = factVar, Items = cGroup };
                                gItems.Add(gItem);
                            }
                        }
                    }
                    else
                    {
                        foreach (var pGroup in periodGroup)
                        {
                            var gItem = new GroupedItems() { FactVar = factVar, Items = pGroup };
                            gItems.Add(gItem);
                        }
                    }
                }
                else
                {
                    var gItem = new GroupedItems() { FactVar = factVar, Items = items };
                    gItems.Add(gItem);
                }
            }
            else
            {
                foreach (var item in items)
                {
                    var gItem = new GroupedItems() { FactVar = factVar, Items = new List<Item>() { item } };
                    gItems.Add(gItem);
                }
            }
            return gItems;
        }

        /// <summary>
        /// Places variables without an instant-duration link before those with one and keeps the
        /// relative order within each part. A null or empty list is returned as given.
        /// </summary>
        private static List<FactVariable> SortFactVariables(List<FactVariable> vars)
        {
            if (vars == null || vars.Count == 0)
            {
                return vars;
            }
            var res = new List<FactVariable>(vars.Count);
            res.AddRange(vars.Where(v => v.InstantDuration == null));
            res.AddRange(vars.Where(v => v.InstantDuration != null));
            return res;
        }

        /// <summary>
        /// A match of fn:count($name) is replaced by 1 when an item is given and 0 otherwise, and
        /// processing stops there. A numeric value replaces $name only where it is followed by the
        /// end of the script or whitespace.
        /// </summary>
        private static string ProcessScript(string script, Element ele, Item item, FactVariable factVar, string factName, XmlNamespaceManager nm)
        {
            int coNum = 0;
            if (Regex.IsMatch(script, "fn:count\\(\\$" + factName + "\\)"))
            {
                coNum = 0;
                if (item != null)
                {
                    coNum = 1;
                }
                script = Regex.Replace(script, "fn:count\\(\\$" + factName + "\\)", coNum.ToString());
                return script;
            }

            if (Regex.IsMatch(script, "\\$" + factName + "(?=($|\\s+))"))
            {
                if (item != null && ele.IsNumeric())
                {
                    var finalVal = 0d;
                    finalVal = item.RoundedValue;
                    script = Regex.Replace(script, "\\$" + factName + "(?=($|\\s+))", finalVal.ToString());
                    return script;
                }
            }

            string str = null;
            if (item.UnitRef == null)
            {
                // Without a unit, the path selects the concept's elements by context id alone.
                // With a unit, the unit id is required as well.
                str = string.Format("/descendant::{0}:{1}[@contextRef='{2}']", nm.LookupPrefix(factVar.ConceptName.Name.Namespace), factVar.ConceptName.Name.Name, item.ContextRef.Id);
            }
            else
            {
                str = string.Format("/descendant::{0}:{1}[@contextRef='{2}' and @unitRef='{3}']", nm.LookupPrefix(factVar.ConceptName.Name.Namespace), factVar.ConceptName.Name.Name, item.ContextRef.Id, item.UnitRef.Id);
            }
            // The negative lookahead keeps a name from matching the start of a longer one. For
            // example, with the name "a", in "$a + $ab" only "$a" is replaced.
            script = Regex.Replace(script, "\\$" + factName + "(?![\\w\\d])", str);
            return script;
        }

        /// <summary>
        /// Items with empty values are dropped first, so fn:count($name) gives the number of
        /// non-empty items. For example, "fn:count($x) &gt; 0" with two such items becomes "2 &gt;
        /// 0". This lookahead also accepts punctuation after the name, as in "$x)".
        /// </summary>
        private static string ProcessScript(string script, Element ele, IEnumerable<Item> items, FactVariable factVar, string factName, XmlNamespaceManager nm)
        {
            if (items != null)
            {
                items = items.Where(i => !string.IsNullOrEmpty(i.Value));
            }
            int coNum = 0;
            if (Regex.IsMatch(script, "fn:count\\(\\$" + factName + "\\)"))
            {
                coNum = 0;
                if (items != null)
                {
                    coNum = items.Count();
                }
                script = Regex.Replace(script, "fn:count\\(\\$" + factName + "\\)", coNum.ToString());
                return script;
            }

            if (Regex.IsMatch(script, "\\$" + factName + "(?=($|[^\\w]))"))
            {
                // At most one item with a numeric concept gives that item's RoundedValue, or 0
                // when there are no items. The number is formatted with the current culture.
                if (items == null || items.Count() <= 1)
                {
                    if (ele.IsNumeric())
                    {
                        var finalVal = 0d;
                        if (items != null && items.Count() == 1)
                        {
                            finalVal = items.First().RoundedValue;
                        }
                        script = Regex.Replace(script, "\\$" + factName + "(?=($|[^\\w]))", finalVal.ToString());
                        return script;
                    }
                }
            }

            string str = null;
            if (items == null || items.Count() == 0)
            {
                str = string.Format("/descendant::{0}:{1}[@contextRef='']", nm.LookupPrefix(factVar.ConceptName.Name.Namespace), factVar.ConceptName.Name.Name);
            }
            else
            {
                // Several items, or a non-numeric concept, turn into a node path that selects the
                // concept in any of the items' contexts. For example, contexts c1 and c2 give
                // "/descendant::p:X[@contextRef='c1' or @contextRef='c2']".
                var tmp = string.Join(" or ", items.Select(it => string.Format("@contextRef='{0}'", it.ContextRefName)));
                str = string.Format("/descendant::{0}:{1}[{2}]", nm.LookupPrefix(factVar.ConceptName.Name.Namespace), factVar.ConceptName.Name.Name, tmp);
            }
            script = Regex.Replace(script, "\\$" + factName + "(?![\\w\\d])", str);
            return script;
        }

        private static IEnumerable<Item> FilterByConcept(IEnumerable<Item> items, FactVariable factVar)
        {
            // Keeps items whose qualified name equals the variable's concept name.
            return items.Where(i => i.QualifiedName == factVar.ConceptName.Name);
        }

        private static IEnumerable<Item> FilterByExplicitDimension(IEnumerable<Item> items, FactVariable factVar)
        {
            // Filtering applies only when the variable names a dimension QName and at least one
            // member. Otherwise the items pass unchanged.
            if (factVar.ExplicitDimension != null && factVar.ExplicitDimension.MyDimension != null
                && factVar.ExplicitDimension.MyDimension.QName != null
                && factVar.ExplicitDimension.Members != null && factVar.ExplicitDimension.Members.Count > 0)
            {
                var dimName = factVar.ExplicitDimension.MyDimension.QName;
                var members = factVar.ExplicitDimension.Members.Select(m => m.QName).ToList();
                return items.Where(it => ExplicitDimensionFilter(it, dimName, members));
            }
            return items;
        }

        private static bool ExplicitDimensionFilter(Item item, XmlQualifiedName dimName, List<XmlQualifiedName> memberNames)
        {
            // An item is kept only when its context's scenario has an explicit member for this
            // dimension whose value is in the member list. Items whose context has no scenario or
            // no explicit members are rejected.
            if (item.ContextRef.Scenario == null)
            {
                return false;
            }
            if (item.ContextRef.Scenario.ExplicitMembers == null)
            {
                return false;
            }
            return item.ContextRef.Scenario.ExplicitMembers.Any(em => em.Dimension == dimName)
                && item.ContextRef.Scenario.ExplicitMembers.Any(em => em.Dimension == dimName && memberNames.Contains(em.Value));
        }

        private static IEnumerable<Item> FilterByAspectModel(IEnumerable<Item> filteredItems, ValueAssertion va, FactVariable factVar)
        {
            // Variables with an explicit dimension or aspect cover are left unfiltered. The
            // "dimensional" model keeps items whose context has a scenario, and any other model
            // keeps those without one.
            if (factVar.ExplicitDimension != null || factVar.AspectCover != null)
            {
                return filteredItems;
            }
            bool dimensional = false;
            if (va.AspectModel == "dimensional")
            {
                dimensional = true;
            }
            return filteredItems.Where(i => (i.ContextRef.Scenario != null) == dimensional);
        }

        /// <summary>
        /// Equality of two periods is decided by Period.StructureEquals.
        /// </summary>
        private class PeriodComparer : IEqualityComparer<Period>
        {
            public bool Equals(Period x, Period y)
            {
                return Period.StructureEquals(x, y);
            }

            public int GetHashCode(Period obj)
            {
                // A DateTime left at its default contributes a fixed constant (1, 2 or 3), and
                // each set date contributes its own hash. Periods with the same dates therefore
                // hash alike. Collisions only slow grouping, because Equals makes the final
                // decision.
                int x = 1, y = 2, z = 3;
                if (obj.InstantDate != new System.DateTime())
                {
                    x = obj.InstantDate.GetHashCode();
                }
                if (obj.StartDate != new System.DateTime())
                {
                    y = obj.StartDate.GetHashCode();
                }
                if (obj.EndDate != new System.DateTime())
                {
                    z = obj.EndDate.GetHashCode();
                }
                return x + y + z;
            }
        }

        /// <summary>
        /// XPath function names that PreprocessXapthScript qualifies with the fn: prefix when they
        /// are called without one.
        /// </summary>
        private static string[] FNs = new[] { "node-name", "nilled", "string", "data", "base-uri", "document-uri", "error", "trace", "dateTime", "abs", "ceiling", "floor", "round", "round-half-to-even", "codepoints-to-string", "string-to-codepoints", "compare", "codepoint-equal", "concat", "string-join", "substring", "string-length", "normalize-space", "normalize-unicode", "upper-case", "lower-case", "translate", "encode-for-uri", "iri-to-uri", "escape-html-uri", "contains", "starts-with", "ends-with", "substring-before", "substring-after", "matches", "replace", "tokenize", "resolve-uri", "true", "false", "not", "years-from-duration", "months-from-duration", "days-from-duration", "hours-from-duration", "minutes-from-duration", "seconds-from-duration", "year-from-dateTime", "month-from-dateTime", "day-from-dateTime", "hours-from-dateTime", "minutes-from-dateTime", "seconds-from-dateTime", "timezone-from-dateTime", "year-from-date", "month-from-date", "day-from-date", "timezone-from-date", "hours-from-time", "minutes-from-time", "seconds-from-time", "timezone-from-time", "adjust-dateTime-to-timezone", "adjust-date-to-timezone", "adjust-time-to-timezone", "resolve-QName", "QName", "prefix-from-QName", "local-name-from-QName", "namespace-uri-from-QName", "namespace-uri-for-prefix", "in-scope-prefixes", "name", "local-name", "namespace-uri", "number", "lang", "root", "boolean", "index-of", "empty", "exists", "distinct-values", "insert-before", "remove", "reverse", "subsequence", "unordered", "zero-or-one", "one-or-more", "exactly-one", "deep-equal", "count", "avg", "max", "min", "sum", "id", "idref", "doc", "doc-available", "collection", "position", "last", "current-dateTime", "current-date", "current-time", "implicit-timezone", "default-collation", "static-base-uri", "format-number" };
        /// <summary>
        /// Replaces the value comparisons eq, ne, lt, le, gt and ge with general comparison
        /// symbols, but only when they have a space on each side. For example, "$a eq $b" becomes
        /// "$a = $b". Function names are then prefixed, so "sum($a) &gt; count($b)" becomes
        /// "fn:sum($a) &gt; fn:count($b)".
        /// </summary>
        private static string PreprocessXapthScript(string script)
        {
            script = script.Replace(" gt ", " > ")
                .Replace(" ge ", " >= ")
                .Replace(" eq ", " = ")
                .Replace(" le ", " <= ")
                .Replace(" lt ", " < ")
                .Replace(" ne ", " != ");
            var ae = new MatchEvaluator(AddNamespace);
            // Builds one alternation of every XPath function name followed by "(", so "count($x)"
            // becomes "fn:count($x)". Names already qualified or preceded by a word character are
            // skipped, but a name that ends in one of these after a hyphen, such as "my-count(", is
            // still prefixed inside it.
            var pattern = string.Format("(?<![\\w:])({0})\\(", string.Join("|", FNs));
            script = Regex.Replace(script, pattern, ae);
            return script;
        }

        /// <summary>
        /// The match includes the name and its "(", so the prefix goes in front of the whole call,
        /// as in "fn:sum(".
        /// </summary>
        private static string AddNamespace(Match match)
        {
            return "fn:" + match.Value;
        }
    }
}
