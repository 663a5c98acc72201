namespace ZalleLor
{
    public class UpdateResponse
    {
        public string success { get; set; }
        public string message { get; set; }
    }

    public class UpdateFileResponse
    {
        public string result { get; set; }
        public string fileId { get; set; }
    }
}
