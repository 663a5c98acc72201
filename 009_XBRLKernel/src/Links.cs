using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;

namespace XBRLKernel
{
    /// <summary>
    /// A link:calculationLink. Its arcs are joined to their locators by xlink label, and the arcs
    /// from one parent form one summation.
    /// </summary>
    public class CalculationLink : XlinkNode
    {
        private readonly List<CalculationArc> calculationArcs = new List<CalculationArc>();

        internal CalculationLink(XElement calculationLinkElement)
            : base(calculationLinkElement)
        {
            var locators = new List<Locator>();
            foreach (XElement child in calculationLinkElement.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "loc":
                        locators.Add(new Locator(child));
                        break;
                    case "calculationArc":
                        calculationArcs.Add(new CalculationArc(child));
                        break;
                }
            }

            foreach (var arc in calculationArcs)
            {
                arc.FromLocator = locators.FirstOrDefault(l => l.Label == arc.From);
                arc.ToLocators.AddRange(locators.Where(l => l.Label == arc.To));
            }

            Summations = calculationArcs
                .Where(a => a.FromLocator != null)
                .GroupBy(a => a.FromLocator)
                .Select(g => new Summation(g.Key, g.SelectMany(a => a.ToLocators).ToList()))
                .ToList();
        }

        /// <summary>
        /// One summation per parent locator: the total and its contributing locators.
        /// </summary>
        public List<Summation> Summations { get; private set; }

        /// <summary>
        /// The first arc of this link that leads to the given contributing locator, or null.
        /// </summary>
        public CalculationArc GetCalculationArc(Locator contributingLocator)
        {
            return calculationArcs.FirstOrDefault(a => a.ToLocators.Contains(contributingLocator));
        }
    }

    /// <summary>
    /// A total and the locators of the concepts that add up to it.
    /// </summary>
    public class Summation
    {
        public Summation(Locator summationLocator, List<Locator> contributingLocators)
        {
            SummationLocator = summationLocator;
            ContributingLocators = contributingLocators;
        }

        public Locator SummationLocator { get; private set; }

        public List<Locator> ContributingLocators { get; private set; }
    }

    /// <summary>
    /// A link:presentationLink with its parent-child arcs.
    /// </summary>
    public class PresentationLink : XlinkNode
    {
        internal PresentationLink(XElement presentationLinkElement, string filePath)
            : base(presentationLinkElement)
        {
            PresentationArcs = presentationLinkElement.Elements()
                .Where(e => e.Name.LocalName == "presentationArc")
                .Select(e => new PresentationArc(e))
                .ToList();
        }

        public List<PresentationArc> PresentationArcs { get; private set; }
    }

    /// <summary>
    /// A link:presentationArc; From and To are the xlink labels of parent and child.
    /// </summary>
    public class PresentationArc : XlinkNode
    {
        internal PresentationArc(XElement presentationArcElement)
            : base(presentationArcElement)
        {
        }
    }

    /// <summary>
    /// A link:labelLink. Each arc is resolved to every locator and label resource that carry its
    /// from and to labels, one LabelArc per pair.
    /// </summary>
    public class LabelLink : XlinkNode
    {
        internal LabelLink(XElement labelLinkElement)
            : base(labelLinkElement)
        {
            var locators = new List<Locator>();
            var labels = new List<Label>();
            var arcs = new List<XElement>();
            foreach (XElement child in labelLinkElement.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "loc": locators.Add(new Locator(child)); break;
                    case "label": labels.Add(new Label(child)); break;
                    case "labelArc": arcs.Add(child); break;
                }
            }

            LabelArcs = new List<LabelArc>();
            foreach (var arcElement in arcs)
            {
                string from = XbrlUtilities.GetXlinkAttributeValue(arcElement, "from");
                string to = XbrlUtilities.GetXlinkAttributeValue(arcElement, "to");
                foreach (var locator in locators.Where(l => l.Label == from))
                {
                    foreach (var label in labels.Where(l => l.Label == to))
                    {
                        LabelArcs.Add(new LabelArc(arcElement, locator, label));
                    }
                }
            }
        }

        public List<LabelArc> LabelArcs { get; private set; }
    }

    /// <summary>
    /// A link:labelArc joined to the locator of the concept and to one label resource.
    /// </summary>
    public class LabelArc : XlinkNode
    {
        internal LabelArc(XElement labelArcElement, Locator fromLocator, Label toLabel)
            : base(labelArcElement)
        {
            FromLocator = fromLocator;
            ToLabel = toLabel;
        }

        public Locator FromLocator { get; private set; }

        public Label ToLabel { get; private set; }
    }

    /// <summary>
    /// A link:label resource: the text of a concept's label in one language and role.
    /// </summary>
    public class Label : XlinkNode
    {
        internal Label(XElement labelElement)
            : base(labelElement)
        {
            Lang = XbrlUtilities.GetPrefixAttributeValue(labelElement, "http://www.w3.org/XML/1998/namespace", "lang");
            Value = labelElement.Value;
        }

        /// <summary>
        /// The xml:lang of the label, e.g. "zh" or "en".
        /// </summary>
        public string Lang { get; private set; }

        public string Value { get; private set; }
    }

    /// <summary>
    /// A link:footnoteLink of an instance, kept so it can be written back.
    /// </summary>
    public class FootnoteLink : XlinkNode
    {
        internal FootnoteLink(XElement footnoteLinkElement)
            : base(footnoteLinkElement)
        {
            Footnotes = new List<Footnote>();
            Locators = new List<Locator>();
            FootnoteArcs = new List<FootnoteArc>();
            foreach (XElement child in footnoteLinkElement.Elements())
            {
                switch (child.Name.LocalName)
                {
                    case "footnote": Footnotes.Add(new Footnote(child)); break;
                    case "loc": Locators.Add(new Locator(child)); break;
                    case "footnoteArc": FootnoteArcs.Add(new FootnoteArc(child)); break;
                }
            }
        }

        public List<Footnote> Footnotes { get; private set; }

        public List<Locator> Locators { get; private set; }

        public List<FootnoteArc> FootnoteArcs { get; private set; }
    }

    /// <summary>
    /// A link:footnote resource.
    /// </summary>
    public class Footnote : XlinkNode
    {
        internal Footnote(XElement footnoteElement)
            : base(footnoteElement)
        {
            Lang = XbrlUtilities.GetPrefixAttributeValue(footnoteElement, "http://www.w3.org/XML/1998/namespace", "lang");
            Value = footnoteElement.Value;
        }

        public string Lang { get; private set; }

        public string Value { get; private set; }
    }

    /// <summary>
    /// A link:footnoteArc from a fact locator to a footnote.
    /// </summary>
    public class FootnoteArc : XlinkNode
    {
        internal FootnoteArc(XElement footnoteArcElement)
            : base(footnoteArcElement)
        {
        }
    }
}
