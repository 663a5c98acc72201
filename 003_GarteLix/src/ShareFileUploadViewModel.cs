/*
 * Backs the share-file upload window. SelectFileCommand lets the user pick one file and fills
 * FilePath and FileSize; FileName, FileExt and FileSelected are computed from FilePath on each
 * read. UploadCommand runs Upload, which validates the input, asks the share server for
 * permission, sends the file to Qiniu with the returned token and key, and then posts an UploadREQ
 * describing the file to the share server. Any failed stage shows a message box owned by the
 * window and stops. Only a completed final post closes the window with DialogResult true.
 */
using IxlaLix.ReportSystem.Common;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using Microsoft.Win32;
using Qiniu.Storage;
using ServiceStack;
using System;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Text.RegularExpressions;
using System.IO;
using System.Windows;

namespace GarteLix
{
    /// <summary>
    /// 用于分享的文件上传的MVVM模型
    /// </summary>
    public class ShareFileUploadViewModel : ViewModelBase
    {

        #region 构造函数

        /// <summary>
        /// The window is kept as the owner of every message box and is closed after a successful
        /// upload; the commands are created here, so they exist before any binding reads them.
        /// </summary>
        public ShareFileUploadViewModel(ShareFileUpload view)
        {
            this.view = view;

            InitCommands();
        }
        #endregion

        #region 定义命令


        /// <summary>
        /// 浏览文件命令
        /// </summary>
        public RelayCommand SelectFileCommand { get; private set; }


        /// <summary>
        /// 上传命令
        /// </summary>
        public RelayCommand UploadCommand { get; private set; }

        #endregion

        #region 属性

        /// <summary>
        /// 被上传文件的路径
        /// </summary>
        public string FilePath
        {
            get
            {
                return filePath;
            }
            set
            {
                if (filePath == value)
                {
                    return;
                }

                filePath = value;
                // FileName, FileSelected and FileExt have no backing fields and are computed from
                // filePath, so without these notices the bindings showing them would not refresh.
                RaisePropertyChanged(() => FilePath);

                RaisePropertyChanged(() => FileName);
                RaisePropertyChanged(() => FileSelected);
                RaisePropertyChanged(() => FileExt);


                // A non-empty path always overwrites Title, even one the user already typed; for
                // example "C:\docs\report.docx" sets Title to "report". Clearing the path leaves
                // Title as it was.
                if (!string.IsNullOrEmpty(value))
                {
                    Title = Path.GetFileNameWithoutExtension(value);
                }
            }
        }

        /// <summary>
        /// 文件名
        /// </summary>
        public string FileName
        {
            get
            {
                if (string.IsNullOrEmpty(FilePath))
                {
                    return null;
                }

                return Path.GetFileName(FilePath);
            }

        }

        /// <summary>
        /// 扩展名
        /// </summary>
        public string FileExt
        {
            get 
            {
                if (string.IsNullOrEmpty(FilePath))
                {
                    return null;
                }

                string ext = Path.GetExtension(FilePath);
                // Trimming the dot turns ".docx" into "docx". A file with no extension gives an
                // empty string, not null.
                return ext.Trim(new char[] { '.' });

            }
        }

        /// <summary>
        /// 文件大小
        /// </summary>
        public long FileSize
        {
            get { return fileSize; }
            set
            {
                if (fileSize == value)
                {
                    return;
                }

                fileSize = value;
                RaisePropertyChanged(() => FileSize);
            }
        }

        /// <summary>
        /// 是否选择了文件
        /// </summary>
        public bool FileSelected
        {
            get 
            {
                return !string.IsNullOrEmpty(FilePath);
            }
        }

     
        /// <summary>
        /// 标题
        /// </summary>
        public string Title
        {
            get { return title; }
            set
            {
                if (title == value)
                {
                    return;
                }
                
                title = value;
                RaisePropertyChanged(() => Title);
            }
        }

        /// <summary>
        /// 简介
        /// </summary>
        public string Brief
        {
            get { return brief; }
            set
            {
                if (brief == value)
                {
                    return;
                }

                brief = value;
                RaisePropertyChanged(() => Brief);
            }
        }

        /// <summary>
        /// 标签
        /// </summary>
        public string Tags
        {
            get { return tags; }
            set
            {
                if (tags == value)
                {
                    return;
                }
                tags = value;
                RaisePropertyChanged(() => Tags);
            }
        }

        #endregion

        #region 方法

        /// <summary>
        /// 初始化命令
        /// </summary>
        private void InitCommands()
        {
            SelectFileCommand = new RelayCommand(SelectFile);

            UploadCommand = new RelayCommand(Upload);
        }

        /// <summary>
        /// 浏览并选择文件
        /// </summary>
        private void SelectFile()
        {
            System.Windows.Forms.OpenFileDialog ofd = new System.Windows.Forms.OpenFileDialog();
            ofd.Multiselect = false;
            ofd.CheckFileExists = true;
            ofd.Filter = "所有文件|*.*";

            // Size is read in bytes only at selection time, so FileSize is not refreshed if the
            // file changes before upload.
            if (ofd.ShowDialog() == System.Windows.Forms.DialogResult.OK)
            {
                FilePath = ofd.FileName;
                FileSize = new FileInfo(FilePath).Length;
            }
        }

        /// <summary>
        /// 执行上传
        /// </summary>
        private void Upload()
        {
            // The order matters: local checks, then the server permission, then Qiniu, then the
            // share server record. Each failure returns before any later stage runs.
            if (!ValidateInput())
            {
                return;
            }

            //获取上传凭证
            GetUploadPermissionANS ans = GetUploadPermission();

            // A null answer means GetUploadPermission caught and logged an exception, so it is
            // reported as a connection failure.
            if (ans == null)
            {
                MessageBox.Show(view, "服务器连接失败，请确认网络连接");
                return;
            }

            if (!ans.permitted)
            {
                MessageBox.Show(view, "上传被拒绝，原因：" + ans.reason);
                return;
            }

            //执行上传至七牛
            string token = ans.token;
            UploadManager uploadManager = new UploadManager();

            UploadOptions options = null;

            try
            {
                // The Qiniu key is the fileName chosen by the server, not the local name. Only an
                // exception thrown here stops the method; the status check in OnUploadCompleted
                // shows a message but cannot stop the steps below.
                uploadManager.uploadFile(FilePath, ans.fileName, token, options, OnUploadCompleted);
            }
            catch//服务器上传失败
            {
                MessageBox.Show(view, "服务器连接失败，请确认网络连接");
                return;
            }

            //再上传至主站
            try
            {
                string retrieveUrl = AppConfig.URLForShareFile + "/uploadFile";

                BytesSuffixConverter bitosConverter = new BytesSuffixConverter();

                // The user fields use the same CellphoneNumber and Contact as the permission
                // request. The MD5 is computed again from the file, uploadDate is the local date
                // as yyyy-MM-dd, and url comes from the permission answer.
                UploadREQ uploadReq = new UploadREQ()
                {
                    title = this.Title,
                    fileName = this.FileName,
                    fileExt = this.FileExt,
                    tags = this.Tags,
                    briefIntro = this.Brief,
                    userId = GlobalContext.Instance.UserInfo.CellphoneNumber,
                    userName = GlobalContext.Instance.UserInfo.Contact,
                    uploadDate = DateTime.Now.ToString("yyyy-MM-dd"),
                    fileSizeOrg = this.FileSize,
                    md5 = Utilities.GetMD5HashFromFile(FilePath),
                    url = ans.url,
                    fileSize = ((string)bitosConverter.Convert(FileSize, null, null, System.Globalization.CultureInfo.CurrentCulture)).Replace(" ", "")
                };

                byte[] postData = ObjToByteArray.Convert(uploadReq);

                HttpWebRequest request = (HttpWebRequest)WebRequest.Create(retrieveUrl);
                request.Method = "POST";
                request.ContentType = "object/array";
                // ContentLength is set before the stream is opened so that it matches the byte
                // array written next.
                request.ContentLength = postData.Length;
                Stream myRequestStream = request.GetRequestStream();
                myRequestStream.Write(postData, 0, postData.Length);
                myRequestStream.Close();


                HttpWebResponse response;
                // The response body is never read. HttpWebRequest.GetResponse throws WebException
                // for error status codes, so reaching the next line is what counts as success
                // here.
                response = (HttpWebResponse)request.GetResponse();
                Stream myResponseStream = response.GetResponseStream();

                MessageBox.Show(view, "上传成功");

                // Setting DialogResult to true tells the code that opened this window with
                // ShowDialog that the upload finished.
                view.DialogResult = true;
                view.Close();
            }
            catch (Exception e)
            {
                // A failure of the share-server post is logged and shown with the same generic
                // connection message.
                App.LogHelper.LogErrMsg(e);
                MessageBox.Show(view,"服务器连接失败，请确认网络连接");
            }
        }

        /// <summary>
        /// 验证输入
        /// </summary>
        /// <returns>
        ///     true  验证成功
        ///     false 验证失败
        /// </returns>
        private bool ValidateInput()
        {
   
            // Checks run in the order tags, file, title, brief; the first one that fails shows its
            // message and returns false.
            string tags = Tags;
            if (!string.IsNullOrEmpty(tags))
            {
                // Only this local copy is normalized for the check; UploadREQ still receives Tags
                // exactly as typed.
                tags = tags.Replace('，', ',').Replace(" ", "");//替换中文逗号，以及去掉空格
                // The pattern has no ^ or $ anchors, so IsMatch succeeds when any run of
                // characters other than commas and whitespace appears. With spaces removed, ",,"
                // is rejected while "a,,b" passes.
                Regex reg = new Regex(@"(([^,\s]\s+)?[^,\s]+,)*([^,\s]\s+)?[^,\s]+[,\s]*");
                if (!reg.IsMatch(tags))
                {
                    MessageBox.Show(view, "输入内容格式有误，所有的标签用一个英文逗号','分隔开，且各标签间不能有空格");
                    return false;
                }
            }

            if (string.IsNullOrEmpty(FilePath))
            {
                MessageBox.Show(view, "请选择上传文件");
                return false;
            }
            // This catches a file that was moved or deleted after it was selected.
            if (!File.Exists(FilePath))
            {
                MessageBox.Show(view, "选择的文件不存在");
                return false;
            }
            // Only null or empty is rejected; a title made of spaces passes.
            if (string.IsNullOrEmpty(Title))
            {
                MessageBox.Show(view, "标题不能为空");
                return false;
            }
            // Length counts UTF-16 code units, so 50 is a limit on characters as .NET counts them.
            if (Title.Length > 50)
            {
                MessageBox.Show(view, "标题长度不能超过50字");
                return false;
            }
            // A null brief is allowed; only text longer than 300 characters is rejected.
            if (Brief != null && Brief.Length > 300)
            {
                MessageBox.Show(view, "简介不能超过300字");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 获取上传凭证
        /// </summary>
        private GetUploadPermissionANS GetUploadPermission()
        {
            string url = AppConfig.URLForShareFile + "/getUploadPermission";

            GetUploadPermissionANS ans = null;
            try
            {
                // ServiceStack's JsonServiceClient serializes the request to JSON and deserializes
                // the reply into GetUploadPermissionANS; the client is disposed once the call
                // returns.
                using (JsonServiceClient client = new JsonServiceClient(url))
                {
                    client.HttpMethod = "POST";

                    GetUploadPermissionREQ req = new GetUploadPermissionREQ()
                    {
                        userId = GlobalContext.Instance.UserInfo.CellphoneNumber,
                        userName = GlobalContext.Instance.UserInfo.Contact,
                        title = this.Title,
                        fileSize = this.FileSize,
                        fileExt = this.FileExt,
                        md5 = Utilities.GetMD5HashFromFile(filePath)
                    };

                    ans = client.Send<GetUploadPermissionANS>(req);
                }

            }
            catch (Exception e)
            {
                // The exception is logged and swallowed, so ans stays null, and Upload treats that
                // as a connection failure.
                App.LogHelper.LogErrMsg(e);
            }

            return ans;
        }

        #endregion

        #region 字段

        /// <summary>
        /// 此MVVM对应的窗口
        /// </summary>
        private ShareFileUpload view;

        /// <summary>
        /// 被上传的文件路径
        /// </summary>
        private string filePath;

        /// <summary>
        /// 文件的大小，单位：字节
        /// </summary>
        private long fileSize;

    
        /// <summary>
        /// 标题
        /// </summary>
        private string title;

        /// <summary>
        /// 简介
        /// </summary>
        private string brief;

        /// <summary>
        /// 标签
        /// </summary>
        private string tags;

        #endregion

        /// <summary>
        /// 上传至七牛完成后的回调
        /// </summary>
        /// <param name="fileKey">文件名</param>
        /// <param name="respInfo">回复信息</param>
        /// <param name="response">回复内容</param>
        private void OnUploadCompleted(string fileKey, Qiniu.Http.ResponseInfo respInfo, string response)
        {
            // Any status other than 200 only shows a message box. Nothing is passed back to
            // Upload, so the share-server post still runs.
            if (respInfo.StatusCode != 200)
            {
                MessageBox.Show(view, "服务器连接失败，请确认网络连接");
                return;
            }
        }
    }
}
