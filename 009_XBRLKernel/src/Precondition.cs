/*
 * Holds a precondition resource reached from an assertion by a generic arc. The constructor reads
 * its xlink label and title, its id and its test expression. The test is kept as text and is not
 * evaluated here.
 */
using System.Xml.Linq;

namespace XBRLKernel
{
    public class Precondition
    {
        public Precondition(XElement preconditionElement)
        {
            ReadAttrs(preconditionElement);
        }

        private void ReadAttrs(XElement preconditionElement)
        {
            Label = XbrlUtilities.GetXlinkAttributeValue(preconditionElement, "label");

            Title = XbrlUtilities.GetXlinkAttributeValue(preconditionElement, "title");

            Id = XbrlUtilities.GetAttributeValue(preconditionElement, "id");

            Test = XbrlUtilities.GetAttributeValue(preconditionElement, "test");
        }

        public string Label { get; private set; }

        public string Title { get; private set; }

        public string Id { get; private set; }

        public string Test { get; private set; }

    }
}
