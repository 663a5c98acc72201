/*
 * Reads typed values from XElement attributes and writes XML nodes as indented text. Every typed
 * reader goes through GetAttributeValue, which gives null for an absent attribute. The int, bool
 * and nullable-enum readers turn text that does not parse into null or the default. The enum and
 * QName readers turn null or empty text into default(T) or null before parsing. ToFormatedString
 * writes through a StringWriter that reports UTF-8, so a written declaration names utf-8.
 */
using System;
using System.IO;
using System.Text;
using System.Xml;
using System.Xml.Linq;
using XBRLKernel;

namespace PRILATO.Common.Utils
{
    /// <summary>
    /// Attribute readers for XElement (an absent attribute gives null or the default) and indented
    /// text of an XmlNode.
    /// </summary>
    internal static class XmlExtensions
    {
        public static string GetAttributeValue(this XElement element, string name)
        {
            return element.Attribute(name)?.Value;
        }

        public static int? GetAttributeInt(this XElement element, string name)
        {
            int value;
            // TryParse fails on null, so an absent attribute gives null, as does text like "1.5";
            // "12" gives 12.
            return int.TryParse(element.GetAttributeValue(name), out value) ? value : (int?)null;
        }

        public static bool GetAttributeBoolean(this XElement element, string name, bool defaultValue)
        {
            bool value;
            // Accepts "true" or "false" in any case; "1", "yes" or an absent attribute give
            // defaultValue.
            return bool.TryParse(element.GetAttributeValue(name), out value) ? value : defaultValue;
        }

        /// <summary>Names are matched ignoring case; an absent attribute gives default(T).</summary>
        public static T GetAttributeEnum<T>(this XElement element, string name) where T : struct
        {
            string text = element.GetAttributeValue(name);
            // Unlike the nullable variant, non-empty text that matches no member makes Enum.Parse
            // throw.
            return string.IsNullOrEmpty(text) ? default(T) : (T)Enum.Parse(typeof(T), text, true);
        }

        /// <summary>Null when the attribute is absent or names no member.</summary>
        public static T? GetAttributeNullableEnum<T>(this XElement element, string name) where T : struct
        {
            T value;
            return Enum.TryParse(element.GetAttributeValue(name), true, out value) ? value : (T?)null;
        }

        /// <summary>A prefixed name ("p:Name") resolved through the given manager.</summary>
        public static XmlQualifiedName GetAttributeQName(this XElement element, string name, XmlNamespaceManager namespaceManager)
        {
            string text = element.GetAttributeValue(name);
            return string.IsNullOrEmpty(text) ? null : XbrlUtilities.ParseQName(text, namespaceManager);
        }

        public static string ToFormatedString(this XmlNode node)
        {
            // Only a whole XmlDocument keeps its declaration.
            var settings = new XmlWriterSettings { Indent = true, OmitXmlDeclaration = !(node is XmlDocument) };
            var text = new StringBuilder();
            using (var writer = XmlWriter.Create(new StringWriterUtf8(text), settings))
                node.WriteTo(writer);
            return text.ToString();
        }

        private sealed class StringWriterUtf8 : StringWriter
        {
            public StringWriterUtf8(StringBuilder sb) : base(sb) { }
            /// <summary>
            /// StringWriter reports UTF-16 by default, and XmlWriter copies that into the
            /// declaration.
            /// </summary>
            public override Encoding Encoding => Encoding.UTF8;
        }
    }
}
