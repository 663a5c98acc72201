/*
 * Mapping node of kind Section, which adds a title, a version, Deletable and Flexible flags, and
 * the SwitchGroup and SwitchCase strings to the base node.
 */
using System;


namespace PRILATO.Common.XbrlMapping
{
    internal class Section : MappingElementBase
    {
        public override MappingElementType ElementType
        {
            get { return MappingElementType.Section; }
        }
        public string Title { get; set; }
        public string Version { get; set; }
        public bool Deletable { get; set; }
        public bool Flexible { get; set; }
        public string SwitchGroup { get; set; }
        public string SwitchCase { get; set; }
    }
}
