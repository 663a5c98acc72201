// Local stand-in for ServiceStack's JsonServiceClient (own code, not the vendor's): the members the
// suite calls. A request DTO goes to ServiceStack's pre-defined route {BaseUri}/json/reply/{DtoName},
// as JSON in the body (POST) or as the query string (GET); the JSON work is done by Newtonsoft.Json.
// An error answer carrying a ResponseStatus becomes a WebServiceException; a failed connection stays
// a System.Net.WebException. The encrypted client sends requests as they are.
using System;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using ServiceStack.Text;

namespace ServiceStack
{
    /// <summary>Marks a request DTO whose answer is TResponse.</summary>
    public interface IReturn<TResponse> { }

    public static class HttpMethods
    {
        public const string Get = "GET";
        public const string Post = "POST";
    }

    /// <summary>Error part of a ServiceStack answer.</summary>
    public class ResponseStatus
    {
        public string ErrorCode { get; set; }
        public string Message { get; set; }
    }

    public class WebServiceException : Exception
    {
        public WebServiceException(string statusDescription, Exception innerException)
            : base(statusDescription, innerException) { }

        public ResponseStatus ResponseStatus { get; set; }
        public string ErrorMessage => ResponseStatus?.Message ?? Message;
    }

    /// <summary>The client GetEncryptedClient hands out.</summary>
    public interface IEncryptedClient
    {
        TResponse Send<TResponse>(IReturn<TResponse> request);
        Task<TResponse> SendAsync<TResponse>(IReturn<TResponse> request);
    }

    public class JsonServiceClient : IEncryptedClient, IDisposable
    {
        public JsonServiceClient(string baseUri)
        {
            BaseUri = baseUri;
        }

        public string BaseUri { get; set; }

        public void SetBaseUri(string baseUri) => BaseUri = baseUri;
        public string UserName { get; set; }
        public string Password { get; set; }
        public bool AlwaysSendBasicAuthHeader { get; set; }
        public TimeSpan? Timeout { get; set; }

        /// <summary>Method Send and SendAsync use; POST when unset.</summary>
        public string HttpMethod { get; set; }

        public void SetCredentials(string userName, string password)
        {
            UserName = userName;
            Password = password;
        }

        /// <summary>No message encryption here: the returned client sends requests as they are.</summary>
        public IEncryptedClient GetEncryptedClient(string serverPublicKeyXml) => this;

        public TResponse Send<TResponse>(IReturn<TResponse> request) => Send<TResponse>((object)request);

        public TResponse Send<TResponse>(object request) => Exchange<TResponse>(HttpMethod ?? HttpMethods.Post, request);

        public Task<TResponse> SendAsync<TResponse>(IReturn<TResponse> request) => SendAsync<TResponse>((object)request);

        public Task<TResponse> SendAsync<TResponse>(object request)
        {
            string method = HttpMethod ?? HttpMethods.Post;
            return Task.Run(() => Exchange<TResponse>(method, request));
        }

        public TResponse Get<TResponse>(object request) => Exchange<TResponse>(HttpMethods.Get, request);

        public Task<TResponse> GetAsync<TResponse>(object request) => Task.Run(() => Exchange<TResponse>(HttpMethods.Get, request));

        public void Dispose() { }

        TResponse Exchange<TResponse>(string method, object request)
        {
            string url = BaseUri.TrimEnd('/') + "/json/reply/" + request.GetType().Name;
            bool withBody = method != HttpMethods.Get;
            if (!withBody)
                url += QueryString(request);

            var web = (HttpWebRequest)WebRequest.Create(url);
            web.Method = method;
            web.Accept = "application/json";
            if (Timeout.HasValue)
                web.Timeout = (int)Timeout.Value.TotalMilliseconds;
            // The header goes out only when AlwaysSendBasicAuthHeader is set, and a 401 answer is
            // never retried with the credentials, unlike ServiceStack, which resends with the
            // Basic header after the challenge.
            if (AlwaysSendBasicAuthHeader && UserName != null)
                web.Headers[HttpRequestHeader.Authorization] =
                    "Basic " + Convert.ToBase64String(Encoding.UTF8.GetBytes(UserName + ":" + Password));
            if (withBody)
            {
                byte[] body = Encoding.UTF8.GetBytes(JsonText.Serialize(request));
                web.ContentType = "application/json";
                web.ContentLength = body.Length;
                using (Stream s = web.GetRequestStream())
                    s.Write(body, 0, body.Length);
            }

            try
            {
                using (var response = (HttpWebResponse)web.GetResponse())
                    return JsonText.Deserialize<TResponse>(ReadBody(response));
            }
            catch (WebException ex) when (ex.Response is HttpWebResponse error)
            {
                string text = ReadBody(error);
                ResponseStatus status = null;
                try
                {
                    var token = JObject.Parse(text).GetValue("ResponseStatus", StringComparison.OrdinalIgnoreCase);
                    status = token?.ToObject<ResponseStatus>();
                }
                catch (Exception) { }
                throw new WebServiceException(error.StatusDescription, ex) { ResponseStatus = status };
            }
        }

        static string ReadBody(HttpWebResponse response)
        {
            using (var reader = new StreamReader(response.GetResponseStream(), Encoding.UTF8))
                return reader.ReadToEnd();
        }

        static string QueryString(object request)
        {
            var pairs = request.GetType().GetProperties()
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .Select(p => new { p.Name, Value = p.GetValue(request, null) })
                .Where(p => p.Value != null)
                .Select(p => Uri.EscapeDataString(p.Name) + "=" + Uri.EscapeDataString(QueryValue(p.Value)))
                .ToList();
            return pairs.Count == 0 ? "" : "?" + string.Join("&", pairs);
        }

        static string QueryValue(object value)
        {
            switch (value)
            {
                case string s: return s;
                case bool b: return b ? "true" : "false";
                case DateTime d: return d.ToString("o", CultureInfo.InvariantCulture);
                case Enum e: return e.ToString();
                case IFormattable f: return f.ToString(null, CultureInfo.InvariantCulture);
                default: return JsonText.Serialize(value);
            }
        }
    }
}
