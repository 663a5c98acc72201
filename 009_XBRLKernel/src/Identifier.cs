/*
 * Holds an entity identifier as a scheme and a value, built either directly or from an identifier
 * element.
 */
using System.Xml.Linq;

namespace XBRLKernel
{
    public class Identifier
    {
        public string Scheme { get; private set; }
        public string Value { get; set; }

        public Identifier(string scheme, string value)
        {
            Scheme = scheme;
            Value = value;
        }

        public Identifier(XElement identifierEle)
        {
            // Throws when the element has no scheme attribute, since Attribute then returns null.
            Scheme = identifierEle.Attribute("scheme").Value;
            Value = identifierEle.Value;
        }

        public static bool StructureEquals(Identifier value1, Identifier value2)
        {
            // The same reference, including two nulls, returns true before any field is compared.
            if (value1 == value2)
            {
                return true;
            }
            // Both strings are compared ordinally and case-sensitively.
            return value1.Scheme == value2.Scheme && value1.Value == value2.Value;          
        }
    }
}
