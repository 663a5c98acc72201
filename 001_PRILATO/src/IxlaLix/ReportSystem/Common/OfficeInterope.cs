namespace IxlaLix.ReportSystem.Common
{
    /// <summary>
    /// Office互操作类
    /// </summary>
    public class OfficeInterope
    {
        /// <summary>
        /// 变量名称
        /// </summary>
        public string VariableName { get; set; }

        /// <summary>
        /// 变量值
        /// </summary>
        public string VariableValue { get; set; }
    }
}
