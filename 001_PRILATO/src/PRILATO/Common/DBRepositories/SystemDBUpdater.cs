/*
 * Registers an empty list of update actions and schema version 1 for the system database updater,
 * keyed by its type.
 */
using PRILATO.Common.Sqlite;
using System.Collections.Generic;

namespace PRILATO.Common.DBRepositories
{
    public class SystemDBUpdater : DBUpdater
    {
        static SystemDBUpdater()
        {
            DBPartUpdater<Database>.Actions[typeof(SystemDBUpdater)] = new List<UpdateAction>();
            DBPartUpdater<Database>.Versions[typeof(SystemDBUpdater)] = 1;
        }

    }
}
