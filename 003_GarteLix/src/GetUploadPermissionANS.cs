namespace GarteLix
{
    /// <summary>
    /// 获取上传授权的回复
    /// </summary>
    public class GetUploadPermissionANS
    {
        /// <summary>
        /// 上传文件的URL
        /// </summary>
        public string url { get; set; }
        
        /// <summary>
        /// 限制的原因
        /// </summary>
        public string reason { get; set; }
        
        /// <summary>
        /// 认证
        /// </summary>
        public bool permitted { get; set; }

        /// <summary>
        /// token
        /// </summary>
        public string token { get; set; }

        /// <summary>
        /// 文件名
        /// </summary>
        public string fileName { get; set; }
    }
}
