namespace XBRLKernel
{
    /// <summary>
    /// Names of nodes in the report's own custom XML part.
    /// </summary>
    public static class XmlConstants
    {
        /// <summary>
        /// The node under the root that holds the rule relations (RelationInfo elements).
        /// </summary>
        public const string RulerRelation = "rule_relation";
    }
}
