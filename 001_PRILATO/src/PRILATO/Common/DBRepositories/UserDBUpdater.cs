/*
 * Registers an empty list of update actions and version 2 for the user database, the updater type
 * RecentFileRepository passes when creating its pool.
 */
using PRILATO.Common.Sqlite;
using System.Collections.Generic;

namespace PRILATO.Common.DBRepositories
{
    /// <summary>
    /// 用户数据库升级类
    /// </summary>
    public class UserDBUpdater : DBUpdater
    {
        static UserDBUpdater()
        {
            DBPartUpdater<Database>.Actions[typeof(UserDBUpdater)] = new List<UpdateAction>();
            DBPartUpdater<Database>.Versions[typeof(UserDBUpdater)] = 2;
        }

    }

}
