// Part of the local stand-in server: the document-share server and its file-storage upload. Real work:
// an upload permission hands out a storage key and token, the file posted to /qiniu/upload with them is
// stored in DIR/share/{key}, /uploadFile registers it, and it is then listed, searched by name,
// returned at {base}/{key} and deleted. There is no review: registered documents are passed at once.
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LocalServer
{
    /// <summary>A shared document; the field names are those of the client's DocsItem.</summary>
    class ShareDoc
    {
        public int fileId;
        public string title, fileName, fileExt, briefIntro, userId, userName, fileSize, md5, url, note = "";
        public List<string> tags = new List<string>(), category = new List<string>();
        public DateTime uploadDate;
        public long fileSizeOrg;
        public int downloadTimes;
        public int status = 3;
        [JsonIgnore] public string Key => url.Substring(url.LastIndexOf('/') + 1);
    }

    partial class Server
    {
        /// <summary>The share server's json/reply requests; null for any other name.</summary>
        object Share(string name, JObject dto)
        {
            switch (name)
            {
                case "GetHotWordREQ":
                    {
                        int num = (int?)dto["num"] ?? 10;
                        var words = state.HotWords.OrderByDescending(w => w.Value).Take(num).ToDictionary(w => w.Key, w => w.Value);
                        return new { sum = state.Docs.Count.ToString(), num = words.Count, termfreq = words };
                    }
                case "SearchREQ": return Search(dto);
                case "GetUploadPermissionREQ":
                    {
                        if (string.IsNullOrEmpty(Str(dto, "userId")))
                            return new { permitted = false, reason = "未登录" };
                        string key = Guid.NewGuid().ToString("N") + "." + (Str(dto, "fileExt") ?? "").TrimStart('.');
                        string token = Guid.NewGuid().ToString("N");
                        state.UploadTokens[key] = token;
                        return new { url = baseUrl + "/" + key, reason = "", permitted = true, token, fileName = key };
                    }
                case "GetDownloadPermissionREQ":
                    {
                        var doc = state.Docs.FirstOrDefault(d => d.fileId == ((int?)dto["fileId"] ?? 0));
                        if (string.IsNullOrEmpty(Str(dto, "userId")))
                            return new { permitted = false, reason = "未登录" };
                        if (doc == null || !File.Exists(Path.Combine(Folder("share"), doc.Key)))
                            return new { permitted = false, reason = "文件不存在" };
                        return new { url = doc.url + "?fileId=" + doc.fileId, reason = "", permitted = true, token = Guid.NewGuid().ToString("N") };
                    }
                case "GetMyContributionREQ":
                    {
                        var docs = state.Docs.Where(d => d.userId == Str(dto, "userId")).OrderByDescending(d => d.uploadDate).ToList();
                        return new { docs, numFound = docs.Count };
                    }
            }
            return null;
        }

        /// <summary>Documents whose title or file name holds q (all when q is empty), newest first for
        /// sort "indexDateTime desc", most downloaded first for "download_Times"; page is 1-based.</summary>
        object Search(JObject dto)
        {
            string q = Str(dto, "q") ?? "";
            string sort = (Str(dto, "sort") ?? "").Replace('+', ' ');
            int page = Math.Max(1, (int?)dto["page"] ?? 1), rows = (int?)dto["rows"] ?? 10;
            if (rows <= 0) rows = 10;
            if (q.Length > 0)
                state.HotWords[q] = state.HotWords.TryGetValue(q, out int n) ? n + 1 : 1;

            var found = state.Docs.Where(d => q.Length == 0
                || (d.title ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0
                || (d.fileName ?? "").IndexOf(q, StringComparison.OrdinalIgnoreCase) >= 0);
            if (sort == "indexDateTime desc") found = found.OrderByDescending(d => d.uploadDate);
            else if (sort == "download_Times") found = found.OrderByDescending(d => d.downloadTimes);
            var list = found.ToList();
            return new { response = new { docs = list.Skip((page - 1) * rows).Take(rows).ToList(), numFound = list.Count } };
        }

        /// <summary>Storage upload (multipart token, key, file) with a key and token from an upload permission.</summary>
        void StorageUpload(Request r)
        {
            var parts = Multipart(r);
            string key = parts.TryGetValue("key", out var k) ? System.Text.Encoding.UTF8.GetString(k.Item2) : null;
            string token = parts.TryGetValue("token", out var t) ? System.Text.Encoding.UTF8.GetString(t.Item2) : null;
            if (key == null || !state.UploadTokens.TryGetValue(key, out var expected) || expected != token || !parts.ContainsKey("file"))
            {
                Json(r, 401, new { error = "invalid upload token" });
                return;
            }
            byte[] data = parts["file"].Item2;
            File.WriteAllBytes(Path.Combine(Folder("share"), key), data);
            Json(r, 200, new { key, hash = Md5(data) });
        }

        /// <summary>POST {U}/uploadFile: the UploadREQ JSON that registers an uploaded file.</summary>
        void ShareRegister(Request r)
        {
            var doc = JsonConvert.DeserializeObject<ShareDoc>(r.Text, new JsonSerializerSettings { Error = (s, e) => e.ErrorContext.Handled = true });
            var raw = r.Json;
            if (doc?.url == null || !state.UploadTokens.ContainsKey(doc.Key))
            {
                Json(r, 400, new { result = "false", message = "未获得上传许可" });
                return;
            }
            doc.fileId = ++state.LastId;
            doc.uploadDate = DateTime.Now;
            doc.tags = (Str(raw, "tags") ?? "").Replace('，', ',').Split(new[] { ',' }, StringSplitOptions.RemoveEmptyEntries).Select(s => s.Trim()).ToList();
            state.UploadTokens.Remove(doc.Key);
            state.Docs.Add(doc);
            Json(r, 200, new { result = "true", doc.fileId });
        }

        /// <summary>POST {U}DeleteFile {userId, fileId}: answers {alert}, empty when deleted.</summary>
        void ShareDelete(Request r)
        {
            var dto = r.Json;
            var doc = state.Docs.FirstOrDefault(d => d.fileId == ((int?)dto["fileId"] ?? 0));
            string alert = doc == null ? "文件不存在" : doc.userId != Str(dto, "userId") ? "无权删除该文件" : "";
            if (alert == "")
            {
                state.Docs.Remove(doc);
                File.Delete(Path.Combine(Folder("share"), doc.Key));
            }
            Json(r, 200, new { alert });
        }

        /// <summary>GET {base}/{key}: a stored shared file; false when the path names none.</summary>
        bool ShareDownload(Request r)
        {
            string key = Uri.UnescapeDataString(r.Path.TrimStart('/'));
            var doc = state.Docs.FirstOrDefault(d => d.Key == key);
            string path = Path.Combine(Folder("share"), key);
            if (r.Method != "GET" || doc == null || !File.Exists(path))
                return false;
            doc.downloadTimes++;
            FileReply(r, path, doc.fileName);
            return true;
        }
    }
}
