/*
 * Pairs one variable name with its value, both kept as plain strings.
 */
namespace PRILATO.Common
{
    /// <summary>
    /// 向导模块处理office的变量帮助类
    /// </summary>
    public class OfficeInterope
    {
        public string VariableName { get; set; }

        public string VariableValue { get; set; }
    }
}
