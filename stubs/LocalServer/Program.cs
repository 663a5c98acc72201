// Local stand-in for the suite's servers (own code): the account service, the document-share server
// (with its file-storage upload), the supervision server, the report-upload server of both add-in
// versions, the update-check files and the WeChat binding service, on one port of 127.0.0.1 (a small
// HTTP/1.1 reader over TcpListener: Mono's HttpListener refuses the body-less POSTs that Mono's
// HttpWebRequest sends, with 411). Sign-in, payment, ads and binding are plain stand-ins (payment never
// completes, no ads, no binding); file share, supervision and report upload do the real work: files
// are stored under the data folder, listed and returned. State is kept in DIR/state.json.
//   mono LocalServer.exe --port 8765 --root DIR
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace LocalServer
{
    /// <summary>One HTTP request as the handlers see it, and the connection its answer goes to.</summary>
    class Request
    {
        public Stream Connection;
        public string Method;
        /// <summary>Path with repeated slashes collapsed, still percent-encoded.</summary>
        public string Path;
        public string RawUrl;
        public NameValueCollection Query;
        public NameValueCollection Headers = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
        public byte[] Body = new byte[0];
        public bool Answered;

        public string Text => Encoding.UTF8.GetString(Body);
        public JObject Json => Body.Length == 0 ? new JObject() : JObject.Parse(Text);
        public bool Ends(string suffix) => Path.EndsWith(suffix, StringComparison.OrdinalIgnoreCase);
    }

    /// <summary>An error answer of the account service, sent as ServiceStack's ResponseStatus.</summary>
    class ServiceError : Exception
    {
        public ServiceError(int status, string code, string message) : base(message)
        {
            Status = status;
            Code = code;
        }

        public int Status;
        public string Code;
    }

    partial class Server
    {
        static readonly JsonSerializerSettings JsonOut = new JsonSerializerSettings
        {
            StringEscapeHandling = StringEscapeHandling.EscapeNonAscii,
            DateFormatString = "yyyy-MM-ddTHH:mm:ss"
        };

        readonly string root;
        readonly string baseUrl;
        readonly object gate = new object();
        readonly State state;

        Server(string root, int port)
        {
            this.root = root;
            baseUrl = "http://127.0.0.1:" + port;
            string file = System.IO.Path.Combine(root, "state.json");
            state = File.Exists(file) ? JsonConvert.DeserializeObject<State>(File.ReadAllText(file)) : new State();
        }

        static void Main(string[] args)
        {
            int port = 8765;
            string root = "LocalServerData";
            for (int i = 0; i + 1 < args.Length; i += 2)
            {
                if (args[i] == "--port") port = int.Parse(args[i + 1]);
                else if (args[i] == "--root") root = args[i + 1];
            }
            root = System.IO.Path.GetFullPath(root);
            Directory.CreateDirectory(root);

            var server = new Server(root, port);
            var listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            Console.WriteLine("LocalServer listening on " + server.baseUrl + "/ with data folder " + root);
            while (true)
            {
                TcpClient client = listener.AcceptTcpClient();
                Task.Run(() => server.Handle(client));
            }
        }

        /// <summary>Answers one request per connection, then closes it.</summary>
        void Handle(TcpClient client)
        {
            using (client)
            using (NetworkStream stream = client.GetStream())
            {
                stream.ReadTimeout = 30000;
                Request request = null;
                try
                {
                    request = Read(stream);
                    Console.WriteLine(request.Method + " " + request.RawUrl);
                    lock (gate)
                    {
                        Dispatch(request);
                        Save();
                    }
                }
                catch (Exception ex)
                {
                    Console.WriteLine(ex);
                    if (request != null && !request.Answered)
                        try { Text(request, 500, ex.Message); } catch (Exception) { }
                }
                try { client.Client.Shutdown(SocketShutdown.Send); } catch (Exception) { }
            }
        }

        /// <summary>Reads an HTTP/1.1 request: request line, headers, and a body given by Content-Length
        /// or chunked (a POST without either has no body: Mono's HttpWebRequest sends those).</summary>
        static Request Read(NetworkStream stream)
        {
            string[] first = ReadLine(stream).Split(' ');
            var r = new Request { Connection = stream, Method = first[0].ToUpperInvariant(), RawUrl = first[1] };
            for (string line = ReadLine(stream); line.Length > 0; line = ReadLine(stream))
            {
                int colon = line.IndexOf(':');
                if (colon > 0)
                    r.Headers[line.Substring(0, colon).Trim()] = line.Substring(colon + 1).Trim();
            }
            if (string.Equals(r.Headers["Expect"], "100-continue", StringComparison.OrdinalIgnoreCase))
                Write(stream, Encoding.ASCII.GetBytes("HTTP/1.1 100 Continue\r\n\r\n"));

            var body = new MemoryStream();
            if (long.TryParse(r.Headers["Content-Length"], out long length))
                Copy(stream, body, length);
            else if ((r.Headers["Transfer-Encoding"] ?? "").IndexOf("chunked", StringComparison.OrdinalIgnoreCase) >= 0)
            {
                for (long size; (size = Convert.ToInt64(ReadLine(stream).Split(';')[0].Trim(), 16)) > 0; ReadLine(stream))
                    Copy(stream, body, size);
                while (ReadLine(stream).Length > 0) { }
            }
            r.Body = body.ToArray();

            int q = r.RawUrl.IndexOf('?');
            string path = q < 0 ? r.RawUrl : r.RawUrl.Substring(0, q);
            while (path.Contains("//"))
                path = path.Replace("//", "/");
            r.Path = path.TrimEnd('/');
            r.Query = ParseForm(q < 0 ? "" : r.RawUrl.Substring(q + 1));
            return r;
        }

        static string ReadLine(Stream stream)
        {
            var line = new MemoryStream();
            for (int b = stream.ReadByte(); b != '\n'; b = stream.ReadByte())
            {
                if (b < 0) throw new EndOfStreamException();
                if (b != '\r') line.WriteByte((byte)b);
            }
            return Encoding.UTF8.GetString(line.ToArray());
        }

        static void Copy(Stream from, Stream to, long count)
        {
            var buffer = new byte[81920];
            for (int n; count > 0 && (n = from.Read(buffer, 0, (int)Math.Min(buffer.Length, count))) > 0; count -= n)
                to.Write(buffer, 0, n);
            if (count > 0) throw new EndOfStreamException();
        }

        static void Write(Stream stream, byte[] bytes) => stream.Write(bytes, 0, bytes.Length);

        /// <summary>Parses a=b&amp;c=d; leading '?' on names are dropped (the first report-login URL
        /// carries "??duuid=").</summary>
        static NameValueCollection ParseForm(string text)
        {
            var result = new NameValueCollection(StringComparer.OrdinalIgnoreCase);
            foreach (string pair in text.Split(new[] { '&' }, StringSplitOptions.RemoveEmptyEntries))
            {
                int eq = pair.IndexOf('=');
                string name = WebUtility.UrlDecode(eq < 0 ? pair : pair.Substring(0, eq)).TrimStart('?');
                result[name] = WebUtility.UrlDecode(eq < 0 ? "" : pair.Substring(eq + 1));
            }
            return result;
        }

        void Dispatch(Request r)
        {
            int reply = r.Path.IndexOf("/json/reply/", StringComparison.OrdinalIgnoreCase);
            if (reply >= 0)
            {
                string name = r.Path.Substring(reply + "/json/reply/".Length);
                try
                {
                    JObject dto = r.Method == "GET" ? QueryObject(r.Query) : r.Json;
                    object answer = Share(name, dto) ?? AccountService(r, name, dto);
                    if (answer == null)
                        throw new ServiceError(404, "NotImplementedException", "Unknown request " + name);
                    Json(r, 200, answer);
                }
                catch (ServiceError e)
                {
                    Json(r, e.Status, new { ResponseStatus = new { ErrorCode = e.Code, Message = e.Message } });
                }
                return;
            }

            if (r.Path.StartsWith("/test/", StringComparison.OrdinalIgnoreCase)) TestOnly(r);
            else if (r.Path.StartsWith("/supervision/", StringComparison.OrdinalIgnoreCase)) Supervision(r);
            else if (r.Ends("/EssayBookOtherUser/LoginWithDuan") || r.Ends("/user/ssoLogin")) ReportLogin(r);
            else if (r.Ends("/EssayBookOtherUser/GetDuanFlows")) ReportFlows(r);
            else if (r.Ends("/Ashx/uploadHandler.ashx") || r.Ends("/notice/uploadFile")) ReportUpload(r);
            else if (r.Ends("/EssayBookOtherUser/PostDuanFile") || r.Ends("/notice/commit")) ReportCommit(r);
            else if (r.Path.StartsWith("/report/", StringComparison.OrdinalIgnoreCase)) ReportPages(r);
            else if (r.Ends("/qiniu/upload")) StorageUpload(r);
            else if (r.Ends("/uploadFile") && r.Method == "POST") ShareRegister(r);
            else if (r.Ends("/DeleteFile") && r.Method == "POST") ShareDelete(r);
            else if (r.Path.StartsWith("/update/", StringComparison.OrdinalIgnoreCase)) UpdateFile(r);
            else if (r.Path.StartsWith("/wx/", StringComparison.OrdinalIgnoreCase)) WeChat(r);
            else if (r.Path.StartsWith("/pay/", StringComparison.OrdinalIgnoreCase)) PayPage(r);
            else if (!ShareDownload(r)) Text(r, 404, "not found: " + r.Path);
        }

        static JObject QueryObject(NameValueCollection query)
        {
            var o = new JObject();
            foreach (string key in query.AllKeys)
                o[key] = query[key];
            return o;
        }

        #region Replies and helpers

        static readonly Dictionary<int, string> Reasons = new Dictionary<int, string>
        {
            [200] = "OK", [400] = "Bad Request", [401] = "Unauthorized", [404] = "Not Found", [500] = "Internal Server Error"
        };

        static void Send(Request r, int status, string contentType, byte[] body, string extraHeader = null)
        {
            string head = "HTTP/1.1 " + status + " " + (Reasons.TryGetValue(status, out var reason) ? reason : "Error") + "\r\n"
                + "Content-Type: " + contentType + "\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n"
                + (extraHeader == null ? "" : extraHeader + "\r\n") + "\r\n";
            r.Answered = true;
            Write(r.Connection, Encoding.UTF8.GetBytes(head));
            Write(r.Connection, body);
            r.Connection.Flush();
        }

        /// <summary>Answers JSON on one line, non-ASCII escaped (clients read the first line only, some
        /// with the system code page).</summary>
        static void Json(Request r, int status, object value) =>
            Send(r, status, "application/json; charset=utf-8", Encoding.UTF8.GetBytes(JsonConvert.SerializeObject(value, JsonOut)));

        static void Text(Request r, int status, string text) =>
            Send(r, status, "text/plain; charset=utf-8", Encoding.UTF8.GetBytes(text));

        static void FileReply(Request r, string path, string downloadName)
        {
            Send(r, 200, "application/octet-stream", File.ReadAllBytes(path),
                downloadName == null ? null : "Content-Disposition: attachment; filename=\"" + Uri.EscapeDataString(downloadName) + "\"");
        }

        static string Str(JObject o, string name) => o?.GetValue(name, StringComparison.OrdinalIgnoreCase)?.ToString();

        static string Md5(byte[] data)
        {
            using (var md5 = System.Security.Cryptography.MD5.Create())
                return string.Concat(md5.ComputeHash(data).Select(b => b.ToString("x2")));
        }

        string Folder(params string[] parts)
        {
            string path = System.IO.Path.Combine(new[] { root }.Concat(parts).ToArray());
            Directory.CreateDirectory(path);
            return path;
        }

        /// <summary>Reads a JSON data file the user puts in the data folder; null when absent.</summary>
        T DataFile<T>(string name) where T : class
        {
            string path = System.IO.Path.Combine(root, name);
            return File.Exists(path) ? JsonConvert.DeserializeObject<T>(File.ReadAllText(path)) : null;
        }

        void Save() => File.WriteAllText(System.IO.Path.Combine(root, "state.json"), JsonConvert.SerializeObject(state, Formatting.Indented));

        /// <summary>The parts of a multipart/form-data body: name -> (file name, bytes).</summary>
        static Dictionary<string, Tuple<string, byte[]>> Multipart(Request r)
        {
            var parts = new Dictionary<string, Tuple<string, byte[]>>(StringComparer.OrdinalIgnoreCase);
            string type = r.Headers["Content-Type"] ?? "";
            int b = type.IndexOf("boundary=", StringComparison.OrdinalIgnoreCase);
            if (b < 0)
                return parts;
            byte[] boundary = Encoding.ASCII.GetBytes("--" + type.Substring(b + 9).Trim('"'));
            byte[] body = r.Body;
            int pos = IndexOf(body, boundary, 0);
            while (pos >= 0)
            {
                int start = pos + boundary.Length + 2;
                int next = IndexOf(body, boundary, start);
                if (next < 0 || start >= body.Length)
                    break;
                int headerEnd = IndexOf(body, Encoding.ASCII.GetBytes("\r\n\r\n"), start);
                string headers = Encoding.UTF8.GetString(body, start, headerEnd - start);
                int dataStart = headerEnd + 4;
                byte[] data = new byte[Math.Max(0, next - 2 - dataStart)];
                Array.Copy(body, dataStart, data, 0, data.Length);
                string name = HeaderValue(headers, "name"), fileName = HeaderValue(headers, "filename");
                if (name != null)
                    parts[name] = Tuple.Create(fileName, data);
                pos = next;
            }
            return parts;
        }

        static string HeaderValue(string headers, string key)
        {
            var m = System.Text.RegularExpressions.Regex.Match(headers, "[; ]" + key + "=\"([^\"]*)\"");
            return m.Success ? m.Groups[1].Value : null;
        }

        static int IndexOf(byte[] data, byte[] pattern, int from)
        {
            for (int i = from; i <= data.Length - pattern.Length; i++)
            {
                int j = 0;
                while (j < pattern.Length && data[i + j] == pattern[j]) j++;
                if (j == pattern.Length) return i;
            }
            return -1;
        }

        #endregion
    }

    /// <summary>Everything the server remembers (DIR/state.json).</summary>
    class State
    {
        public Dictionary<string, Account> Accounts = new Dictionary<string, Account>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> Pins = new Dictionary<string, string>();
        public List<JObject> Orders = new List<JObject>();
        public List<ShareDoc> Docs = new List<ShareDoc>();
        public Dictionary<string, string> UploadTokens = new Dictionary<string, string>();
        public Dictionary<string, int> HotWords = new Dictionary<string, int>();
        public Dictionary<string, SupervisionFile> SupervisionFiles = new Dictionary<string, SupervisionFile>();
        public Dictionary<string, string> ReportTokens = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
        public Dictionary<string, string> ReportUploads = new Dictionary<string, string>();
        public List<Flow> Flows = new List<Flow>();
        public int LastId;
    }
}
