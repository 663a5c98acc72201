/*
 * Records a failed summation: the sum item and concept, context name and ContItem list.
 */
using System.Collections.Generic;

namespace XBRLKernel
{
    public class SummationError : XbrlErrorBase
    {
        public Item SumItem { get; set; }
        public Element SumConcept { get; set; }
        public string ContextRefName { get; set; }
        public List<ContItem> ContItems { get; set; }
    }
}
