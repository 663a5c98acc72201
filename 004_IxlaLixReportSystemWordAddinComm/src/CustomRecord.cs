/*
 * Wraps a block of Word edits into one named custom undo entry that lasts from construction until
 * Dispose, so the intended use is a using block. Word versions reported below 14 skip the undo
 * record entirely, while an unknown version still tries to start one. Failures to start are logged
 * and leave the record inactive.
 */
using System;
using NetOffice.WordApi;
using static IxlaLix.ReportSystem.WordAddinCommon.LogHelperLocator;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    internal class CustomRecord : IDisposable
    {
        private NetOffice.WordApi.Application wordApp;
        private UndoRecord undoRecord;
        /// <summary>
        /// Set only after StartCustomRecord succeeds, so Dispose ends only a record that was really
        /// opened.
        /// </summary>
        private bool started;

        public CustomRecord(string name)
        {
            this.wordApp = NetOffice.WordApi.GlobalHelperModules.GlobalModule.Application;
            var version = WordHelper.GetVersionInt(wordApp);
            if (version.HasValue && version < 14)
            {
                return;
            }

            undoRecord = wordApp.UndoRecord;
            try
            {
                undoRecord.StartCustomRecord(name);
                started = true;
            }
            catch (Exception ex)
            {
                LogHelper.LogErrMsg(ex);
            }
        }

        public void Dispose()
        {
            if (started)
            {
                undoRecord.EndCustomRecord();
            }
            try
            {
                // Releases this object's Application proxy. Any error from the release is ignored.
                wordApp.Dispose();
            }
            catch { }
        }
    }
}
