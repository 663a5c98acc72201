/*
 * Mapping node of kind Tuple, which adds an XML qualified concept name, a role, a TupleType,
 * SwitchGroup and SwitchCase strings, and a Deletable flag.
 */
using System;
using System.Xml;


namespace PRILATO.Common.XbrlMapping
{
    internal class Tuple : MappingElementBase
    {
        public XmlQualifiedName Concept { get; set; }
        public string Role { get; set; }
        public TupleType Type { get; set; }
        public override MappingElementType ElementType
        {
            get { return MappingElementType.Tuple; }
        }
        public string SwitchGroup { get; set; }
        public string SwitchCase { get; set; }
        public bool Deletable { get; set; }
    }
}
