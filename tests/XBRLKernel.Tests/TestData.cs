using System;
using System.IO;
using System.Xml;
using System.Xml.Linq;
using XBRLKernel;

namespace XBRLKernel.Tests
{
    /// <summary>
    /// The hand-made taxonomy (in the local taxonomy cache folder Data) and instance, and changed
    /// copies of the instance written to temporary files.
    /// </summary>
    internal static class TestData
    {
        public static readonly XNamespace T = "http://example.com/xbrl/test";
        public static readonly XNamespace Xbrli = "http://www.xbrl.org/2003/instance";

        public static string Dir
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Data"); }
        }

        /// <summary>
        /// The address of the test taxonomy; it resolves to Data/http/example.com/xbrl/test.xsd.
        /// </summary>
        public static string Schema
        {
            get { return "http://example.com/xbrl/test.xsd"; }
        }

        public static string Instance
        {
            get { return Path.Combine(Dir, "instance.xml"); }
        }

        static TestData()
        {
            // Schema addresses resolve into this local cache folder. It does not hold the standard
            // XBRL schemas, so their imports are skipped and nothing is fetched.
            XbrlUtilities.SetTaxonomyDirectory(Dir);
        }

        public static XbrlInstance Load()
        {
            return new XbrlInstance(Instance);
        }

        /// <summary>
        /// Loads the test instance after applying a change to its XML.
        /// </summary>
        public static XbrlInstance LoadChanged(Action<XElement> change)
        {
            var root = XElement.Load(Instance);
            change(root);
            return LoadFrom(path => root.Save(path));
        }

        public static XbrlInstance LoadFrom(XmlDocument doc)
        {
            return LoadFrom(path => doc.Save(path));
        }

        private static XbrlInstance LoadFrom(Action<string> save)
        {
            var path = Path.GetTempFileName();
            try
            {
                save(path);
                return new XbrlInstance(path);
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}
