using System;

namespace XBRLKernel {
    /// <summary>
    ///     属性定義を表すクラス。
    /// </summary>
    internal class Attribute {
        /// <summary>
        ///     属性定義の作成を行います。
        /// </summary>
        /// <param name="name">属性定義名。</param>
        /// <param name="valueType">属性定義の値型。</param>
        /// <param name="required">属性定義の必須要件有無。</param>
        internal Attribute(string name, Type valueType, bool required) {
            // Values are fixed at construction. The setters are private, so an Attribute never
            // changes afterwards.
            Name = name;
            ValueType = valueType;
            Required = required;
        }

        /// <summary>
        ///     属性定義名の取得を行います。
        /// </summary>
        public string Name { get; private set; }

        /// <summary>
        ///     属性定義の値型の取得を行います。
        /// </summary>
        public Type ValueType { get; private set; }

        /// <summary>
        ///     属性定義の必須要件を取得します。
        /// </summary>
        public bool Required { get; private set; }
    }
}
