/*
 * UpdateFileResponse carries the raw upload's result flag and stored file id.
 */
namespace ZalleLor
{
    public partial class UpdateResponse
    {
    }

    public class UpdateFileResponse
    {
        public string result { get; set; }
        public string fileId { get; set; }
    }
}
