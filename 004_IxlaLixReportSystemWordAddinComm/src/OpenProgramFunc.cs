/*
 * Starts a file or program through Process.Start, first resolving relative paths against the
 * program location.
 */
using IxlaLix.ReportSystem.Common;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class OpenProgramFunc
    {
        public static void OpenProgram(string filePath)
        {
            // Rooted paths are used unchanged; others are combined with ApplicationHelper's
            // location.
            if (!System.IO.Path.IsPathRooted(filePath))
            {
                filePath = System.IO.Path.Combine(IxlaLix.ReportSystem.Common.ApplicationHelper.GetProgramLocation(), filePath);
            }

            System.Diagnostics.Process.Start(filePath);
        }
    }
}
