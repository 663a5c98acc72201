/*
 * Loads one linkbase file into lists of presentation, calculation, definition and label links plus
 * existence and value assertions, and keeps one loaded object per normalized path. Get is the only
 * entry point because the constructor is private; it normalizes the path and either returns the
 * cached object or parses the file. The constructor reads the whole document, builds a namespace
 * manager from it, and for each kind of element searches the whole tree by namespace prefix,
 * handing each match to that type's constructor.
 */
using System;
using System.Xml;
using System.Xml.Linq;
using System.Xml.XPath;
using System.Collections.Generic;
using System.Collections.Concurrent;

namespace XBRLKernel
{
	/// <summary>
	/// 複数のリンクベース要素を包括して管理するためのクラスです。
	/// </summary>
	public class XbrlLink
	{
		#region フィールド
        /// <summary>
        /// Shared by all threads for the life of the process; nothing in this class removes
        /// entries, so a file changed on disk after its first load is still served from the first
        /// parse.
        /// </summary>
        static ConcurrentDictionary<string, XbrlLink> cache = new ConcurrentDictionary<string,XbrlLink>();
		#endregion

		#region プロパティ
		/// <summary>
		/// プレゼンテーションリンクのリストを取得します。
		/// </summary>
		public List<PresentationLink> PrsentationLinks { get; private set; }

        /// <summary>
        /// 定義リンクのリストを取得します。
        /// </summary>
        public List<DefinitionLink> DefinitionLinks { get; private set; }

        /// <summary>
        /// 計算リンクのリストを取得します。
        /// </summary>
        public List<CalculationLink> CalculationLinks { get; private set; }

		/// <summary>
		/// ラベルリンクのリストを取得します。
		/// </summary>
        public List<LabelLink> LabelLinks { get; private set; }

        /// <summary>
        /// 存在アサーションのリストを取得します。
        /// </summary>
        public List<ExistenceAssertion> ExistenceAssertions { get; private set; }

        /// <summary>
        /// 値アサーションのリストを取得します。
        /// </summary>
        public List<ValueAssertion> ValueAssertions { get; private set; }
		#endregion

		#region コンストラクタ
		private XbrlLink(string filePath)
		{
            // All six lists exist before parsing, so a kind with no matches ends as an empty list.
            this.PrsentationLinks = new List<PresentationLink>();
            this.CalculationLinks = new List<CalculationLink>();
            this.DefinitionLinks = new List<DefinitionLink>();
            this.LabelLinks = new List<LabelLink>();
            this.ExistenceAssertions = new List<ExistenceAssertion>();
            this.ValueAssertions = new List<ValueAssertion>();

            using (XmlReader reader = XmlReader.Create(filePath))
            {
                XElement linkbaseRoot = XElement.Load(reader);
                XmlNamespaceManager namespaceManager = XbrlUtilities.GetNamespaceManager(linkbaseRoot, reader.NameTable);

                String prefixLinkbase = namespaceManager.LookupPrefix("http://www.xbrl.org/2003/linkbase");
                // The double slash searches the whole document, so links at any depth are
                // collected in document order, and a constructor that throws aborts the whole
                // load.
                foreach (XElement presentationLinkElement in linkbaseRoot.XPathSelectElements(string.Format(@"//{0}:presentationLink", prefixLinkbase), namespaceManager))
                {
                    this.PrsentationLinks.Add(new PresentationLink(presentationLinkElement, filePath));
                }

                foreach (XElement calculationLinkElement in linkbaseRoot.XPathSelectElements(string.Format(@"//{0}:calculationLink", prefixLinkbase), namespaceManager))
                {
                    this.CalculationLinks.Add(new CalculationLink(calculationLinkElement));
                }

                foreach (XElement definitionLinkElement in linkbaseRoot.XPathSelectElements(string.Format(@"//{0}:definitionLink", prefixLinkbase), namespaceManager))
                {
                    this.DefinitionLinks.Add(new DefinitionLink(definitionLinkElement));
                }

                foreach (XElement labelLinkElement in linkbaseRoot.XPathSelectElements(string.Format(@"//{0}:labelLink", prefixLinkbase), namespaceManager))
                {
                    this.LabelLinks.Add(new LabelLink(labelLinkElement));
                }

                String prefixExistanceAssertion = namespaceManager.LookupPrefix("http://xbrl.org/2008/assertion/existence");
                // If the file declares no prefix for the existence-assertion namespace, the search
                // is skipped and the list stays empty.
                if (prefixExistanceAssertion != null)
                {
                    foreach (XElement existenceAssertionElement in linkbaseRoot.XPathSelectElements(String.Format(@"//{0}:existenceAssertion", prefixExistanceAssertion), namespaceManager))
                    {
                        this.ExistenceAssertions.Add(new ExistenceAssertion(existenceAssertionElement, namespaceManager));
                    }
                }

                String prefixValueAssertion = namespaceManager.LookupPrefix("http://xbrl.org/2008/assertion/value");
                foreach (XElement valueAssertionElement in linkbaseRoot.XPathSelectElements(String.Format(@"//{0}:valueAssertion", prefixValueAssertion), namespaceManager))
                {
                    this.ValueAssertions.Add(new ValueAssertion(valueAssertionElement, namespaceManager));
                }
            }
		}

        public static XbrlLink Get(string filePath)
        {
            filePath = PathHelper.NormalizePath(filePath);
            // GetOrAdd may run the factory more than once when the same path is first requested
            // concurrently, but only one result is stored and returned to every caller; if the
            // constructor throws nothing is cached, so a later call retries. Every caller shares
            // the same lists, so a change made through one is seen by all.
            return cache.GetOrAdd(filePath, (f) => new XbrlLink(f));
        }
		#endregion
    }
}
