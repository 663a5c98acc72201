/*
 * Holds the mapping data for one xbrldi:item: its concept as a qualified name, role, context and
 * unit references, optional decimals, format and unit, X and Y placeholders, and a LinkTo list of
 * bookmark names for inline mapping. ElementType overrides the base member and always returns
 * MappingElementType.Item. IsDirectBinding is derived from the placeholders: it is true only when
 * both are null or empty. For example, PlaceholderX "" with PlaceholderY null gives true, while
 * any non-empty placeholder gives false. Decimals, Format and ItemUnit are nullable, so null means
 * no value was set, and every accessor is marked NoInlining.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Xml;
using DocumentFormat.OpenXml.Packaging;
using NetOffice.WordApi.Enums;
using Document = NetOffice.WordApi.Document;
using Range = NetOffice.WordApi.Range;

namespace PRILATO.Common.XbrlMapping
{
    /// <summary>
    /// xbrldi:item对应的Mapping类
    /// </summary>
    internal class Item : MappingElementBase
    {
        /// <summary>
        ///  xbrldi:item/xbrldi:concept
        /// </summary>
        public XmlQualifiedName Concept { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// xbrldi:item/xbrldi:rol
        /// </summary>
        public string Role { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// xbrldi:item/xbrldi:contxtRef
        /// </summary>
        public string ContextRef { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// xbrldi:item/xbrldi:unitRef
        /// </summary>
        public string UnitRef { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// xbrldi:item/xbrldi:decimals
        /// </summary>
        public int? Decimals { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// xbrldi:item的类型
        /// </summary>
        public override MappingElementType ElementType { [MethodImpl(MethodImplOptions.NoInlining)] get { return MappingElementType.Item; } }

        /// <summary>
        /// X占位符
        /// </summary>
        public string PlaceholderX { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Y占位符
        /// </summary>
        public string PlaceholderY { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// 直接绑定,不带有任何占位符
        /// </summary>
        public bool IsDirectBinding { [MethodImpl(MethodImplOptions.NoInlining)] get { if (string.IsNullOrEmpty(this.PlaceholderX) && string.IsNullOrEmpty(this.PlaceholderY)) return true; return false; } }

        /// <summary>
        /// DataType
        /// </summary>
        public ItemFormat? Format { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// Optional unit of the item, typed by the nullable ItemUnit of the same name; it stays
        /// null until assigned.
        /// </summary>
        public ItemUnit? ItemUnit { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }

        /// <summary>
        /// inline mapping的link列表,存的都是Bookmark的名字
        /// </summary>
        public List<string> LinkTo { [MethodImpl(MethodImplOptions.NoInlining)] get; [MethodImpl(MethodImplOptions.NoInlining)] set; }
    }
}
