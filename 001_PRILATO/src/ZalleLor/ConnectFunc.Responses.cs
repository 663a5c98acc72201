/*
 * Sends a report file to the broker's server in two requests and turns the JSON replies into
 * response objects. SendFileToServer first uploads the file and stores the returned file ID in the
 * UpdateFile. It then posts that object as JSON to the commit address, with the host taken from
 * Configuration.GetBrokerInfo on each call. The JSONStringTo methods deserialize each reply with
 * JavaScriptSerializer.
 */
using System;
using System.Net;
using System.IO;
using System.Text;
using System.Windows;
using IxlaLix.ReportSystem.WordAddinCommon;
using IxlaLix.ReportSystem.Common;
using System.Web.Script.Serialization;
using NetOffice.WordApi;

namespace ZalleLor
{
    public static partial class ConnectFunc
    {
        public static ContactResponse JSONStringToContactResponse(string JsonStr)
        {
            JavaScriptSerializer Serializer = new JavaScriptSerializer();
            ContactResponse obj = Serializer.Deserialize<ContactResponse>(JsonStr);
            return obj;
        }

        /// <summary>
        /// 向服务器发送文件
        /// </summary>
        /// <param name="fileInfo">文件信息</param>
        /// <param name="fsPath">文件路径</param>
        /// <param name="errMsg">错误信息</param>
        /// <returns>服务器返回的提交结果；上传或提交失败返回null</returns>
        public static UpdateResponse SendFileToServer(UpdateFile fileInfo, string fsPath, out string errMsg)
        {
            string hostUrl = Configuration.GetBrokerInfo().Url;
            //提交更新的地址
            string updateUrl = hostUrl + @"/notice/commit";
            //上传文件的地址
            string submitFileUrl = hostUrl + @"/notice/uploadFile";

            string postData = "";

            try
            {
                WebClient webclient = new WebClient();
                // UploadFile posts the file at fsPath as multipart form data to the upload
                // address.
                byte[] responseArray = webclient.UploadFile(submitFileUrl, "POST", fsPath);

                // The upload reply is decoded with the system's default ANSI code page, while the
                // commit reply below goes through StreamReader, which defaults to UTF-8.
                string Response = System.Text.Encoding.Default.GetString(responseArray);
                UpdateFileResponse fileResponse = ConnectFunc.JSONStringToUpdateFileResponse(Response);
                // Any result other than "true" (in any case) throws into the catch below. A
                // refused upload therefore ends like a network failure: a null return and a null
                // errMsg.
                if (fileResponse.result.ToLower() != "true")
                    throw new Exception();

                // fileInfo is changed in place, so the caller's object carries the file ID even if
                // the commit then fails.
                fileInfo.fileStream = fileResponse.fileId;
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex);
                errMsg = null;
                return null;
            }

            postData = JsonHelper.Serialize(fileInfo);

            HttpWebRequest myURLRequest = (HttpWebRequest)HttpWebRequest.Create(updateUrl);
            myURLRequest.Method = "POST";
            myURLRequest.ContentType = "application/json;charset=utf-8";
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(postData);
                myURLRequest.ContentLength = data.Length;
                Stream writer = myURLRequest.GetRequestStream();
                writer.Write(data, 0, data.Length);
                writer.Close();
                HttpWebResponse response = (HttpWebResponse)myURLRequest.GetResponse();
                Stream stream = response.GetResponseStream();
                using (StreamReader sr = new StreamReader(stream))
                {
                    // Only the first line of the reply is parsed.
                    string Response = sr.ReadLine();
                    UpdateResponse theresponse = ConnectFunc.JSONStringToUpdateResponse(Response);
                    // A success of "false" (in any case) passes the server's message out. The
                    // response is returned either way, so callers check success, while a null
                    // return means a request itself failed.
                    if (theresponse.success.ToLower() == "false")
                    {
                        errMsg = theresponse.message;
                    }
                    else
                        errMsg = null;
                    return theresponse;
                }
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex);
                errMsg = null;
                return null;
            }
        }

        public static UpdateResponse JSONStringToUpdateResponse(string JsonStr)
        {
            JavaScriptSerializer Serializer = new JavaScriptSerializer();
            UpdateResponse obj = Serializer.Deserialize<UpdateResponse>(JsonStr);
            return obj;
        }

        public static UpdateFileResponse JSONStringToUpdateFileResponse(string JsonStr)
        {
            JavaScriptSerializer Serializer = new JavaScriptSerializer();
            UpdateFileResponse obj = Serializer.Deserialize<UpdateFileResponse>(JsonStr);
            return obj;
        }

    }
}
