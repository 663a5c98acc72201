/*
 * Abstract node of a mapping tree. Each node has an Id, a label, a parent link and a child list,
 * which the constructor creates empty, and each subclass fixes its element kind.
 */
using System;
using System.Collections.Generic;


namespace PRILATO.Common.XbrlMapping
{
    internal abstract class MappingElementBase
    {
        public abstract MappingElementType ElementType { get; }
        public string Id { get; set; }
        public string Label { get; set; }
        public MappingElementBase Parent { get; set; }
        public List<MappingElementBase> Children { get; set; }
        public string RawId
        {
            get
            {
                if (string.IsNullOrEmpty(Id)) return Id;
                var index = Id.IndexOf('.');
                // RawId is the part of Id after its first dot. For "a.b.c" the dot is at index 1,
                // so the result is "b.c". A null or empty Id, an Id with no dot, or an Id that
                // starts with a dot (index 0) is returned unchanged.
                return (index > 0) ? Id.Substring(index + 1) : Id;
            }
        }

        protected MappingElementBase()
        {
            Children = new List<MappingElementBase>();
        }
    }
}
