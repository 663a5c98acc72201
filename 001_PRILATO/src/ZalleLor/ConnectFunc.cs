/*
 * Stores and reads a broker id, login name and password through VariableTransport, then uses them
 * to talk to the broker's server over HTTP. Each server call finds its broker in
 * Configuration.Brokers by brokerId, builds the endpoint from that broker's Url and sets the Host
 * header from it. ContactWithServer adds a token to the user info. QueryFlows posts a JSON query.
 * SendFileToServer first uploads the raw file, then posts a record carrying the returned file id.
 * Failures are logged and mostly returned as null.
 */
#region

using System.Linq;
using System.Net;
using System.Web.Script.Serialization;

#endregion

namespace ZalleLor
{
    public static partial class ConnectFunc
    {
        /// <summary>
        ///     设置本地用户信息
        /// </summary>
        /// <param name="userInfo"></param>
        internal static void TrySetUserInfoFromLocalDB(DorvaVelUserInfo userInfo)
        {
            // These three keys must match the ones read in TryGetUserInfoFromLocalDB, or the
            // stored account cannot be found again.
            OfficeInteropeLibrary.VariableTransport.SetValue("BrokerId",userInfo.brokerId);
            OfficeInteropeLibrary.VariableTransport.SetValue("LoginName",userInfo.duuid);
            OfficeInteropeLibrary.VariableTransport.SetValue("LoginPwd",userInfo.dupwd);
            PRILATO.Common.Utils.Logger.LogHelper.LogDebugMsg("再次记录de登录账号成功{0}", userInfo.duuid);
        }

        /// <summary>
        ///     获取本地账号信息
        /// </summary>
        /// <returns></returns>
        public static DorvaVelUserInfo TryGetUserInfoFromLocalDB()
        {
            var value2 = "";
            var value3 = "";
            var value4 = "";
            var res = new DorvaVelUserInfo();
           
            try
            {
                value4 = OfficeInteropeLibrary.VariableTransport.GetValue("BrokerId");
                value2 = OfficeInteropeLibrary.VariableTransport.GetValue("LoginName");
                value3 = OfficeInteropeLibrary.VariableTransport.GetValue("LoginPwd");
                PRILATO.Common.Utils.Logger.LogHelper.LogDebugMsg("尝试获取de登录账号{0}", value2);
                // If any of the three values is null or empty, the method returns null rather than
                // a partly filled object, so callers can read null as "no stored account".
                if (string.IsNullOrEmpty(value4)) return null;
                if (string.IsNullOrEmpty(value2)) return null;
                if (string.IsNullOrEmpty(value3)) return null;
                res.duuid = value2;
                res.dupwd = value3;
                res.brokerId = value4;
            }
            catch
            {
                // An exception from any of the reads also gives null.
                res = null;
            }
            return res;
        }

        /// <summary>
        ///     解析服务器返回数据
        /// </summary>
        /// <param name="userinfo"></param>
        /// <returns></returns>
        public static DorvaVelUserInfo ContactWithServer(DorvaVelUserInfo userinfo)
        {
            //找到券商
            var broker = Configuration.Brokers.FirstOrDefault(b => b.ID == userinfo.brokerId);
            // brokerId must match a configured broker. Otherwise FirstOrDefault gives null and
            // reading Url throws here, outside the try, so the exception reaches the caller
            // instead of being logged.
            var BServerUrl = broker.Url;
            var url = BServerUrl + @"/EssayBookOtherUser/LoginWithDuan";
            var GetData = "";
            var res = userinfo;
            // The login name and password travel as query parameters. The POST itself writes no
            // body.
            GetData += @"duuid=" + userinfo.duuid;
            GetData += @"&dupwd=" + userinfo.dupwd;
            var request = (HttpWebRequest)WebRequest.Create(url + @"?" + GetData);
            request.Method = @"POST";
            request.Host = new System.Uri(BServerUrl).Host;
            request.ContentType = "application/javascript;charset=utf-8;";
            var rdata = "";
            try
            {
                var wr = (HttpWebResponse)request.GetResponse();
                var stream = wr.GetResponseStream();
                using (var read = new System.IO.StreamReader(stream))
                {
                    // Only the first line of the reply is read, so the JSON answer is expected on
                    // a single line.
                    rdata = read.ReadLine();
                    try
                    {
                        // The reply is first read as the success shape. A data value of "false" in
                        // any case, or a parse failure, goes to the catch, which re-reads the same
                        // text as ContactResponse2 and throws with its Msg. The outer catch logs
                        // that and returns null.
                        var contact = JSONDeserialize<ContactResponse>(rdata);

                        if (contact.data.ToLower() == "false") throw new System.Exception();
                        // res is the same instance as userinfo, so the caller's object also
                        // receives the token.
                        res.token = contact.Msg.token;
                    }
                    catch
                    {
                        var contact = JSONDeserialize<ContactResponse2>(rdata);
                        throw new System.Exception(contact.Msg);
                    }
                }
                if (res == null) throw new System.Exception();
                return res;
            }
            catch (System.Exception ex)
            {
                PRILATO.Common.Utils.Logger.LogHelper.LogErrMsg(ex);
                return null;
            }
        }

        /// <summary>
        ///     查询备案列表
        /// </summary>
        /// <param name="userInfo"></param>
        /// <param name="req"></param>
        /// <returns></returns>
        public static QueryFlowsResponse QueryFlows(DorvaVelUserInfo userInfo, QueryFlowsRequest req)
        {
            //找到券商
            var broker = Configuration.Brokers.FirstOrDefault(b => b.ID == userInfo.brokerId);
            var BServerUrl = broker.Url;
            var url = BServerUrl + @"/EssayBookOtherUser/GetDuanFlows";
            // The body is req as JSON, sent as UTF-8.
            var requestStr = PRILATO.Common.Utils.JsonHelper.Serialize(req);
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = @"POST";
            request.ContentType = "application/javascript;charset=utf-8;";
            request.Host = new System.Uri(BServerUrl).Host;
            try
            {
                var requestStringArr = System.Text.Encoding.UTF8.GetBytes(requestStr);
                // ContentLength is the UTF-8 byte count, not the character count: one Chinese
                // character counts as 3 bytes. It must be set before GetRequestStream and equal
                // what is written.
                request.ContentLength = (long)requestStringArr.Length;
                var sw = request.GetRequestStream();
                sw.Write(requestStringArr, 0, requestStringArr.Length);
                sw.Close();
                var wr = (HttpWebResponse)request.GetResponse();
                var stream = wr.GetResponseStream();
                using (var read = new System.IO.StreamReader(stream))
                {
                    var data = read.ReadLine();
                    var res = JSONDeserialize<QueryFlowsResponse>(data);
                    return res;
                }
            }
            catch (System.Exception ex)
            {
                // A 401 is recognised only by this localized message text. It returns a response
                // with result = true and nothing else, not null. A message in another UI language
                // falls through to logging and null.
                if (ex.Message.Contains("遇到 HTTP 状态 401,对资源的访问是未经授权的。"))
                {
                    return new QueryFlowsResponse()
                    {
                        result = true
                    };
                }
                PRILATO.Common.Utils.Logger.LogHelper.LogErrMsg(ex);
                return null;
            }
        }


        /// <summary>
        ///     文件上传
        /// </summary>
        /// <param name="userInfo"></param>
        /// <param name="fileInfo"></param>
        /// <param name="fsPath"></param>
        /// <param name="errMsg"></param>
        /// <returns></returns>
        public static UpdateResponse SendFileToServer(DorvaVelUserInfo userInfo, UpdateFile fileInfo, string fsPath,out string errMsg)
        {
            //找到券商
            var broker = Configuration.Brokers.FirstOrDefault(b => b.ID == userInfo.brokerId);
            string BServerUrl = broker.Url;
            // There are two endpoints. url2 receives the raw file, and url then receives the JSON
            // record that refers to the uploaded file's id.
            var url = BServerUrl + @"/EssayBookOtherUser/PostDuanFile";
            var url2 = BServerUrl + @"/Ashx/uploadHandler.ashx";
            var requestStr = "";
            try
            {
                System.Net.WebClient mywebclient = new System.Net.WebClient();
                mywebclient.Headers.Set(HttpRequestHeader.Host, new System.Uri(BServerUrl).Host);
                // The file at fsPath is posted as multipart form data. The reply bytes are decoded
                // with the system default encoding, unlike the UTF-8 request below.
                byte[] responseArray = mywebclient.UploadFile(url2, @"POST", fsPath);
                var responseStr = System.Text.Encoding.Default.GetString(responseArray);
                UpdateFileResponse fileResponse =
                    JSONDeserialize<UpdateFileResponse>(responseStr);
                // result is compared with "true" regardless of case. Any other value, or a parse
                // failure, stops before the second request and leaves errMsg null.
                if (fileResponse.result.ToLower() != "true") throw new System.Exception();
                // The caller's fileInfo is changed: its fileStream now holds the server's file id,
                // so the serialized record refers to the uploaded file.
                fileInfo.fileStream = fileResponse.fileId;
            }
            catch (System.Exception ex)
            {
                PRILATO.Common.Utils.Logger.LogHelper.LogErrMsg(ex);
                errMsg = null;
                return null;
            }
            requestStr = PRILATO.Common.Utils.JsonHelper.Serialize(fileInfo);
            var request = (HttpWebRequest)WebRequest.Create(url);
            request.Method = @"POST";
            request.ContentType = "application/javascript;charset=utf-8;";
            request.Host = new System.Uri(BServerUrl).Host;
            try
            {
                var requestStringArr = System.Text.Encoding.UTF8.GetBytes(requestStr);
                request.ContentLength = (long)requestStringArr.Length;
                var sw = request.GetRequestStream();
                sw.Write(requestStringArr, 0, requestStringArr.Length);
                sw.Close();
                var wr = (HttpWebResponse)request.GetResponse();
                var stream = wr.GetResponseStream();
                using (var read = new System.IO.StreamReader(stream))
                {
                    var data = read.ReadLine();
                    var res = JSONDeserialize<UpdateResponse>(data);
                    // errMsg takes the server's message only when success is "false". Any other
                    // value gives null. A null success throws and ends in the catch below.
                    if (res.success.ToLower() == "false")
                    {
                        errMsg = res.message;
                    }
                    else
                        errMsg = null;
                    return res;
                }
            }
            catch (System.Exception ex)
            {
                PRILATO.Common.Utils.Logger.LogHelper.LogErrMsg(ex);
                errMsg =null;
                return null;
            }
        }

        /// <summary>
        ///     json反序列化
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="JsonStr"></param>
        /// <returns></returns>
        public static T JSONDeserialize<T>(string JsonStr)
        {
            // A malformed string throws here, and each caller's catch turns that into a logged
            // null result.
            var jss = new JavaScriptSerializer();
            var t = jss.Deserialize<T>(JsonStr);
            return t;
        }
    }
}
