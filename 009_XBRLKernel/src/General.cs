using System.Xml.Linq;

namespace XBRLKernel
{
    /// <summary>
    /// General filter; Test holds the raw expression text and is never evaluated here.
    /// </summary>
    public class General
    {
        public General(XElement genElement)
        {
            Id = XbrlUtilities.GetAttributeValue(genElement, "id");
            Label = XbrlUtilities.GetXlinkAttributeValue(genElement, "label");
            Title = XbrlUtilities.GetXlinkAttributeValue(genElement, "title");
            Test = XbrlUtilities.GetAttributeValue(genElement, "test");
        }

        public string Id { get; private set; }

        public string Label { get; private set; }

        public string Title { get; private set; }

        /// <summary>
        /// describes equalities and inequalities that constrain the evaluation of the rest of the filter. A test in a general filter is true when these equalities and inequalities hold. A false test includes any infeasibilities, e.g., a member in the same dimension filtered in different explicitDimension filters.
        /// </summary>
        public string Test { get; private set; }
    }
}
