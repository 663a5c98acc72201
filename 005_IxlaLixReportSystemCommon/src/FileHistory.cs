using System;

namespace IxlaLix.ReportSystem.Common
{
    /// <summary>
    /// One stored version of a file in the file history.
    /// </summary>
    public class FileHistory
    {
        public string FileFullPath { get; set; }

        public DateTime LastAccessTime { get; set; }

        public XBRLInfo XbrlInfo { get; set; }

        /// <summary>RowId of the FileContent row holding the file's bytes.</summary>
        public int ContentId { get; set; }
    }
}
