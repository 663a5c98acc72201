using System;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using IxlaLix.ReportSystem.Common;
using ServiceStack;
using Xunit;

namespace GarteLix.Tests
{
    /// <summary>
    /// Job 8: the share server as the share views call it (their view models marshal every answer
    /// through their view, so the calls are made here with the program's messages and settings).
    /// </summary>
    public class ShareTests : IDisposable
    {
        private readonly LocalServer server = new LocalServer();

        public void Dispose() => server.Dispose();

        /// <summary>
        /// Only the first line of the response is returned. The answers read through this are
        /// expected on one line.
        /// </summary>
        static string Post(string url, object body, string contentType)
        {
            byte[] data = ObjToByteArray.Convert(body);
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = "POST";
            request.ContentType = contentType;
            // HttpWebRequest throws if the bytes written differ from ContentLength, so it is set
            // from the same array that is written.
            request.ContentLength = data.Length;
            using (Stream s = request.GetRequestStream())
                s.Write(data, 0, data.Length);
            using (var response = request.GetResponse())
            using (var reader = new StreamReader(response.GetResponseStream()))
                return reader.ReadLine();
        }

        [Fact]
        public void Share_UploadSearchDownloadListAndDelete()
        {
            Sandbox.Run((folder, root) =>
            {
                string file = Path.Combine(folder, "年报.docx");
                File.WriteAllText(file, "shared");
                string share = AppConfig.URLForShareFile;

                // upload: permission, storage upload (Qiniu client), then the record
                GetUploadPermissionANS permission;
                // fileSize 6 is the byte count of "shared", which File.WriteAllText writes as
                // UTF-8 without a byte-order mark.
                using (var client = new JsonServiceClient(share + "/getUploadPermission") { HttpMethod = "POST" })
                    permission = client.Send<GetUploadPermissionANS>(new GetUploadPermissionREQ { userId = "13800000001", userName = "张三", title = "年报", fileSize = 6, fileExt = ".docx", md5 = Utilities.GetMD5HashFromFile(file) });
                Assert.True(permission.permitted);
                int status = 0;
                // The status check below relies on the callback having run by the time uploadFile
                // returns.
                new Qiniu.Storage.UploadManager().uploadFile(file, permission.fileName, permission.token, null, (key, info, body) => status = info.StatusCode);
                Assert.Equal(200, status);
                // The answer is not read here. The search below is what shows the record was
                // stored.
                Post(share + "/uploadFile", new UploadREQ { title = "年报", fileName = "年报.docx", fileExt = ".docx", tags = "年报", userId = "13800000001", userName = "张三", url = permission.url, md5 = "" }, "object/array");

                // search (counts as a hot word) and download
                SearchANS found;
                // The search itself counts "年报" as a hot word, so the count below is 1 after this
                // one search.
                using (var client = new JsonServiceClient(share + "/fulltextsearch/search"))
                    found = client.Get<SearchANS>(new SearchREQ { q = "年报", rows = 10, page = 1, sort = "indexDateTime+desc" });
                DocsItem doc = Assert.Single(found.response.docs);
                using (var client = new JsonServiceClient(share + "/searchhistory/hotword.json"))
                    Assert.Equal(1, client.Get<GetHotWordANS>(new GetHotWordREQ { num = 10 }).termfreq["年报"]);
                GetDownloadPermissionANS download;
                using (var client = new JsonServiceClient(share + "/documentstorage/document/documentstorageservice.asmx/GetDocumentURL") { HttpMethod = "GET" })
                    download = client.Send<GetDownloadPermissionANS>(new GetDownloadPermissionREQ { fileId = doc.fileId, userId = "13800000001" });
                Assert.True(download.permitted);
                using (var web = new WebClient())
                    Assert.Equal("shared", Encoding.UTF8.GetString(web.DownloadData(download.url)));

                // my contributions, then delete: refused for another user, done for the owner
                using (var client = new JsonServiceClient(share + "GetMyContribution"))
                    Assert.Equal(1, client.Get<GetMyContributionANS>(new GetMyContributionREQ { userId = "13800000001" }).numFound);
                // Another user's delete is refused with an alert, and the owner's comes back with
                // an empty alert. The count then drops from 1 to 0.
                Assert.Equal("无权删除该文件", JsonHelper.Deserialize<DeleteFileANS>(Post(share + "DeleteFile", new DeleteFileREQ { userId = "13900000000", fileId = doc.fileId }, "application/json")).alert);
                Assert.Equal("", JsonHelper.Deserialize<DeleteFileANS>(Post(share + "DeleteFile", new DeleteFileREQ { userId = "13800000001", fileId = doc.fileId }, "application/json")).alert);
                using (var client = new JsonServiceClient(share + "GetMyContribution"))
                    Assert.Equal(0, client.Get<GetMyContributionANS>(new GetMyContributionREQ { userId = "13800000001" }).numFound);
            }, server);
        }
    }
}
