/*
 * Registers an empty update-action list and version 1 for the system database.
 * OfficeInteropeRepository names this type when creating its connection pool.
 */
using System.Collections.Generic;

using BLToolkit.Data;
using BLToolkit.Data.DataProvider;
using BLToolkit.Mapping;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;

namespace IxlaLix.ReportSystem.Common
{
    public class SystemDBUpdater : DBUpdater
    {
        static SystemDBUpdater()
        {
            Actions[typeof(SystemDBUpdater)] = new List<UpdateAction>();
            Versions[typeof(SystemDBUpdater)] = 1;
        }
    }

}
