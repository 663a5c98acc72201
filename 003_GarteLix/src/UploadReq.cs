namespace GarteLix
{
    /// <summary>
    /// Posted to the main site after the storage upload. fileSize is display text with spaces
    /// removed, while fileSizeOrg keeps the exact byte count. url is the address returned by the
    /// permission call, not a local path.
    /// </summary>
    public class UploadREQ
    {
        /// <summary>
        /// 标题
        /// </summary>
        public string title { get; set; }

        /// <summary>
        /// 文件名
        /// </summary>
        public string  fileName { get; set; }

        /// <summary>
        /// 扩展名，如docx
        /// </summary>
        public string fileExt { get; set; }

        /// <summary>
        /// 标签，逗号分隔
        /// </summary>
        public string  tags { get; set; }

        /// <summary>
        /// 简介
        /// </summary>
        public string  briefIntro { get; set; }

        /// <summary>
        /// 用户id
        /// </summary>
        public string userId { get; set; }

        /// <summary>
        /// 用户姓名
        /// </summary>
        public string userName { get; set; }

        /// <summary>
        /// 上传日期，如2014-10-09
        /// </summary>
        public string uploadDate { get; set; }

        /// <summary>
        /// 文件大小,如1.1MB
        /// </summary>
        public string fileSize { get; set; }


        /// <summary>
        /// 文件大小,单位：字节
        /// </summary>
        public long fileSizeOrg{ get; set; }

        /// <summary>
        /// MD5码
        /// </summary>
        public string  md5{ get; set; }


        /// <summary>
        /// 文件获取地址
        /// </summary>
        public string url { get; set; }
    }
}
