/*
 * Adds extra XBRL checks to XbrlInstance as extension methods and returns typed error objects.
 * VerifyAllExt runs the existence checks and then the equation checks and combines their results
 * into one list. Existence checks look for facts by element and context, and can be gated by
 * another fact's value or by a regex on each value. Equation checks evaluate each expression with
 * one reused Equation object. Failures inside either check are logged or skipped rather than
 * thrown.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using XBRLKernel;
using System.Text.RegularExpressions;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public static class ExtXbrlValidation
    {
        /// <summary>
        /// 校验所有扩展会计准则
        /// </summary>
        public static List<ExtXbrlErrorBase> VerifyAllExt(this XbrlInstance xbrlInstance, XbrlCheck xbrlCheck)
        {
            var errors = new List<ExtXbrlErrorBase>();
            var existenceErrors = xbrlInstance.VerifyExistence(xbrlCheck);
            // VerifyExistence returns null when there is nothing to check, so the null result is
            // filtered out here. VerifyEquations always returns a list.
            if (existenceErrors != null)
            {
                errors.AddRange(existenceErrors);
            }
            errors.AddRange(xbrlInstance.VerifyEquations(xbrlCheck));
            return errors;
        }

        public static List<ExistenceError> VerifyExistence(this XbrlInstance xbrlInstance, XbrlCheck xbrlCheck)
        {
            // A null check, null existence list or empty existence list gives null rather than an
            // empty list.
            if (xbrlCheck == null || xbrlCheck.Existences == null || xbrlCheck.Existences.Count == 0)
                return null;

            List<ExistenceError> errors = new List<ExistenceError>();
            foreach (Existence existence in xbrlCheck.Existences)
            {
                List<Item> items = new List<Item>();
                // An empty Context matches the element in every context. Otherwise the fact's
                // ContextRefName must also be equal to it.
                if (string.IsNullOrEmpty(existence.Context))
                {
                    items = xbrlInstance.FetchAllItems().FindAll((Item f) => { return f.Name == existence.Element; });
                }
                else
                {
                    items = xbrlInstance.FetchAllItems().FindAll((Item f) => { return f.Name == existence.Element && f.ContextRefName == existence.Context; });
                }
                if (items.Count == 0)
                {
                    // With no condition element, a missing fact is always an error.
                    if (existence.Condition == null || string.IsNullOrEmpty(existence.Condition.Element))
                    {
                        errors.Add(new ExistenceError() { Existence = existence });
                    }
                    else
                    {
                        // Only the first Item fact named by the condition is checked. The missing
                        // fact counts as an error only when that fact's Value is equal to the
                        // condition value, so it becomes required only then.
                        Fact fact = xbrlInstance.Facts.FirstOrDefault((Fact f) => { return f.Name == existence.Condition.Element && f is Item; });
                        if (fact != null && ((Item)fact).Value == existence.Condition.Value)
                        {
                            errors.Add(new ExistenceError() { Existence = existence });
                        }
                    }
                }
                else if (!string.IsNullOrEmpty(existence.Regex))
                {
                    foreach (var item in items)
                    {
                        try
                        {
                            // Each value must contain exactly one regex match. The first item that
                            // fails adds a single error for this existence and stops checking the
                            // remaining items.
                            if (new Regex(existence.Regex).Matches(item.Value).Count != 1)
                            {
                                errors.Add(new ExistenceError() { Existence = existence });
                                break;
                            }
                        }
                        catch (Exception ex)
                        {
                            // An invalid pattern is logged for each item, and that item adds no
                            // error.
                            LogHelperLocator.LogHelper.LogErrMsg(existence.Element + " 存在性校验正则解析错误：" + existence.Regex, ex);
                        }
                    }
                }
            }
            return errors;
        }

        public static List<EquationError> VerifyEquations(this XbrlInstance xbrlInstance, XbrlCheck xbrlCheck)
        {
            List<EquationError> errors = new List<EquationError>();
            // A single Equation is reused for every expression by changing Statement, so results
            // from earlier expressions must not be kept from this object.
            var equation = new Equation(xbrlInstance, "");
            foreach (var expression in xbrlCheck.Expressions)
            {
                equation.Statement = expression.Element;
                try
                {
                    if (!equation.IsEqual())
                    {
                        // An unequal equation that is not IsEffective is ignored.
                        if (equation.IsEffective)
                        {
                            // A new Equation is built for the error record, so the recorded
                            // statement is not changed when the shared object moves on to the next
                            // expression.
                            Equation error = new Equation(xbrlInstance, expression.Element);
                            errors.Add(new EquationError() { Equation = error });
                        }
                    }
                }
                catch
                { }
            }
            return errors;
        }
    }

    /// <summary>
    /// Common base type so existence and equation errors can be returned in one list.
    /// </summary>
    public class ExtXbrlErrorBase : XbrlErrorBase
    {
    }

    /// <summary>
    /// Records which existence rule failed.
    /// </summary>
    public class ExistenceError : ExtXbrlErrorBase
    {
        public Existence Existence { get; set; }
    }

    /// <summary>
    /// Records the equation statement that did not hold.
    /// </summary>
    public class EquationError : ExtXbrlErrorBase
    {
        public Equation Equation { get; set; }
    }


}
