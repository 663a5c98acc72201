// Part of the local stand-in server: the supervision server (documents in DIR/supervision/files, uploads
// in DIR/supervision/uploads), the report-upload server of both add-in versions (logins are checked
// against DIR/reportusers.json {"user":"password"}; uploads in DIR/report/uploads, commits kept as
// flows), the update-check files served from DIR/update, and the WeChat binding service (plain
// stand-in: nobody is bound).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace LocalServer
{
    class SupervisionFile
    {
        public string fileId, fileName, md5;
        public long size;
        public DateTime updated;
    }

    /// <summary>A report flow: the commits of one report (user, type, code, date).</summary>
    class Flow
    {
        public string id, duuId, noticeType, reportCode, reportDate, reportTitle;
        public string Stage = "已提交", Operation = "待审核";
        public List<JObject> files = new List<JObject>();
    }

    partial class Server
    {
        #region Supervision server

        void Supervision(Request r)
        {
            string files = Folder("supervision", "files");
            if (r.Ends("/supervision/downloadFile.action"))
            {
                string fileId = r.Query["fileIdValue"] ?? "";
                if (string.IsNullOrEmpty(r.Query["tokenValue"])) Text(r, 401, "token required");
                else if (!state.SupervisionFiles.TryGetValue(fileId, out var file)) Text(r, 404, "no such file");
                else FileReply(r, Path.Combine(files, fileId), file.fileName);
            }
            else if (r.Ends("/supervision/uploadFileByJson.action"))
            {
                if (!Multipart(r).TryGetValue("file", out var part))
                {
                    Json(r, 200, new { result = "false", fileId = "" });
                    return;
                }
                string uploadId = (++state.LastId).ToString();
                File.WriteAllBytes(Path.Combine(Folder("supervision", "uploads"), uploadId), part.Item2);
                Json(r, 200, new { result = "true", fileId = uploadId });
            }
            else if (r.Ends("/supervision/uploadFileInfo"))
            {
                // The uploaded file becomes the new content of the document fileId.
                var dto = r.Json;
                string upload = Path.Combine(Folder("supervision", "uploads"), Str(dto, "uploadFileId") ?? "-");
                string fileId = Str(dto, "fileId");
                if (string.IsNullOrEmpty(Str(dto, "tokenValue"))) Json(r, 200, new { result = false, error = "令牌无效" });
                else if (string.IsNullOrEmpty(fileId) || !File.Exists(upload)) Json(r, 200, new { result = false, error = "上传的文件不存在" });
                else
                {
                    string name = state.SupervisionFiles.TryGetValue(fileId, out var old) ? old.fileName : fileId;
                    StoreSupervisionFile(fileId, name, File.ReadAllBytes(upload));
                    File.Delete(upload);
                    Json(r, 200, new { result = true, error = "" });
                }
            }
            else if (r.Path.StartsWith("/supervision/file/", StringComparison.OrdinalIgnoreCase) && r.Method == "PUT")
            {
                // Stands in for the web system that hands documents out: PUT /supervision/file/{fileId}?fileName=
                string fileId = Uri.UnescapeDataString(r.Path.Substring("/supervision/file/".Length));
                var file = StoreSupervisionFile(fileId, r.Query["fileName"] ?? fileId, r.Body);
                Json(r, 200, file);
            }
            else if (r.Ends("/supervision/files")) Json(r, 200, state.SupervisionFiles.Values);
            else Text(r, 404, "not found: " + r.Path);
        }

        SupervisionFile StoreSupervisionFile(string fileId, string fileName, byte[] data)
        {
            File.WriteAllBytes(Path.Combine(Folder("supervision", "files"), fileId), data);
            var file = new SupervisionFile { fileId = fileId, fileName = fileName, md5 = Md5(data), size = data.Length, updated = DateTime.Now };
            state.SupervisionFiles[fileId] = file;
            return file;
        }

        #endregion

        #region Report-upload server

        /// <summary>Both versions' logins: query duuid/dupwd (first version) or form username/password.</summary>
        void ReportLogin(Request r)
        {
            var form = r.Ends("/user/ssoLogin") ? ParseForm(r.Text) : r.Query;
            string user = form["duuid"] ?? form["username"], password = form["dupwd"] ?? form["password"];
            var users = DataFile<Dictionary<string, string>>("reportusers.json") ?? new Dictionary<string, string>();
            if (string.IsNullOrEmpty(user) || !users.TryGetValue(user, out var expected) || expected != password)
            {
                Json(r, 200, new { data = "false", Msg = "用户名或密码错误" });
                return;
            }
            string token = Guid.NewGuid().ToString("N");
            state.ReportTokens[user] = token;
            Json(r, 200, new { data = "true", Msg = new { userId = user, userType = "", loginName = user, stackCode = "", token } });
        }

        bool ReportTokenValid(JObject dto) =>
            state.ReportTokens.TryGetValue(Str(dto, "duuId") ?? "", out var token) && token == Str(dto, "token");

        object FlowItem(Flow f) => new
        {
            f.id,
            f.reportTitle,
            Url = baseUrl + "/report/flow/" + f.id,
            reportCount = f.files.Count,
            f.Stage,
            f.Operation
        };

        void ReportFlows(Request r)
        {
            var dto = r.Json;
            if (!ReportTokenValid(dto))
            {
                Text(r, 401, "unauthorized");
                return;
            }
            var items = state.Flows.Where(f => f.duuId == Str(dto, "duuId") && f.noticeType == Str(dto, "noticeType")
                && f.reportCode == Str(dto, "reportCode") && f.reportDate == Str(dto, "reportDate"));
            Json(r, 200, new { result = true, message = "", items = items.Select(FlowItem).ToList() });
        }

        void ReportUpload(Request r)
        {
            if (!Multipart(r).TryGetValue("file", out var part))
            {
                Json(r, 200, new { result = "false", fileId = "" });
                return;
            }
            string fileId = (++state.LastId).ToString();
            string stored = fileId + Path.GetExtension(part.Item1 ?? "");
            File.WriteAllBytes(Path.Combine(Folder("report", "uploads"), stored), part.Item2);
            state.ReportUploads[fileId] = stored;
            Json(r, 200, new { result = "true", fileId });
        }

        /// <summary>Adds an uploaded file to the flow existingFlowId of the same user, else to a new flow;
        /// answers the flow's path.</summary>
        void ReportCommit(Request r)
        {
            var dto = r.Json;
            string fileId = Str(dto, "fileStream") ?? "";
            if (!ReportTokenValid(dto)) Json(r, 200, new { success = "false", message = "登录已失效，请重新登录" });
            else if (!state.ReportUploads.ContainsKey(fileId)) Json(r, 200, new { success = "false", message = "文件不存在" });
            else
            {
                var flow = state.Flows.FirstOrDefault(f => f.id == Str(dto, "existingFlowId") && f.duuId == Str(dto, "duuId"));
                if (flow == null)
                {
                    flow = new Flow
                    {
                        id = (++state.LastId).ToString(),
                        duuId = Str(dto, "duuId"),
                        noticeType = Str(dto, "noticeType"),
                        reportCode = Str(dto, "reportCode"),
                        reportDate = Str(dto, "reportDate")
                    };
                    state.Flows.Add(flow);
                }
                flow.reportTitle = Path.GetFileNameWithoutExtension(Str(dto, "fileName") ?? "");
                flow.files.Add(new JObject { ["fileId"] = fileId, ["fileName"] = Str(dto, "fileName"), ["committed"] = DateTime.Now });
                Json(r, 200, new { success = "true", message = "/report/flow/" + flow.id });
            }
        }

        /// <summary>GET /report/flows[?duuId=], /report/flow/{id}, /report/file/{fileId}.</summary>
        void ReportPages(Request r)
        {
            string last = Uri.UnescapeDataString(r.Path.Substring(r.Path.LastIndexOf('/') + 1));
            if (r.Ends("/report/flows"))
                Json(r, 200, state.Flows.Where(f => r.Query["duuId"] == null || f.duuId == r.Query["duuId"]));
            else if (r.Path.StartsWith("/report/flow/", StringComparison.OrdinalIgnoreCase) && state.Flows.Any(f => f.id == last))
                Json(r, 200, state.Flows.First(f => f.id == last));
            else if (r.Path.StartsWith("/report/file/", StringComparison.OrdinalIgnoreCase) && state.ReportUploads.TryGetValue(last, out var stored))
                FileReply(r, Path.Combine(Folder("report", "uploads"), stored), stored);
            else
                Text(r, 404, "not found: " + r.Path);
        }

        #endregion

        /// <summary>GET /update/{path}: files from DIR/update (_Update.cfg, addin/EditReport.addin, ...).</summary>
        void UpdateFile(Request r)
        {
            string folder = Folder("update");
            string path = Path.GetFullPath(Path.Combine(folder, Uri.UnescapeDataString(r.Path.Substring("/update/".Length))));
            if (path.StartsWith(folder + Path.DirectorySeparatorChar) && File.Exists(path))
                FileReply(r, path, null);
            else
                Text(r, 404, "not found: " + r.Path);
        }

        /// <summary>WeChat binding stand-in: GET /wx/binding/{phone} answers not bound, POST answers no
        /// avatar, GET /wx/qrcode/{phone} points at a blank image.</summary>
        void WeChat(Request r)
        {
            if (r.Path.StartsWith("/wx/binding/", StringComparison.OrdinalIgnoreCase))
            {
                if (r.Method == "POST") Json(r, 200, new { isheadbelong = "false" });
                else Json(r, 200, new { IsBindingUser = "false" });
            }
            else if (r.Path.StartsWith("/wx/qrcode/", StringComparison.OrdinalIgnoreCase))
                Json(r, 200, new { Url = baseUrl + "/wx/blank.png" });
            else if (r.Ends("/wx/blank.png"))
                Send(r, 200, "image/png", Convert.FromBase64String(
                    "iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8/5+hHgAHggJ/PchI7wAAAABJRU5ErkJggg=="));
            else
                Text(r, 404, "not found: " + r.Path);
        }
    }
}
