namespace GarteLix
{
    /// <summary>
    /// Sent before any file bytes. Size, extension and MD5 describe the local file so the server
    /// can grant or refuse the upload.
    /// </summary>
    public class GetUploadPermissionREQ
    {
        /// <summary>
        /// 手机号
        /// </summary>
        public string userId { get; set; }
        
        /// <summary>
        /// 联系人
        /// </summary>
        public string userName { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string  title { get; set; }

        /// <summary>
        /// 文件大小，单位：字节
        /// </summary>
        public long fileSize { get; set; }

        /// <summary>
        /// 文件扩展名，如docx
        /// </summary>
        public string fileExt { get; set; }

        /// <summary>
        /// 文件的md5码
        /// </summary>
        public string  md5 { get; set; }

    }
}
