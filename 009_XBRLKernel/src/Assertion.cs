/*
 * Loads an assertion and everything linked to it inside the same parent link, and later turns its
 * messages into plain text. AssertionBase first reads the assertion's own attributes. It then
 * follows variable arcs to fact variables, each variable's filter arcs to its concept, general,
 * aspect-cover, dimension, period and scenario filters, and generic arcs to messages and
 * preconditions, all matched by xlink label through XPath. AssertionResult pairs an assertion with
 * the facts it was evaluated on and a satisfied flag. Its Message picks the matching message,
 * fills {$name} placeholders with fact values and strips HTML.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;

namespace XBRLKernel
{
    public abstract class AssertionBase
    {
        /// <summary>
        /// ReadAttrs must run before ReadArcs, because every arc query matches xlink:from against
        /// Label.
        /// </summary>
        public AssertionBase(XElement element, XmlNamespaceManager namespaceManager)
        {
            ReadAttrs(element);

            ReadArcs(element, namespaceManager);
        }

        private void ReadAttrs(XElement element)
        {
            Label = XbrlUtilities.GetXlinkAttributeValue(element, "label");

            Title = XbrlUtilities.GetXlinkAttributeValue(element, "title");

            Id = XbrlUtilities.GetAttributeValue(element, "id");

            Test = XbrlUtilities.GetAttributeValue(element, "test");

            AspectModel = XbrlUtilities.GetAttributeValue(element, "aspectModel");

            ImplicitFiltering = XbrlUtilities.GetBooleanAttributeValue(element, "implicitFiltering");

        }

        private void ReadArcs(XElement element, XmlNamespaceManager namespaceManager)
        {
            // Every list is created fresh here, so after construction none of them is null, even
            // when nothing matches.
            Messages = new List<Message>();
            VariableArcs = new List<VariableArc>();
            VariableFilterArcs = new List<VariableFilterArc>();
            FactVariables = new List<FactVariable>();
            Arcs = new List<Arc>();
            Preconditions = new List<Precondition>();

            // Prefixes are looked up from the manager instead of being fixed. The manager must map
            // each namespace used below for the queries to find anything.
            var prefix = namespaceManager.LookupPrefix("http://xbrl.org/2008/variable");
            var xlinkPrefix = namespaceManager.LookupPrefix("http://www.w3.org/1999/xlink");
            // The leading .// searches only within the parent, so arcs in other links that reuse
            // the label are not picked up. Labels are inserted unescaped, so a
            // label containing an apostrophe breaks the query.
            var varArcVFXPath = string.Format(".//{0}:variableArc[@{1}:from='{2}']", prefix, xlinkPrefix, Label);

            // Any matching element that is not a valid variable-set arc makes VariableArc throw,
            // which aborts the whole assertion load.
            foreach (var arcEle in element.Parent.XPathSelectElements(varArcVFXPath, namespaceManager)) // ex <variable:variableArc xlink:type="arc" xlink:arcrole="http://xbrl.org/arcrole/2008/variable-set" xlink:from="AssertionsTable" xlink:to="wp" name="wp" order="6" />
            {
                var arc = new VariableArc(arcEle);
                VariableArcs.Add(arc);
            }

            // OrderBy is stable, so arcs with equal Order keep document order, and a null Order
            // sorts first; for example, orders 6, null, 2 become null, 2, 6.
            VariableArcs = VariableArcs.OrderBy(va => va.Order).ToList();

            foreach (var varArc in VariableArcs)
            {
                // Variables are found by each arc's to label, so FactVariables follows the sorted
                // arc order. A label that matches several factVariable elements adds each of them.
                var varXPath = string.Format(".//{0}:factVariable[@{1}:label='{2}']", prefix, xlinkPrefix, varArc.To);

                foreach (var fVarEle in element.Parent.XPathSelectElements(varXPath, namespaceManager))
                {
                    var var = new FactVariable(fVarEle);
                    FactVariables.Add(var);

                    // Filter arcs are looked up per variable, so VariableFilterArcs groups the
                    // arcs of each variable in that same order.
                    var varFilterArcXPath = string.Format(".//{0}:variableFilterArc[@{1}:from='{2}']", prefix, xlinkPrefix, var.Label);

                    foreach (var varFilterArcEle in element.Parent.XPathSelectElements(varFilterArcXPath, namespaceManager))
                    {
                        var varFilterArc = new VariableFilterArc(varFilterArcEle);
                        VariableFilterArcs.Add(varFilterArc);

                        var cppName = namespaceManager.LookupPrefix("http://xbrl.org/2008/filter/concept");
                        var conceptNameXPath = string.Format(".//{0}:conceptName[@{1}:label='{2}']", cppName, xlinkPrefix, varFilterArc.To);
                        // Each filter kind is tried against the same to label. When several
                        // elements match, or a later filter arc reaches the same kind, the last
                        // assignment wins.
                        foreach (var conceptNameEle in element.Parent.XPathSelectElements(conceptNameXPath, namespaceManager))
                        {
                            var conceptName = new ConceptName(conceptNameEle, namespaceManager);
                            var.ConceptName = conceptName;
                        }

                        var generalPrefix = namespaceManager.LookupPrefix("http://xbrl.org/2008/filter/general");
                        var generalXPath = string.Format(".//{0}:general[@{1}:label='{2}']", generalPrefix, xlinkPrefix, varFilterArc.To);
                        foreach (var generalEle in element.Parent.XPathSelectElements(generalXPath, namespaceManager))
                        {
                            var general = new General(generalEle);
                            var.General = general;
                        }

                        var aspectCoverPrefix = namespaceManager.LookupPrefix("http://xbrl.org/2010/filter/aspect-cover");
                        var aspectCoverXPath = string.Format(".//{0}:aspectCover[@{1}:label='{2}']", aspectCoverPrefix, xlinkPrefix, varFilterArc.To);
                        foreach (var aspectCoverEle in element.Parent.XPathSelectElements(aspectCoverXPath, namespaceManager))
                        {
                            var aspectCover = new AspectCover(aspectCoverEle, namespaceManager);
                            var.AspectCover = aspectCover;
                        }

                        var explicitDimensionPrefix = namespaceManager.LookupPrefix("http://xbrl.org/2008/filter/dimension");
                        var explicitDimensionXPath = string.Format(".//{0}:explicitDimension[@{1}:label='{2}']", explicitDimensionPrefix, xlinkPrefix, varFilterArc.To);
                        foreach (var explicitDimensionEle in element.Parent.XPathSelectElements(explicitDimensionXPath, namespaceManager))
                        {
                            var explicitDimension = new ExplicitDimension(explicitDimensionEle, namespaceManager);
                            var.ExplicitDimension = explicitDimension;
                        }

                        var instantDurationPrefix = namespaceManager.LookupPrefix("http://xbrl.org/2008/filter/period");
                        var instantDurationXPath = string.Format(".//{0}:instantDuration[@{1}:label='{2}']", instantDurationPrefix, xlinkPrefix, varFilterArc.To);
                        foreach (var instantDurationEle in element.Parent.XPathSelectElements(instantDurationXPath, namespaceManager))
                        {
                            var instantDuration = new InstantDuration(instantDurationEle, namespaceManager);
                            var.InstantDuration = instantDuration;
                        }

                        var scenarioPrefix = namespaceManager.LookupPrefix("http://xbrl.org/2008/filter/segment-scenario");
                        var scenarioXPath = string.Format(".//{0}:scenario[@{1}:label='{2}']", scenarioPrefix, xlinkPrefix, varFilterArc.To);
                        // Only the presence of a scenario filter is recorded; its content is not
                        // read.
                        foreach (var scenarioEle in element.Parent.XPathSelectElements(scenarioXPath, namespaceManager))
                        {
                            var.Scenario = true;
                        }
                    }
                }
            }

            // prefix is reused here for the generic namespace, so the message and precondition
            // lookups below resolve their own prefixes.
            prefix = namespaceManager.LookupPrefix("http://xbrl.org/2008/generic");
            var arcXPath = string.Format(".//{0}:arc[@{1}:from='{2}']", prefix, xlinkPrefix, Label);

            foreach (var arcEle in element.Parent.XPathSelectElements(arcXPath, namespaceManager)) //ex <generic:arc xlink:type="arc" xlink:arcrole="http://xbrl.org/arcrole/2008/variable-set-precondition" xlink:from="same-amount" xlink:to="same-amount-notnil" xbrldt:closed="false" />
            {
                // Arc throws on any arcrole outside its three allowed roles, so any other generic
                // arc from this label stops the load.
                var arc = new Arc(arcEle);
                Arcs.Add(arc);


                var msgPrefix = namespaceManager.LookupPrefix("http://xbrl.org/2010/message");
                var msgXPath = string.Format(".//{0}:message[@{1}:label='{2}']", msgPrefix, xlinkPrefix, arc.To);
                // Messages and preconditions are both searched for every arc, whatever its role.
                // The role only matters later, in TryGetMessage.
                foreach (var msgEle in element.Parent.XPathSelectElements(msgXPath, namespaceManager)) //Ex. <message:message xlink:type="resource" xlink:label="same-amount-notnil" id="InstanceAssertions2118_message_1" message:lang="en">(at top) Revenues must be equal to or greater than $0. F1</message:message>
                {
                    var msg = new Message(msgEle);
                    Messages.Add(msg);
                }

                var preconditionPrefix = namespaceManager.LookupPrefix("http://xbrl.org/2008/variable");
                var preconditionXPath = string.Format(".//{0}:precondition[@{1}:label='{2}']", preconditionPrefix, xlinkPrefix, arc.To);
                foreach (var preconditionEle in element.Parent.XPathSelectElements(preconditionXPath, namespaceManager))
                {
                    var precondition = new Precondition(preconditionEle);
                    Preconditions.Add(precondition);
                }
            }
        }

        /// <summary>
        /// Joins arcs to messages by to label and returns the text of the first message reached
        /// through the requested role, or null if there is none. The join keeps arc order, so when
        /// two satisfied-message arcs exist, the first arc's message wins.
        /// </summary>
        public string TryGetMessage(bool satisfied)
        {
            string msg = null;
            if (satisfied)
            {
                var arc = (from a in Arcs
                           join m in Messages on a.To equals m.Label
                           where a.ArcRole == "http://xbrl.org/arcrole/2010/assertion-satisfied-message"
                           select m).FirstOrDefault();
                if (arc != null)
                {
                    msg = arc.Value;
                }
            }
            else
            {
                var arc = (from a in Arcs
                           join m in Messages on a.To equals m.Label
                           where a.ArcRole == "http://xbrl.org/arcrole/2010/assertion-unsatisfied-message"
                           select m).FirstOrDefault();
                if (arc != null)
                {
                    msg = arc.Value;
                }
            }

            return msg;
        }

        public string GetFactName(FactVariable factVar)
        {
            // Needs a variable arc whose to equals the variable's label; with none, FirstOrDefault
            // yields null and reading Name throws.
            return VariableArcs.FirstOrDefault(arc => arc.To == factVar.Label).Name;
        }

        /// <summary>
        /// Resolves a name in two steps: name to variable arc, then the arc's to label to a fact
        /// variable. Returns null if either step finds nothing.
        /// </summary>
        public FactVariable GetVarByName(string name)
        {
            var varArc = VariableArcs.FirstOrDefault(arc => arc.Name == name);
            if (varArc == null)
            {
                return null;
            }

            var factVar = FactVariables.FirstOrDefault(fv => fv.Label == varArc.To);
            return factVar;
        }

        #region Common Properties
        public string Label { get; protected set; }

        public string Title { get; protected set; }

        public string Id { get; protected set; }

        public string AspectModel { get; protected set; }

        public bool? ImplicitFiltering { get; protected set; }

        public string Test { get; protected set; }

        /// <summary>
        /// Sorted by Order once ReadArcs has loaded it.
        /// </summary>
        public List<VariableArc> VariableArcs { get; private set; }

        public List<FactVariable> FactVariables { get; protected set; }

        public List<VariableFilterArc> VariableFilterArcs { get; protected set; }

        public List<Message> Messages { get; protected set; }

        public List<Arc> Arcs { get; protected set; }

        public List<Precondition> Preconditions { get; protected set; }
        #endregion
    }

    /// <summary>
    /// The outcome of evaluating one assertion: the facts used, whether it held, and the message
    /// text built from both.
    /// </summary>
    public class AssertionResult
    {
        public List<XmlQualifiedName> Concepts { get; set; }
        public bool Satisfied { get; set; }
        /// <summary>
        /// Recomputed on every read. Returns null when Assertion is unset. When Items is null, the
        /// raw message comes back with no substitution and no HTML stripping.
        /// </summary>
        public string Message
        {
            get
            {
                if (Assertion != null)
                {
                    string message = Assertion.TryGetMessage(Satisfied);
                    if (!string.IsNullOrEmpty(message) && Items != null)
                    {
                        System.Text.RegularExpressions.MatchEvaluator replaceVar = new System.Text.RegularExpressions.MatchEvaluator(ReplaceFactValue);
                        // Placeholders look like {$wp}. For example, "Total {$wp} too low" with
                        // one wp fact of value 5 becomes "Total 5 too low".
                        message = System.Text.RegularExpressions.Regex.Replace(message, @"\{\$([\w\d]+)\}", replaceVar);

                        // HTML is stripped only after substitution, so markup inside fact values
                        // is removed as well.
                        message = HtmlToPlainText(message);
                    }
                    return message;
                }
                return null;
            }
        }

        /// <summary>
        /// Follows the same name-to-arc-to-variable path as GetVarByName, then reads the values of
        /// facts with the variable's concept name.
        /// </summary>
        private string ReplaceFactValue(System.Text.RegularExpressions.Match m)
        {
            var varName = m.Groups[1].Value;
            // A placeholder naming no variable arc is left as it is.
            var varArc = Assertion.VariableArcs
                .FirstOrDefault(arc => arc.Name == varName); //varArc ex. <variable:variableArc xlink:type="arc" xlink:arcrole="http://xbrl.org/arcrole/2008/variable-set" xlink:from="AssertionsTableA1100" xlink:to="wp" name="wp" order="6" />
            if (varArc == null)
            {
                return m.Value;
            }

            // A placeholder whose variable is not loaded or has no concept filter is left as it is.
            var factVar = Assertion.FactVariables.FirstOrDefault(fv => fv.Label == varArc.To);
            if (factVar == null || factVar.ConceptName == null)
            {
                return m.Value;
            }
            XmlQualifiedName eleName = factVar.ConceptName.Name;
            // Facts are matched by qualified name. No match yields an empty string, and several
            // matches are joined by commas, for example 1,2,3.
            var itemList = Items.Where(i => i.QualifiedName == eleName).ToList();
            if (itemList.Count == 1)
            {
                return itemList[0].Value;
            }
            else
            {
                return string.Join(",", itemList.Select(i => i.Value));
            }          
        }

        /// <summary>
        /// Decodes entities, collapses runs of non-word characters between tags, turns br tags into
        /// newlines and drops every remaining tag; for example, "a&lt;br/&gt;b" becomes a, a
        /// newline, then b.
        /// </summary>
        private static string HtmlToPlainText(string html)
        {
            System.Text.RegularExpressions.Regex regLineBreak = new System.Text.RegularExpressions.Regex(@"<(br|BR)\s{0,1}\/{0,1}>", System.Text.RegularExpressions.RegexOptions.Multiline);
            System.Text.RegularExpressions.Regex regStag = new System.Text.RegularExpressions.Regex(@"<[^>]*(>|$)", System.Text.RegularExpressions.RegexOptions.Multiline);
            System.Text.RegularExpressions.Regex regMatch = new System.Text.RegularExpressions.Regex(@"(>|$)(\W|\n|\r)+<", System.Text.RegularExpressions.RegexOptions.Multiline);
            //decode html specific characters
            html = System.Net.WebUtility.HtmlDecode(html);
            // Must run before the br replacement; otherwise the newline inserted between two tags
            // would be a non-word run here and get erased.
            html = regMatch.Replace(html, "><");
            html = regLineBreak.Replace(html, System.Environment.NewLine);
            // This pattern also removes an unclosed tag that runs to the end of a line.
            html = regStag.Replace(html, string.Empty);

            
            return html;
        }

        public AssertionBase Assertion { get; set; }
        /// <summary>
        /// The facts that ReplaceFactValue searches; set this together with Assertion before
        /// reading Message.
        /// </summary>
        public List<Item> Items { get; set; }
    }
}
