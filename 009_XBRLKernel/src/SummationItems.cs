using System.Collections.Generic;
using System.Linq;

namespace XBRLKernel
{
    /// <summary>
    /// A failed summation check under the name the desktop program's verification page uses; it
    /// carries the same data as SummationError.
    /// </summary>
    public class SummationItems : SummationError
    {
    }

    /// <summary>
    /// Validation entry points under the names the desktop program's verification page calls. Each
    /// runs the matching check of XbrlInstanceValidation.
    /// </summary>
    public partial class XbrlInstance
    {
        /// <summary>
        /// The summation (calculation linkbase) check: one entry per total that does not match the
        /// weighted sum of its contributing items.
        /// </summary>
        public List<SummationItems> VerifyWithCalculationLinkbase()
        {
            return this.VerifySummations()
                .Select(e => new SummationItems
                {
                    ErrorMessage = e.ErrorMessage,
                    SumItem = e.SumItem,
                    SumConcept = e.SumConcept,
                    ContextRefName = e.ContextRefName,
                    ContItems = e.ContItems
                })
                .ToList();
        }

        /// <summary>
        /// Items whose value is not valid for the element's type.
        /// </summary>
        public List<Item> GetAllInvalidItems()
        {
            return this.VerifyItems().OfType<InvalidItemValueError>().Select(e => e.Item).ToList();
        }

        /// <summary>
        /// Items whose context reference is not legal (missing, undefined or of the wrong period
        /// type), each as { element name, context id, message }.
        /// </summary>
        public List<string[]> VerifyContextLegal()
        {
            return this.VerifyItems().OfType<ContextReferenceError>()
                .Select(e => new[] { e.Item.Name, e.Item.ContextRefName, e.ErrorMessage })
                .ToList();
        }
    }
}
