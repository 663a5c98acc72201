using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Linq;
using System.IO;
using System.Xml;
using System.Xml.XPath;

namespace XBRLKernel
{
    /// <summary>
    /// Xrbl instance class consists of basic xbrl instance utilities.
    /// This class shall be used as an entry point to XBRL Financial Reporting Library.
    /// </summary>
    public partial class XbrlInstance
    {
        /// <summary>
        /// Private constructor.
        /// </summary>
        private XbrlInstance()
        {
        }

        /// <summary>
        /// Initializes instance objects with the given XBRL instance file.
        /// </summary>
        /// <param name="file">An XBRL instance file name.</param>
        public XbrlInstance(string file)
        {
            // A missing or malformed file, or one whose taxonomy can't be read, throws to the
            // caller.
            Taxonomy = XbrlTaxonomy.LoadFromXbrlInstance(file);
            using (XmlReader reader = XmlReader.Create(file))
            {
                XElement rootElement = XElement.Load(reader);
                NamespaceManager = XbrlUtilities.GetNamespaceManager(rootElement, reader.NameTable);
                // Facts are read last. Contexts, units and footnote links are already filled
                // when Fact.Parse receives this instance.
                ReadFootnoteLinks(rootElement);
                ReadContexts(rootElement);
                ReadUnits(rootElement);
                ReadFacts(rootElement);
            }
        }

        /// <summary>
        /// Creates a XbrlIstance object with given list of taxonomy files.
        /// This method returns XbrlInstance object which contains XbrlTaxonomy but not actual facts.
        /// </summary>
        /// <param name="taxonomyFilePaths">A list of taxonomy file paths.</param>
        /// <returns>XbrlInstance object with XbrlTaxonomy.</returns>
        public static XbrlInstance CreateFromTaxonomy(params string[] taxonomyFilePaths)
        {
            // The lists start empty, so the write and trim methods can run before any facts are
            // added. NamespaceManager stays null here.
            return new XbrlInstance
            {
                Taxonomy = XbrlTaxonomy.GetXbrlTaxonomy(taxonomyFilePaths), 
                Contexts = new List<Context>(),
                Units = new List<Unit>(),
                Facts = new List<Fact>(),
                FootnoteLinks = new List<FootnoteLink>()
            };
        }

        /// <summary>
        /// Gets taxonomy object used in the XBRL instance.
        /// </summary>
        public XbrlTaxonomy Taxonomy { get; private set; }

        /// <summary>
        /// Gets a list of Context objects in the XBRL instance.
        /// </summary>
        public List<Context> Contexts { get; private set; }

        /// <summary>
        /// Gets a list of Unit objects in the XBRL instance.
        /// </summary>
        public List<Unit> Units { get; private set; }

        /// <summary>
        /// Gets a list of Fact objects in the XBRL instance.
        /// </summary>
        public List<Fact> Facts { get; private set; }

        /// <summary>
        /// Gets a list of FootnoteLinks in the XBRL instance.
        /// </summary>
        public List<FootnoteLink> FootnoteLinks { get; private set; }

        /// <summary>
        /// Gets the namespace manager of the XBRL instance.
        /// </summary>
        public XmlNamespaceManager NamespaceManager { get; private set; }

        /// <summary>
        /// Read context from root element of XBRL instance.
        /// </summary>
        /// <param name="rootElement">Root element of XBRL instance document.</param>
        private void ReadContexts(XElement rootElement)
        {
            // The list is created before the loop, so a document without contexts gives an empty
            // list, not null.
            Contexts = new List<Context>();
            // Contexts are matched by namespace, so any prefix bound to the instance namespace,
            // or the default namespace, works.
            // Contexts at any depth below the root are selected.
            foreach (XElement contextElement in rootElement.Descendants(XName.Get("context", "http://www.xbrl.org/2003/instance")))
            {
                Contexts.Add(new Context(contextElement, NamespaceManager, this));
            }
        }

        private void ReadUnits(XElement rootElement)
        {
            Units = new List<Unit>();
            foreach (XElement unitElement in rootElement.Descendants(XName.Get("unit", "http://www.xbrl.org/2003/instance")))
            {
                Units.Add(new Unit(unitElement, NamespaceManager));
            }
        }

        private void ReadFootnoteLinks(XElement rootElement)
        {
            FootnoteLinks = new List<FootnoteLink>();
            string prefix = NamespaceManager.LookupPrefix("http://www.xbrl.org/2003/linkbase");
            foreach (XElement footnoteLinkElement in rootElement.XPathSelectElements(String.Format("//{0}:footnoteLink", prefix), NamespaceManager))
            {
                FootnoteLinks.Add(new FootnoteLink(footnoteLinkElement));
            }
        }

        /// <summary>
        /// Read items and tuples from root element of XBRL instance document.
        /// </summary>
        /// <param name="rootElement">The root element of XBRL instance document.</param>
        private void ReadFacts(XElement rootElement)
        {
            Facts = new List<Fact>();
            // Only direct children of the root are examined. Fact.Parse returns null for non-fact
            // elements such as contexts and units, and those are skipped.
            foreach (XElement item in rootElement.Elements())
            {
                Fact fact = Fact.Parse(this, item);
                if (fact != null)
                {
                    Facts.Add(fact);
                }
            }
        }

        /// <summary>
        /// Locates an element using given xlink:locator.
        /// </summary>
        /// <param name="locator">xlink:locator</param>
        /// <returns>Element the locator refers.</returns>
        internal Element LocateElement(Locator locator)
        {
            // Schemas are searched in list order, and the first schema that resolves the locator
            // wins.
            foreach (XbrlSchema schema in Taxonomy.Schemas)
            {
                Element element = schema.LocateElement(locator);
                if (element != null)
                {
                    return element;
                }
            }

            // The exception is thrown only when no schema resolves the locator.
            throw new XbrlException("NoMatchingElementForLocatorWithHrefResourceId:" + locator.HrefResourceId);
        }

        /// <summary>
        /// Converts this object into an XmlDocument instance.
        /// </summary>
        /// <returns>An XML representation of the XBRL instance.</returns>
        public XmlDocument ToXml()
        {
            XmlDocument doc = new XmlDocument();
            //set xml declaration
            XmlDeclaration xmldecl = doc.CreateXmlDeclaration("1.0", "UTF-8", null);
            // The declaration is appended before the root element so it comes first in the
            // document.
            doc.AppendChild(xmldecl); //append xml declaration to child of xml document

            XmlNamespaceManager nm = GenerateNamespaceManager();
            // nm is null when there is no taxonomy or it has no schemas. Then the result holds
            // only the XML declaration.
            if (nm != null)
            {
                //create xbrl element
                XmlElement rootElement = GenerateRootElement(doc, nm);

                // Children are appended in this order: schemaRef, footnoteLink, context, unit,
                // then facts.
                GenerateSchemaRefElement(rootElement, nm);
                GenerateFootnoteLinkElements(rootElement, nm);
                GenerateContextElements(rootElement, nm);
                GenerateUnitElements(rootElement, nm);
                GenerateFactElements(rootElement, nm);
                // The transform replaces the document's content. If it fails, the error is
                // swallowed and the document is left as built.
                XmlRemoveUnusedNamespaces(ref doc);
                // This runs after the namespace cleanup, so xmlns:iso4217 is declared on the root
                // even when that cleanup removed it.
                AddISO4217NamespacePrefix(doc, nm);
            }

            return doc;

        }

        public void XmlRemoveUnusedNamespaces(ref XmlDocument xmlDocument)
        {
            try
            {
                System.Xml.Xsl.XslCompiledTransform xslt = new System.Xml.Xsl.XslCompiledTransform();
                XmlReader xmlReader =
                    XmlReader.Create(new StringReader(Properties.Resources.RemoveUnusedNamespaces));

                xslt.Load(xmlReader);

                XmlWriterSettings writerSettings = new XmlWriterSettings();
                writerSettings.Indent = false;
                writerSettings.NewLineHandling = NewLineHandling.None;
                writerSettings.NewLineOnAttributes = false;
                writerSettings.ConformanceLevel = ConformanceLevel.Document;

                using (MemoryStream ms = new MemoryStream())
                {
                    using (StreamReader sr = new StreamReader(ms))
                    {

                        using (XmlWriter xmlWriter = XmlWriter.Create(ms, writerSettings))
                        {
                            // Only the document element is passed to the transform, so the XML
                            // declaration created earlier is not part of the input.
                            XmlReader xmlReader2 = new XmlTextReader(new StringReader(xmlDocument.DocumentElement.OuterXml));
                            xslt.Transform(xmlReader2, xmlWriter);
                            // The stream is rewound so the reader reads the transform output from
                            // its start.
                            ms.Position = 0;
                            // LoadXml replaces all of the document's content with the transformed
                            // text. The caller's reference stays the same object.
                            xmlDocument.LoadXml(sr.ReadToEnd());
                        }
                    }
                }
            }
            catch {}
        }

        public void AddISO4217NamespacePrefix(XmlDocument xmlDocument, XmlNamespaceManager nm)
        {
            bool isoPrefixFound = false;
            // The check matches any root attribute with local name iso4217, which covers the
            // xmlns:iso4217 declaration.
            foreach(var attr in xmlDocument.DocumentElement.Attributes)
            {
                XmlAttribute xmlAttribute = attr as XmlAttribute;
                if(xmlAttribute.LocalName == "iso4217")
                {
                    isoPrefixFound = true; // found
                    break;
                }
            }

            if(!isoPrefixFound)
            {
                //add missing ISO prefix
                xmlDocument.DocumentElement.SetAttribute(
                    String.Format("xmlns:{0}", "iso4217"),
                    nm.LookupNamespace("iso4217"));
            }
        }

        /// <summary>
        /// Generate root element of XBRL instance document.
        /// </summary>
        /// <param name="doc">An XmlDocument of the XBRL instance.</param>
        /// <param name="nm">XmlNamespaceManager of the XBRL instance.</param>
        /// <returns>The root element of XBRL instance document.</returns>
        private XmlElement GenerateRootElement(XmlDocument doc, XmlNamespaceManager nm)
        {
            //create xbrl element
            XmlElement rootElement = doc.CreateElement("xbrl", "http://www.xbrl.org/2003/instance");
            
            //add namespace attributes
            foreach (string prefix in nm)
            {
                // An empty prefix is the default namespace, and it is always written as the
                // instance namespace.
                if (!String.IsNullOrEmpty(prefix))
                {
                    // The manager always lists the xmlns prefix, which cannot be declared as an
                    // attribute.
                    if (prefix != "xmlns")
                    {
                        rootElement.SetAttribute(
                            String.Format("xmlns:{0}", prefix),
                            nm.LookupNamespace(prefix));
                    }
                }
                else
                {
                    rootElement.SetAttribute(
                        "xmlns",
                        "http://www.xbrl.org/2003/instance");
                }
            }

            //set schema location
            List<string> schemaLocations = new List<string>();
            foreach (XbrlSchema schema in Taxonomy.RootSchemas)
            {
                // Each pair is the schema's target namespace followed by its location.
                schemaLocations.Add(String.Format("{0} {1}", schema.TargetNamespace, schema.Location.Location));
            }
            // schemaLocation holds space-separated pairs of namespace and location, one pair per
            // root schema.
            string schemaLocation = String.Join(" ", schemaLocations.ToArray());
            rootElement.SetAttribute(
                "schemaLocation",
                "http://www.w3.org/2001/XMLSchema-instance",
                schemaLocation);

            //append root element to document
            doc.AppendChild(rootElement);

            return rootElement;
        }

        /// <summary>
        /// Generate schemaRef elements of XBRL instance document.
        /// </summary>
        /// <param name="rootElement">The root element of XBRL instance document.</param>
        /// <param name="nm">XmlNamespaceManager of the XBRL instance.</param>
        private void GenerateSchemaRefElement(XmlElement rootElement, XmlNamespaceManager nm)
        {
            // The prefix comes from the generated manager, which always maps link to the linkbase
            // namespace.
            string prefix = nm.LookupPrefix("http://www.xbrl.org/2003/linkbase");
            foreach (var schema in Taxonomy.RootSchemas)
            {
                //create schemaRef element
                XmlElement schemaRef = rootElement.OwnerDocument.CreateElement(
                    prefix,
                    "schemaRef",
                    "http://www.xbrl.org/2003/linkbase"
                    );
                schemaRef.SetAttribute("href", "http://www.w3.org/1999/xlink", schema.Location.Location); //set href
                schemaRef.SetAttribute("type", "http://www.w3.org/1999/xlink", "simple"); //set type
                rootElement.AppendChild(schemaRef); //append schemaRef to rootElement
            }
        }

        /// <summary>
        /// Generate context elements of XBRL instance document.
        /// </summary>
        /// <param name="rootElement">The root element of XBRL instance document.</param>
        /// <param name="nm">XmlNamespaceManager of the XBRL instance.</param>
        private void GenerateContextElements(XmlElement rootElement, XmlNamespaceManager nm)
        {
            if (this.Contexts == null)
            {
                return;
            }

            XmlDocument doc = rootElement.OwnerDocument;

            //generate context elements.
            foreach (var context in Contexts)
            {
                XmlElement contextElement = doc.CreateElement("context", "http://www.xbrl.org/2003/instance");
                contextElement.SetAttribute("id", context.Id);
                rootElement.AppendChild(contextElement);

                //entity
                if (context.Entity != null)
                {
                    XmlElement entity = doc.CreateElement("entity", "http://www.xbrl.org/2003/instance");
                    contextElement.AppendChild(entity);

                    //identifier
                    if (context.Entity.Identifier != null && context.Entity.Identifier != null)
                    {
                        XmlElement identifier = doc.CreateElement("identifier", "http://www.xbrl.org/2003/instance");
                        entity.AppendChild(identifier);
                        identifier.SetAttribute("scheme", context.Entity.Identifier.Scheme);
                        identifier.InnerText = context.Entity.Identifier.Value;
                    }

                    //segment
                    if (context.Entity.Segment != null)
                    {
                        // The segment is added as raw XML text, and the entity content is
                        // reparsed. Segment XML must be well formed, and its prefixes must resolve
                        // at this point.
                        entity.InnerXml = entity.InnerXml + context.Entity.Segment.Xml;
                    }
                }

                //period
                if (context.Period != null)
                {
                    XmlElement period = doc.CreateElement("period", "http://www.xbrl.org/2003/instance");
                    contextElement.AppendChild(period);

                    // A period type other than these three leaves an empty period element.
                    if (context.Period.Type == Enums.ContextPeriodType.Instant)
                    {
                        XmlElement instant = doc.CreateElement("instant", "http://www.xbrl.org/2003/instance");
                        // Only the date part is written, so any time of day is dropped.
                        instant.InnerText = context.Period.InstantDate.ToString("yyyy-MM-dd");
                        period.AppendChild(instant);
                    }
                    else if (context.Period.Type == Enums.ContextPeriodType.Duration)
                    {
                        XmlElement startDate = doc.CreateElement("startDate", "http://www.xbrl.org/2003/instance");
                        startDate.InnerText = context.Period.StartDate.ToString("yyyy-MM-dd");
                        period.AppendChild(startDate);

                        XmlElement endDate = doc.CreateElement("endDate", "http://www.xbrl.org/2003/instance");
                        endDate.InnerText = context.Period.EndDate.ToString("yyyy-MM-dd");
                        period.AppendChild(endDate);
                    }
                    else if (context.Period.Type == Enums.ContextPeriodType.Forever)
                    {
                        XmlElement forever = doc.CreateElement("forever", "http://www.xbrl.org/2003/instance");
                        period.AppendChild(forever);
                    }
                }

                //scenario
                if (context.Scenario != null)
                {
                    // The scenario is appended as raw XML after entity and period, and the whole
                    // context content is reparsed.
                    contextElement.InnerXml = contextElement.InnerXml + context.Scenario.Xml;
                }
            }

        }

        /// <summary>
        /// Generate unit elements of XBRL instance document.
        /// </summary>
        /// <param name="rootElement">The root element of XBRL instance document.</param>
        /// <param name="nm">XmlNamespaceManager of the XBRL instance.</param>
        private void GenerateUnitElements(XmlElement rootElement, XmlNamespaceManager nm)
        {
            if (this.Units == null)
            {
                return;
            }

            XmlDocument doc = rootElement.OwnerDocument;

            foreach (Unit unit in Units)
            {
                XmlElement unitElement = doc.CreateElement("unit", "http://www.xbrl.org/2003/instance");
                unitElement.SetAttribute("id", unit.Id);
                rootElement.AppendChild(unitElement);

                if (unit.IsRatio)
                {
                    //divide element
                    XmlElement divideElement = doc.CreateElement("divide", "http://www.xbrl.org/2003/instance");
                    unitElement.AppendChild(divideElement);
                    //unitNumerator element
                    XmlElement numeratorElement = doc.CreateElement("unitNumerator", "http://www.xbrl.org/2003/instance");
                    divideElement.AppendChild(numeratorElement);

                    // For a ratio unit, Value is expected to be a Ratio. A non-ratio unit's Value
                    // is expected to be a Measure.
                    Ratio ratio = (unit.Value as Ratio);
                    //measure elements (numerator)
                    foreach (Measure measure in ratio.UnitNumerator)
                    {
                        XmlElement measureElement = doc.CreateElement("measure", "http://www.xbrl.org/2003/instance");
                        numeratorElement.AppendChild(measureElement);
                        measureElement.InnerText = GetXmlQualifiedNameString(measure.Value, nm); //set measure value
                    }

                    //unitDenominator
                    XmlElement denominatorElement = doc.CreateElement("unitDenominator", "http://www.xbrl.org/2003/instance");
                    divideElement.AppendChild(denominatorElement);
                    //measure elements (denominator)
                    foreach (Measure measure in ratio.UnitDenominator)
                    {
                        XmlElement measureElement = doc.CreateElement("measure", "http://www.xbrl.org/2003/instance");
                        denominatorElement.AppendChild(measureElement);
                        measureElement.InnerText = GetXmlQualifiedNameString(measure.Value, nm); //set measure value
                    }
                }
                else
                {
                    //measure
                    XmlElement measureElement = doc.CreateElement("measure", "http://www.xbrl.org/2003/instance");
                    unitElement.AppendChild(measureElement);
                    measureElement.InnerText = GetXmlQualifiedNameString((unit.Value as Measure).Value, nm);   
                }
            }

        }

        /// <summary>
        /// Returns a string of 'prefix:localName' from given XmlQualifiedName.
        /// </summary>
        /// <param name="name">A namespace qualified name</param>
        /// <param name="nm">XmlNamespaceManager</param>
        /// <returns>A string of 'prefix:localName'</returns>
        private string GetXmlQualifiedNameString(XmlQualifiedName name, XmlNamespaceManager nm)
        {
            // A name whose namespace has no prefix in nm is written as its bare local name,
            // without a prefix.
            if (!String.IsNullOrEmpty(name.Namespace))
            {
                string prefix = nm.LookupPrefix(name.Namespace);
                if (String.IsNullOrEmpty(prefix))
                {
                    return name.Name;
                }
                return String.Format("{0}:{1}", prefix, name.Name);
            }
            return name.Name;
        }

        /// <summary>
        /// Generate fact elements of XBRL instance document.
        /// </summary>
        /// <param name="rootElement">The root element of XBRL instance document.</param>
        /// <param name="nm">XmlNamespaceManager of the XBRL instance.</param>
        private void GenerateFactElements(XmlElement rootElement, XmlNamespaceManager nm)
        {
            if (this.Facts == null)
            {
                return;
            }

            XmlDocument doc = rootElement.OwnerDocument;

            foreach (var item in Facts)
            {
                // Facts that are neither Item nor Tuple are not written.
                if (item is Item) //if it is an Item object
                {
                    Item i = item as Item;
                    GenerateItemElement(rootElement, nm, i);
                }
                else if (item is Tuple) //if it is an Tuple object
                {
                    Tuple t = item as Tuple;
                    GenerateTupleElement(rootElement, nm, t);
                }
            }
        }

        /// <summary>
        /// Generate a tuple element of XBRL instance document.
        /// </summary>
        /// <param name="parentElement">The parent element of the tuple.</param>
        /// <param name="nm">XmlNamespaceManager of the XBRL instance.</param>
        /// <param name="tuple">The tuple to generate an element from.</param>
        private void GenerateTupleElement(XmlElement parentElement, XmlNamespaceManager nm, Tuple tuple)
        {
            XmlDocument doc = parentElement.OwnerDocument;

            //create element
            string prefix = nm.LookupPrefix(tuple.Namespace);
            // The prefix is looked up from the generated manager. A namespace not declared there
            // gets a null prefix.
            XmlElement element = doc.CreateElement(prefix, tuple.Name, tuple.Namespace);
            parentElement.AppendChild(element);
            if (!String.IsNullOrEmpty(tuple.Id))
            {
                element.SetAttribute("id", tuple.Id);
            }

            //append child tuple and items.
            if (tuple.Facts != null)
            {
                foreach (var fact in tuple.Facts)
                {
                    if (fact is Item) //if it is an Item object
                    {
                        GenerateItemElement(element, nm, fact as Item);
                    }
                    else if (fact is Tuple) //if it is an Tuple object
                    {
                        GenerateTupleElement(element, nm, fact as Tuple);
                    }
                }
            }
        }

        /// <summary>
        /// Generate a xbrli:item element of XBRL instance document as a child element of parentElement.
        /// </summary>
        /// <param name="parentElement">The parent element of the xbrli:item</param>
        /// <param name="nm">XmlNamespaceManager of the XBRL instance.</param>
        /// <param name="item">The item to generate an element from.</param>
        private void GenerateItemElement(XmlElement parentElement, XmlNamespaceManager nm, Item item)
        {
            XmlDocument doc = parentElement.OwnerDocument;

            //create element
            string prefix = nm.LookupPrefix(item.Namespace);
            XmlElement element = doc.CreateElement(prefix, item.Name, item.Namespace);
            parentElement.AppendChild(element);
            if (!String.IsNullOrEmpty(item.Id))
            {
                element.SetAttribute("id", item.Id);
            }

            // The ContextRef object takes precedence over ContextRefName. For units the order is
            // reversed: the name wins over the object.
            if (item.ContextRef != null)
            {
                element.SetAttribute("contextRef", item.ContextRef.Id);
            }
            else
            {
                element.SetAttribute("contextRef", item.ContextRefName);
            }

            //unitRef attribute
            if (!String.IsNullOrEmpty(item.UnitRefName))
            {
                element.SetAttribute("unitRef", item.UnitRefName);
            }
            else if (item.UnitRef != null)
            {
                element.SetAttribute("unitRef", item.UnitRef.Id);
            }

            //decimals attribute
            if (item.DecimalsSpecified)
            {
                // INF takes precedence over any numeric decimals value whenever decimals is
                // specified.
                if (item.InfiniteDecimals)
                {
                    element.SetAttribute("decimals", "INF");
                }
                else
                {
                    element.SetAttribute("decimals", item.Decimals.ToString());
                }
            }

            //precision attribute
            if (item.PrecisionSpecified)
            {
                // INF takes precedence over any numeric precision value whenever precision is
                // specified.
                if (item.InfinitePrecision)
                {
                    element.SetAttribute("precision", "INF");
                }
                else
                {
                    element.SetAttribute("precision", item.Precision.ToString());
                }
            }

            //nill attribute
            if (item.NilSpecified)
            {
                element.SetAttribute("nil", "http://www.w3.org/2001/XMLSchema-instance", "true");
            }

            // The value is set as text, so markup characters are escaped rather than parsed.
            element.InnerText = item.Value;
        }

        /// <summary>
        /// Generate footnote linkbase of XBRL instance document.
        /// </summary>
        /// <param name="rootElement">The root element of XBRL instance document.</param>
        /// <param name="nm">XmlNamespaceManager of the XBRL instance.</param>
        private void GenerateFootnoteLinkElements(XmlElement rootElement, XmlNamespaceManager nm)
        {
            if(FootnoteLinks == null)
            {
                return;
            }

            XmlDocument doc = rootElement.OwnerDocument;

            string linkPrefix = nm.LookupPrefix("http://www.xbrl.org/2003/linkbase");
            string xlinkPrefix = nm.LookupPrefix("http://www.w3.org/1999/xlink");
            foreach(var footnoteLink in FootnoteLinks)
            {
                XmlElement footnoteLinkElement = doc.CreateElement(linkPrefix, "footnoteLink", "http://www.xbrl.org/2003/linkbase");
                rootElement.AppendChild(footnoteLinkElement);
                // Attributes are set in the xlink namespace and take the prefix that namespace has
                // on the root.
                footnoteLinkElement.SetAttribute("type", "http://www.w3.org/1999/xlink", footnoteLink.TypeAttributeValue);
                footnoteLinkElement.SetAttribute("title", "http://www.w3.org/1999/xlink", footnoteLink.Title);
                footnoteLinkElement.SetAttribute("role", "http://www.w3.org/1999/xlink", footnoteLink.Role);

                //footnotes
                if(footnoteLink.Footnotes != null)
                {
                    foreach(Footnote footnote in footnoteLink.Footnotes)
                    {
                        XmlElement footnoteElement = doc.CreateElement(linkPrefix, "footnote", "http://www.xbrl.org/2003/linkbase");
                        footnoteLinkElement.AppendChild(footnoteElement);
                        footnoteElement.SetAttribute("type", "http://www.w3.org/1999/xlink", footnote.TypeAttributeValue);
                        footnoteElement.SetAttribute("label", "http://www.w3.org/1999/xlink", footnote.Label);
                        footnoteElement.SetAttribute("role", "http://www.w3.org/1999/xlink", footnote.Role);
                        // The lang attribute is written in the XML namespace, so it serializes as
                        // xml:lang.
                        footnoteElement.SetAttribute("lang", "http://www.w3.org/XML/1998/namespace", footnote.Lang);
                        footnoteElement.InnerText = footnote.Value;
                    }
                }

                //locators
                if(footnoteLink.Locators != null)
                {
                    foreach(Locator locator in footnoteLink.Locators)
                    {
                        XmlElement locatorElement = doc.CreateElement(linkPrefix, "loc", "http://www.xbrl.org/2003/linkbase");
                        footnoteLinkElement.AppendChild(locatorElement);
                        locatorElement.SetAttribute("type", "http://www.w3.org/1999/xlink", locator.TypeAttributeValue);
                        locatorElement.SetAttribute("label", "http://www.w3.org/1999/xlink", locator.Label);
                        locatorElement.SetAttribute("href", "http://www.w3.org/1999/xlink", locator.Href);
                    }
                }

                //footnoteArcs
                if(footnoteLink.FootnoteArcs != null)
                {
                    foreach(FootnoteArc footnoteArc in footnoteLink.FootnoteArcs)
                    {
                        XmlElement footnoteArcElement = doc.CreateElement(linkPrefix, "footnoteArc", "http://www.xbrl.org/2003/linkbase");
                        footnoteLinkElement.AppendChild(footnoteArcElement);
                        footnoteArcElement.SetAttribute("type", "http://www.w3.org/1999/xlink", footnoteArc.TypeAttributeValue);
                        footnoteArcElement.SetAttribute("from", "http://www.w3.org/1999/xlink", footnoteArc.From);
                        footnoteArcElement.SetAttribute("to", "http://www.w3.org/1999/xlink", footnoteArc.To);
                        footnoteArcElement.SetAttribute("title", "http://www.w3.org/1999/xlink", footnoteArc.Title);
                        footnoteArcElement.SetAttribute("arcrole", "http://www.w3.org/1999/xlink", footnoteArc.ArcRole);
                    }
                }
            }
        }

        /// <summary>
        /// Generates a XmlNamespaceManager which contains all namespaces in the taxonomy.
        /// </summary>
        /// <returns>XmlNamespaceManager</returns>
        public XmlNamespaceManager GenerateNamespaceManager()
        {
            XmlNamespaceManager nm = null;
           
            if (Taxonomy != null && Taxonomy.Schemas != null)
            {
                foreach (XbrlSchema schema in Taxonomy.Schemas)
                {
                    // The name table is taken from the first schema. Prefixes are copied into nm
                    // from every schema, the first one included.
                    if (nm == null)
                    {
                        nm = new XmlNamespaceManager(schema.NamespaceManager.NameTable);
                    }
                    foreach (string prefix in schema.NamespaceManager)
                    {
                        string ns = schema.NamespaceManager.LookupNamespace(prefix);
                        // When several schemas use the same prefix, the first mapping found is
                        // kept. The reserved xmlns prefix is skipped.
                        if (!nm.HasNamespace(prefix) && prefix != "xmlns")
                        {
                            // Errors from AddNamespace are ignored, so a prefix that cannot be
                            // added is simply left out.
                            try
                            {
                                nm.AddNamespace(prefix, ns);
                            }
                            catch
                            { }
                        }
                    }
                }

                // These fixed mappings are added after the schema prefixes and replace any schema
                // mapping for the same prefix.
                nm.AddNamespace("", "http://www.xbrl.org/2003/instance");
                nm.AddNamespace("iso4217", "http://www.xbrl.org/2003/iso4217");
                nm.AddNamespace("xsi", "http://www.w3.org/2001/XMLSchema-instance");
                nm.AddNamespace("link", "http://www.xbrl.org/2003/linkbase");
                nm.AddNamespace("xlink", "http://www.w3.org/1999/xlink");
            }
            return nm;
        }

        /// <summary>
        /// The instance is round-tripped through a temporary file. The result is null when saving
        /// or loading throws.
        /// </summary>
        public XbrlInstance TryClone()
        {
            XmlDocument xmlDoc = ToXml();
            string tempFile = Path.GetTempFileName();
            try
            {
                xmlDoc.Save(tempFile);
                return new XbrlInstance(tempFile);
            }
            catch { }
            finally
            {
                // The temporary file is deleted on success and on failure, and delete errors are
                // ignored.
                try
                {
                    if (File.Exists(tempFile))
                    {
                        File.Delete(tempFile);
                    }
                }
                catch { }
            }
            return null;
        }

        /// <summary>
        /// Returns all of the item contained in the Xbrl instance.
        /// </summary>
        /// <returns>A list of Item object</returns>
        public List<Item> FetchAllItems()
        {
            return XbrlUtilities.FetchAllItems(this.Facts);
        }

        /// <summary>
        /// Trim the Xbrl instance object.
        /// </summary>
        public void Trim()
        {
            // Blank items are removed first, so contexts and units used only by blank items are
            // dropped in the next two steps.
            RemoveBlankItems();
            RemoveUnusedContext();
            RemoveUnusedUnit();
            OrderTupleFacts();
        }

        public void RemoveUnusedContext()
        {
            List<Item> items = FetchAllItems();

            //unused context
            List<Context> removeContexts = new List<Context>();
            foreach (Context context in this.Contexts)
            {
                // Matching follows the written contextRef: the ContextRef object when set,
                // otherwise ContextRefName.
                if (!items.Any<Item>(i => (i.ContextRef != null ? i.ContextRef.Id : i.ContextRefName) == context.Id))
                {
                    removeContexts.Add(context);
                }
            }

            // Removal happens after the scan, because a List cannot be changed while it is being
            // enumerated.
            foreach (Context context in removeContexts)
            {
                this.Contexts.Remove(context);
            }
        }

        public void RemoveUnusedUnit()
        {
            List<Item> items = FetchAllItems();

            //unused units
            List<Unit> removeUnits = new List<Unit>();
            foreach (Unit unit in this.Units)
            {
                // Matching is on UnitRefName only. An item that sets UnitRef but not the name does
                // not keep its unit.
                if (!items.Any<Item>(i => i.UnitRefName == unit.Id))
                {
                    removeUnits.Add(unit);
                }
            }

            foreach (Unit unit in removeUnits)
            {
                this.Units.Remove(unit);
            }

        }

        public void RemoveBlankItems()
        {
            RemoveBlankItems(Facts);
        }

        public static void RemoveBlankItems(List<Fact> facts)
        {
            List<Fact> removeFact = new List<Fact>();
            foreach (Fact fact in facts)
            {
                if (fact is Item)
                {
                    Item item = fact as Item;
                    // Both null and empty values count as blank, so such items are removed even
                    // when they are nil.
                    if (String.IsNullOrEmpty(item.Value))
                    {
                        removeFact.Add(item);
                    }
                }
                else if (fact is Tuple)
                {
                    Tuple tuple = fact as Tuple;
                    // Nested tuples are cleaned first, so a tuple left empty by that cleaning is
                    // removed here too. tuple.Facts must not be null.
                    RemoveBlankItems(tuple.Facts);
                    if (tuple.Facts.Count == 0)
                    {
                        removeFact.Add(tuple);
                    }
                }
            }
            foreach (Fact fact in removeFact)
            {
                facts.Remove(fact);
            }
        }

        public void OrderTupleFacts()
        {
            if (Facts != null)
            {
                OrderTupleFacts(Facts);
            }
        }

        /// <summary>
        /// Order all tuples in the taxonomy
        /// </summary>
        /// <param name="facts">List</param>
        private void OrderTupleFacts(List<Fact> facts)
        {
            // Only tuples directly in the list are ordered. The tuple overload does not recurse,
            // so nested tuples keep their order.
            foreach (Fact fact in facts)
            {
                if (fact is Tuple)
                {
                    OrderTupleFacts(fact as Tuple);
                }
            }
        }

        /// <summary>
        /// Order facts with in a tuple
        /// </summary>
        /// <param name="tuple">Tuple</param>
        private void OrderTupleFacts(Tuple tuple)
        {
            // Children named in the schema sequence are moved to the end of the list in sequence
            // order, and children not in the sequence stay in front. Example: sequence [A, B] with
            // children [B1, X, A1, B2] gives [X, A1, B1, B2].
            Element element = Taxonomy.GetElement(tuple.Name);
            // A tuple whose element has no sequence, or an empty one, keeps its children in their
            // current order.
            if (element.Sequence != null && element.Sequence.Elements != null && element.Sequence.Elements.Count > 0)
            {
                List<Fact> facts = new List<Fact>(tuple.Facts.Count);
                foreach (SequenceElement seqEle in element.Sequence.Elements)
                {
                    facts.AddRange(tuple.Facts.Where(f => f.QualifiedName == seqEle.Ref));
                    tuple.Facts.RemoveAll(f => f.QualifiedName == seqEle.Ref);
                }
                tuple.Facts.AddRange(facts);
            }
        }
    }

    /// <summary>
    /// XbrlLinkbase consists of all linkbase in a taxonomy.
    /// This class is used internally.
    /// </summary>
    public class XbrlLinkbase
    {
        /// <summary>
        /// Initializes XbrlLinkbase with the given linkbase file names.
        /// </summary>
        /// <param name="linkbaseFileNames">A list of linkbase file names</param>
        internal XbrlLinkbase(List<String> linkbaseFileNames)
        {
            CalculationLinks = new List<CalculationLink>();
            DefinitionLinks = new List<DefinitionLink>();
            LabelLinks = new List<LabelLink>();
            PrsentationLinks = new List<PresentationLink>();
            ExistenceAssertions = new List<ExistenceAssertion>();
            ValueAssertions = new List<ValueAssertion>();
            // Links from all files are merged into one list per kind, in file order.
            foreach (string linkbaseFileName in linkbaseFileNames)
            {
                XbrlLink link = XbrlLink.Get(linkbaseFileName);
                CalculationLinks.AddRange(link.CalculationLinks);
                DefinitionLinks.AddRange(link.DefinitionLinks);
                LabelLinks.AddRange(link.LabelLinks);
                PrsentationLinks.AddRange(link.PrsentationLinks);
                ExistenceAssertions.AddRange(link.ExistenceAssertions);
                ValueAssertions.AddRange(link.ValueAssertions);
            }
        }

        /// <summary>
        /// Gets presentation links.
        /// </summary>
        public List<PresentationLink> PrsentationLinks { get; private set; }

        /// <summary>
        /// Gets definition links.
        /// </summary>
        public List<DefinitionLink> DefinitionLinks { get; private set; }
        /// <summary>
        /// Gets calculation links.
        /// </summary>
        public List<CalculationLink> CalculationLinks { get; private set; }
        /// <summary>
        /// Gets label links.
        /// </summary>
        public List<LabelLink> LabelLinks { get; private set; }
        /// <summary>
        /// Gets existence assertions.
        /// </summary>
        public List<ExistenceAssertion> ExistenceAssertions { get; private set; }
        /// <summary>
        /// Gets value assertions.
        /// </summary>
        public List<ValueAssertion> ValueAssertions { get; private set; }
    }

}
