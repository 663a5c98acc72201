/*
 * Adds the id of an existing flow to the upload record.
 */
namespace ZalleLor
{
    /// <summary>
    ///     独道文件上传数据
    /// </summary>
    public partial class UpdateFile
    {
        public string existingFlowId { get; set; }
    }
}
