/*
 * Registers FileHistoryDBUpdater in the shared Actions and Versions tables with an empty step list
 * and version 0, adding no update steps of its own.
 */
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;
using BLToolkit.Validation;
using PRILATO.Common.Sqlite;
using System.Collections.Generic;
using System.Linq.Expressions;
using System.Runtime.CompilerServices;

namespace PRILATO.Common.DBRepositories
{
    class FileHistoryDBUpdater : DBUpdater
    {
        [MethodImpl(MethodImplOptions.NoInlining)]
        static FileHistoryDBUpdater()
        {
            Actions[typeof(FileHistoryDBUpdater)] = new List<UpdateAction>();
            Versions[typeof(FileHistoryDBUpdater)] = 0;
        }
    }
}
