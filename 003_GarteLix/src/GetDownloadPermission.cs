/*
 * Request and answer shapes for a download check: a file id and user id in, then permission, url,
 * reason and token out.
 */
namespace GarteLix {
    public class GetDownloadPermissionREQ {
        public int fileId { get; set; }
        public string userId { get; set; }
    }
    public class GetDownloadPermissionANS {
        public string url { get; set; }
        public string reason { get; set; }
        public bool permitted { get; set; }
        public string token { get; set; }
    }
}
