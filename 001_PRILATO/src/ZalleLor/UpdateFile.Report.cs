namespace ZalleLor
{
    /// <summary>
    /// 传递文件信息类
    /// </summary>
    public partial class UpdateFile
    {
        /// <summary>
        /// 用户ID
        /// </summary>
        public string duuId {get;set;}
        /// <summary>
        /// 用户Token
        /// </summary>
        public string token {get;set;}
        /// <summary>
        /// 文件名
        /// </summary>
        public string fileName {get;set;}
        /// <summary>
        /// 提交的类型
        /// </summary>
        public string noticeType {get;set;}
        /// <summary>
        /// 报文代码
        /// </summary>
        public string reportCode {get;set;}
        /// <summary>
        /// 报文日期
        /// </summary>
        public string reportDate {get;set;}
        /// <summary>
        /// 文件编号
        /// </summary>
        public string fileStream { get; set; }
    }
}
