namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public partial class FinancialIndicatorCalculator
    {
        /// <summary>A variable in a template cell: "$_element--context_$".</summary>
        public const string ContextVarValueRegex = @"\$_.*?_\$";

        /// <summary>One variable; group 1 is the element name, group 2 the context reference.</summary>
        public const string ContextVarRegex = @"^\$_(.+?)--(.*?)_\$$";

        /// <summary>A cell text that is a spreadsheet formula written without its "=", such as "ROUND(...)".</summary>
        public const string FormulaRegex = @"^[A-Z]+\(";
    }
}
