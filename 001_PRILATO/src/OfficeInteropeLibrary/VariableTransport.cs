/*
 * Lets Office modules share named string values through OfficeInteropeRepository. GetValue reads
 * every stored record and returns the value of the first one whose name matches. SetValue saves
 * one name/value pair under the repository's lock and returns whether the save completed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using IxlaLix.ReportSystem.Common;
using Log4cb;

namespace OfficeInteropeLibrary
{
    /// <summary>
    /// 用于在Office的各种模块之间传递信息。
    /// </summary>
    public class VariableTransport
    {
        /// <summary>
        /// 获取变量值。
        /// </summary>
        /// <param name="variableName"></param>
        /// <returns></returns>
        public static string GetValue(string variableName)
        {
            string variableValue = null;
            var repository = new OfficeInteropeRepository();
            // Every record is loaded and then filtered. The `==` test is an ordinal,
            // case-sensitive match, and if names repeat, the first match wins.
            var officeInterope = repository.GetAllOfficeInteropes().Where(o => o.VariableName == variableName).FirstOrDefault();
            if (officeInterope != null)
            {
                variableValue = officeInterope.VariableValue;
            }

            // Null comes back both when no record matches and when the stored value is null.
            return variableValue;
        }

        /// <summary>
        /// 保存或更新变量值。
        /// </summary>
        /// <param name="variableName"></param>
        /// <param name="variableValue"></param>
        /// <returns></returns>
        public static bool SetValue(string variableName, string variableValue, ILog4cbHelper logHelper = null)
        {
            bool isSaveSuccess = false;
            try
            {
                var repository = new OfficeInteropeRepository();
                // Holding SyncRoot makes this save wait for other code that locks the same object.
                lock (OfficeInteropeRepository.SyncRoot)
                {
                    repository.SaveAllOfficeInteropes(new List<OfficeInterope>
                    {
                        new OfficeInterope
                        {
                            VariableName = variableName,
                            VariableValue = variableValue
                        }
                    });
                }
                isSaveSuccess = true;
            }
            catch (Exception ex)
            {
                // The exception is swallowed, so without a logHelper the false return is the only
                // sign of failure.
                if (logHelper != null) logHelper.LogErrMsg(ex, string.Empty, new object[0]);
            }

            return isSaveSuccess;
        }
    }
}
