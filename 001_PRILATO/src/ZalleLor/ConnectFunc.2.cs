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
    public static class ConnectFunc
    {
        /// <summary>
        /// 尝试保存用户信息数据到本地
        /// </summary>
        /// <param name="userInfo"></param>
        internal static void TrySetUserInfoFromLocalDB(DorvaVelUserInfo userInfo)
        {
            OfficeInteropeLibrary.VariableTransport.SetValue("dudaouid", userInfo.duuid);
            OfficeInteropeLibrary.VariableTransport.SetValue("dudaopwd", userInfo.dupwd);
        }

        /// <summary>
        /// 尝试从本地获取用户信息数据
        /// </summary>
        /// <returns></returns>
        public static DorvaVelUserInfo TryGetUserInfoFromLocalDB()
        {
            string duuid = "";
            string dupwd = "";
            DorvaVelUserInfo userInfo = new DorvaVelUserInfo();

            try
            {
                duuid = OfficeInteropeLibrary.VariableTransport.GetValue("dudaouid");
                dupwd = OfficeInteropeLibrary.VariableTransport.GetValue("dudaopwd");

                if (String.IsNullOrEmpty(duuid))
                    throw new Exception();
                if (String.IsNullOrEmpty(dupwd))
                    throw new Exception();

                userInfo.duuid = duuid;
                userInfo.dupwd = dupwd;

                if (string.IsNullOrEmpty(duuid))
                    throw new Exception();
            }
            catch
            {
                userInfo = null;
            }

            return userInfo;
        }

        /// <summary>
        /// 与服务器联系
        /// </summary>
        /// <param name="userinfo">用户信息</param>
        /// <returns>验证成功返回带令牌的用户信息；验证失败返回null</returns>
        public static DorvaVelUserInfo ContactWithServer(DorvaVelUserInfo userinfo)
        {
            string hostUrl = Configuration.GetBrokerInfo().Url;
            //联系SSO的连接
            string contactUrl = hostUrl + @"/user/ssoLogin";

            string postData = "";

            DorvaVelUserInfo loginfo = userinfo;

            //SSO用户验证
            postData += "username=" + Uri.EscapeDataString(userinfo.duuid ?? "");
            postData += "&password=" + Uri.EscapeDataString(userinfo.dupwd ?? "");

            HttpWebRequest myURLRequest = (HttpWebRequest)HttpWebRequest.Create(contactUrl);
            myURLRequest.Method = "POST";
            myURLRequest.ContentType = "application/x-www-form-urlencoded";
            string jsonResponse = "";
            try
            {
                byte[] data = Encoding.UTF8.GetBytes(postData);
                myURLRequest.ContentLength = data.Length;
                using (Stream writer = myURLRequest.GetRequestStream())
                {
                    writer.Write(data, 0, data.Length);
                }
                HttpWebResponse response = (HttpWebResponse)myURLRequest.GetResponse();
                Stream stream = response.GetResponseStream();
                using (StreamReader sr = new StreamReader(stream))
                {
                    jsonResponse = sr.ReadLine();
                    ContactResponse theresponse = ConnectFunc.JSONStringToContactResponse(jsonResponse);
                    if (theresponse.data.ToLower() == "false")
                        throw new Exception();
                    loginfo.token = theresponse.Msg.token;
                }

                if (loginfo == null)
                    throw new Exception();

                return loginfo;
            }
            catch (Exception ex)
            {
                LogHelperLocator.LogHelper.LogErrMsg(ex);
                return null;
            }
        }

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
                byte[] responseArray = webclient.UploadFile(submitFileUrl, "POST", fsPath);

                string Response = System.Text.Encoding.Default.GetString(responseArray);
                UpdateFileResponse fileResponse = ConnectFunc.JSONStringToUpdateFileResponse(Response);
                if (fileResponse.result.ToLower() != "true")
                    throw new Exception();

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
                    string Response = sr.ReadLine();
                    UpdateResponse theresponse = ConnectFunc.JSONStringToUpdateResponse(Response);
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
