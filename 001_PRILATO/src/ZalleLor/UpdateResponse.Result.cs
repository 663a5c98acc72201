namespace ZalleLor
{
    /// <summary>
    /// 服务器返回的提交更新信息类
    /// </summary>
    public partial class UpdateResponse
    {
        /// <summary>
        /// 提交更新是否成功
        /// </summary>
        public string success { get; set; }
        /// <summary>
        /// 失败的信息
        /// </summary>
        public string message { get; set; }
    }
}
