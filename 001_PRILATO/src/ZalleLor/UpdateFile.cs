namespace ZalleLor
{
    /// <summary>
    ///     独道文件上传数据
    /// </summary>
    public class UpdateFile
    {
        /// <summary>
        ///     独道账号
        /// </summary>
        public string duuId { get; set; }

        /// <summary>
        ///     独道账号令牌
        /// </summary>
        public string token { get; set; }

        /// <summary>
        ///     文件名称
        /// </summary>
        public string fileName { get; set; }

        /// <summary>
        ///     报告类别
        /// </summary>
        public string noticeType { get; set; }

        /// <summary>
        ///     报告编码
        /// </summary>
        public string reportCode { get; set; }

        /// <summary>
        ///     报告日期
        /// </summary>
        public string reportDate { get; set; }

        /// <summary>
        ///     文件流
        /// </summary>
        public string fileStream { get; set; }

        public string existingFlowId { get; set; }
    }
}
