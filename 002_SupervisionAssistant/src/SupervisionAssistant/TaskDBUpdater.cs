/*
 * Registers an empty list of update actions and version 0 for the task database updater.
 */
using System.Collections.Generic;

namespace SupervisionAssistant
{
    public class TaskDBUpdater: PRILATO.Common.Sqlite.DBUpdater
    {
        static TaskDBUpdater()
        {
            Actions[typeof(TaskDBUpdater)] = new List<PRILATO.Common.Sqlite.UpdateAction>();
            Versions[typeof(TaskDBUpdater)] = 0;
        }
    }
}
