/*
 * Registers an empty update-action list and version 2 under its own type, the same pattern
 * SystemDBUpdater follows with version 1.
 */
using System.Collections.Generic;

using BLToolkit.Data;	
using BLToolkit.Data.DataProvider;
using BLToolkit.Mapping;
using BLToolkit.Data.Linq;
using BLToolkit.DataAccess;

namespace IxlaLix.ReportSystem.Common
{
    public class UserDBUpdater : DBUpdater
    {
        static UserDBUpdater()
        {
            Actions[typeof(UserDBUpdater)] = new List<UpdateAction>();
            Versions[typeof(UserDBUpdater)] = 2;
        }
    }

}
