using System;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;

namespace PRILATO.Common
{
    /// <summary>
    /// 最近访问xbrl文件
    /// </summary>
    public class FileHistory
    {
        /// <summary>
        /// 文件全名
        /// </summary>
        public string FileFullPath { get; set; }

        /// <summary>
        /// 上次访问时间
        /// </summary>
        public DateTime LastAccessTime { get; set; }

        /// <summary>
        /// 文件内容
        /// </summary>
        public XBRLInfo XbrlInfo { get; set; }

        /// <summary>
        /// 库中内容ID
        /// </summary>
        public int ContentId { get; set; }
    }
}
