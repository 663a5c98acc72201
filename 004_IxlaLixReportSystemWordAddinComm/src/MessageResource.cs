namespace IxlaLix.ReportSystem.WordAddinCommon.Resources
{
    public static class MessageResource
    {
        /// <summary>Word's own placeholder text of a new content control, which is no prompt.</summary>
        public const string DEFAULT_PLACEHOLDER = @"^\s*((单击|点击|单击或点击)此处输入文字。?|Click (or tap )?here to enter text\.?)\s*$";
    }
}
