using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;

namespace PRILATO.Common
{
    /// <summary>
    /// 最近曾打开的xbrl报表文件记录
    /// </summary>
    public class RecentFile
    {
        /// <summary>
        /// 文件全名，含路径
        /// </summary>
        public string FileFullPath { get; set; }

        /// <summary>
        /// 上次访问时间
        /// </summary>
        public DateTime LastAccessTime { get; set; }
    }
}
