/*
 * Pairs a variable name with a string value. Both are plain properties, with no checks or
 * conversion.
 */
namespace IxlaLix.ReportSystem.Common
{
    public class OfficeInterope
    {
        private string _VariableName;

        /// <summary>
        /// 变量名
        /// </summary>
        public string VariableName
        {
            get { return _VariableName; }
            set { _VariableName = value; }
        }

        /// <summary>
        /// The value is always a string; any typing or formatting is left to the code that uses it.
        /// </summary>
        private string _VariableValue;

        /// <summary>
        /// 变量值
        /// </summary>
        public string VariableValue
        {
            get { return _VariableValue; }
            set { _VariableValue = value; }
        }
    }
}
