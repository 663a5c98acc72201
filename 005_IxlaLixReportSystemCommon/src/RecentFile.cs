/*
 * Records a file's full path together with the time it was last accessed. Both are plain
 * properties with no logic.
 */
using System;

namespace IxlaLix.ReportSystem.Common
{
    public class RecentFile
    {
        private string _FileFullPath;

        public string FileFullPath
        {
            get { return _FileFullPath; }
            set { _FileFullPath = value; }
        }

        private DateTime _LastAccessTime;

        public DateTime LastAccessTime
        {
            get { return _LastAccessTime; }
            set { _LastAccessTime = value; }
        }
    }
}
