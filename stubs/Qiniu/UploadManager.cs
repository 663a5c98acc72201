// Local stand-in for the Qiniu storage upload client (own code, not the vendor's): the members the
// suite calls. uploadFile posts the file as multipart/form-data (fields token, key, file) to the
// upload host named by the setting QiniuUploadHost (Qiniu.Conf.Config.UploadHost), i.e. the local
// server, and reports the answer to the completion handler. No host is built in.
using System;
using System.IO;
using System.Net;
using System.Text;
using Qiniu.Conf;
using Qiniu.Http;

namespace Qiniu.Storage
{
    public delegate void UpCompletionHandler(string key, ResponseInfo respInfo, string response);

    /// <summary>Upload options; the suite passes null (defaults).</summary>
    public class UploadOptions
    {
    }

    public class UploadManager
    {
        /// <summary>Uploads localFile under key with the upload token; the handler gets the HTTP status
        /// and body. Throws when no upload host is set or the host cannot be reached.</summary>
        public void uploadFile(string localFile, string key, string token, UploadOptions options, UpCompletionHandler upCompletionHandler)
        {
            string host = Config.UploadHost;
            if (string.IsNullOrEmpty(host))
                throw new InvalidOperationException("No upload host: set the appSettings key QiniuUploadHost.");

            string boundary = "----qiniu" + Guid.NewGuid().ToString("N");
            var body = new MemoryStream();
            WriteField(body, boundary, "token", token);
            WriteField(body, boundary, "key", key);
            WriteText(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"file\"; filename=\""
                + Path.GetFileName(localFile) + "\"\r\nContent-Type: application/octet-stream\r\n\r\n");
            byte[] content = File.ReadAllBytes(localFile);
            body.Write(content, 0, content.Length);
            WriteText(body, "\r\n--" + boundary + "--\r\n");

            var request = (HttpWebRequest)WebRequest.Create(host);
            request.Method = "POST";
            request.ContentType = "multipart/form-data; boundary=" + boundary;
            request.ContentLength = body.Length;
            using (Stream s = request.GetRequestStream())
                body.WriteTo(s);

            HttpWebResponse response;
            try
            {
                response = (HttpWebResponse)request.GetResponse();
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse error)
            {
                response = error;
            }
            using (response)
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
            {
                string text = reader.ReadToEnd();
                upCompletionHandler?.Invoke(key, new ResponseInfo { StatusCode = (int)response.StatusCode }, text);
            }
        }

        static void WriteField(Stream body, string boundary, string name, string value)
        {
            WriteText(body, "--" + boundary + "\r\nContent-Disposition: form-data; name=\"" + name + "\"\r\n\r\n" + value + "\r\n");
        }

        static void WriteText(Stream body, string text)
        {
            byte[] bytes = Encoding.UTF8.GetBytes(text);
            body.Write(bytes, 0, bytes.Length);
        }
    }
}

namespace Qiniu.Http
{
    /// <summary>Answer of an upload: the HTTP status code.</summary>
    public class ResponseInfo
    {
        public int StatusCode { get; set; }
    }
}

namespace Qiniu.Conf
{
    /// <summary>Where uploads go: the appSettings key QiniuUploadHost of the running program's
    /// config file (e.g. http://127.0.0.1:8765/qiniu/upload); may be set in code.</summary>
    public static class Config
    {
        public static string UploadHost { get; set; } = System.Configuration.ConfigurationManager.AppSettings["QiniuUploadHost"];
    }
}

// The suite imports these namespaces and uses nothing from them; the markers let the imports resolve.
namespace Qiniu.IO { internal static class NamespaceMarker { } }
namespace Qiniu.RS { internal static class NamespaceMarker { } }
namespace Qiniu.RS.URLUti { internal static class NamespaceMarker { } }
