namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public partial class InputValidationAndOptionalParaUpdateFunc
    {
        /// <summary>Text a user types for "no value": a dash, a slash, "无" or "不适用".</summary>
        public const string EmptyItemRegex = @"^\s*(-+|—+|－+|/|／|无|不适用)\s*$";
    }
}
