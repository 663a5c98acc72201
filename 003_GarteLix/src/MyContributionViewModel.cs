/*
 * Backs a view that lists the documents the current user has contributed, with commands to upload,
 * download and delete them. GetMyContributions starts an asynchronous GET keyed by the user's
 * cellphone number. Its continuation switches to the view's dispatcher, clears IsBusy and replaces
 * MyContributions with a freshly built collection. Download asks the service for a permission and
 * a URL before opening the URL in a browser process. Delete posts a JSON request and removes the
 * item locally only when the reply carries no alert. Uploading goes through a modal dialog and
 * reloads the list when the dialog succeeds, and the classes at the end are the request and reply
 * shapes for these calls.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System;
using System.Collections.Generic;
using System.Windows;
using System.Text;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using System.IO;
using System.Net;
using IxlaLix.ReportSystem.Common;

namespace GarteLix
{
    public class MyContributionViewModel : ViewModelBase
    {
        #region private

        /// <summary>
        /// Kept for its Dispatcher, which the callback uses to run its UI updates on the UI thread.
        /// </summary>
        private MyContribution view;
        private ObservableCollection<DocModel> myContributions;
        private bool isBusy;

        #endregion private

        #region Constructor

        public MyContributionViewModel(MyContribution view)
        {
            this.view = view;
            // Commands are created in the constructor, so they exist before the view binds to
            // them.
            InitCommands();
        }

        #endregion Constructor

        #region Method

        public void GetMyContributions()
        {
            // Cleared again in GetMyContributionsCallBack once the request finishes.
            IsBusy = true;
            string serviceUrl = AppConfig.URLForShareFile + "GetMyContribution";
            try
            {
                using (var client = new ServiceStack.JsonServiceClient(serviceUrl))
                {
                    Task<GetMyContributionANS> task = client.GetAsync<GetMyContributionANS>(new GetMyContributionREQ() { userId = GlobalContext.Instance.UserInfo.CellphoneNumber });
                    // The continuation is not bound to the UI thread, which is why the callback
                    // wraps its work in Dispatcher.Invoke.
                    task.ContinueWith(GetMyContributionsCallBack);
                }
            }
            catch (Exception ex)
            {
                App.LogHelper.LogErrMsg(ex);
            }
        }

        /// <summary>
        /// Every outcome replaces MyContributions. Success maps each returned doc to a DocModel, so
        /// a reply with 3 docs gives 3 items. A null reply or null docs gives an empty list, and a
        /// failed or cancelled task also gives an empty list.
        /// </summary>
        private void GetMyContributionsCallBack(Task<GetMyContributionANS> task)
        {
            ObservableCollection<DocModel> result = new System.Collections.ObjectModel.ObservableCollection<DocModel>();
            view.Dispatcher.Invoke(new Action(() =>
            {
                IsBusy = false;
                // A cancelled task has no Exception but is not RanToCompletion, so it falls to the
                // else branch and shows no message.
                if (task.Status == TaskStatus.RanToCompletion && task.Exception == null)
                {
                    GetMyContributionANS ans = task.Result;
                    if (ans != null && ans.docs != null)
                    {
                        foreach (DocsItem item in ans.docs)
                        {
                            result.Add(new DocModel(item));
                        }
                    }

                    MyContributions = result;
                }
                else
                {
                    MyContributions = result;
                    if (task.Exception != null)
                    {
                        // For a faulted task this is the AggregateException's own message, not
                        // necessarily the inner error's text.
                        MessageBox.Show(task.Exception.Message);
                    }
                }
            }));
        }

        #endregion Method

        #region Commands

        private void InitCommands()
        {
            // UploadFile takes no parameter, while Download and Delete receive the DocModel passed
            // as the command parameter.
            UploadFileCommand = new RelayCommand(UploadFile);
            DownloadCommand = new RelayCommand<DocModel>(Download);
            DeleteCommand = new RelayCommand<DocModel>(Delete);
        }

        private void Download(DocModel doc)
        {
            // A null answer from a failed call lands in the else branch, so a network error shows
            // the same no-permission message.
            GetDownloadPermissionANS permissionAns = GetDownloadPermission(doc.DocItem.fileId);
            if (permissionAns != null && !string.IsNullOrEmpty(permissionAns.url) && permissionAns.permitted)
            {
                System.Diagnostics.Process.Start("IExplore.exe", permissionAns.url);
            }
            else
            {
                MessageBox.Show(System.Windows.Application.Current.MainWindow, "您没有权限下载该文件");
            }
        }

        /// <summary>
        /// Blocking call that returns null after logging any exception.
        /// </summary>
        private GetDownloadPermissionANS GetDownloadPermission(int fileId)
        {
            string serviceUrl = AppConfig.URLForShareFile + "GetDownloadPermission";
            GetDownloadPermissionANS ans = null;
            try
            {
                using (var client = new ServiceStack.JsonServiceClient(serviceUrl))
                {
                    ans = client.Get<GetDownloadPermissionANS>(new GetDownloadPermissionREQ() { fileId = fileId, userId = GlobalContext.Instance.UserInfo.CellphoneNumber });
                }
            }
            catch (Exception ex)
            {
                App.LogHelper.LogErrMsg(ex);
            }
            return ans;
        }

        private void UploadFile()
        {
            ShareFileUpload upload = new ShareFileUpload();
            // Only an explicit true result reloads; false or null leaves the list unchanged.
            bool? result = upload.ShowDialog();
            if (result == true)
            {
                GetMyContributions();
            }
        }

        private void Delete(DocModel doc)
        {
            string serviceUrl = AppConfig.URLForShareFile + "DeleteFile";
            try
            {
                DeleteFileREQ req = new DeleteFileREQ
                {
                    userId = GlobalContext.Instance.UserInfo.CellphoneNumber,
                    fileId = doc.DocItem.fileId
                };
                byte[] byteArray = ObjToByteArray.Convert(req);
                HttpWebRequest wReq = (HttpWebRequest)WebRequest.Create(serviceUrl);
                wReq.Method = "POST";
                wReq.ContentType = "application/json";
                // ContentLength comes from the serialized bytes and is set before the request
                // stream is opened.
                wReq.ContentLength = byteArray.Length;
                Stream reqStream = wReq.GetRequestStream();

                reqStream.Write(byteArray, 0, byteArray.Length);
                reqStream.Close();
                HttpWebResponse myHWReq = (HttpWebResponse)wReq.GetResponse();
                Stream myStream = myHWReq.GetResponseStream();
                using (StreamReader reader = new StreamReader(myStream))
                {
                    // Only the first line of the response body is parsed as JSON.
                    string result = reader.ReadLine();
                    if (!string.IsNullOrEmpty(result))
                    {
                        DeleteFileANS ansReq = null;
                        // A parse failure is swallowed, leaving ansReq null, so it is reported as
                        // an unreadable reply.
                        try
                        {
                            ansReq = JsonHelper.Deserialize<DeleteFileANS>(result);
                        }
                        catch { }
                        if (ansReq != null)
                        {
                            // A non-empty alert means the server refused the delete and the list
                            // is left as it is.
                            if (!string.IsNullOrEmpty(ansReq.alert))
                                MessageBox.Show(Application.Current.MainWindow, "出错了:" + ansReq.alert);
                            else
                            {
                                // Removing the item from the bound ObservableCollection updates
                                // the view without reloading from the server.
                                MyContributions.Remove(doc);
                            }
                        }
                        else
                            MessageBox.Show(Application.Current.MainWindow, "出错了,无法读取服务器返回信息");
                    }
                }
            }
            catch (Exception ex)
            {
                // GetResponse throws WebException on error status codes, so HTTP failures end here
                // as well as transport errors.
                App.LogHelper.LogErrMsg(ex);
                MessageBox.Show(Application.Current.MainWindow, "删除失败");
            }
        }

        #endregion Commands

        #region Properties

        public RelayCommand UploadFileCommand { get; private set; }

        public RelayCommand<DocModel> DownloadCommand { get; private set; }

        public RelayCommand<DocModel> DeleteCommand { get; private set; }

        public ObservableCollection<DocModel> MyContributions
        {
            get { return myContributions; }
            set
            {
                // This is a reference comparison, so assigning a new collection always raises the
                // change, even if its content is the same.
                if (myContributions == value)
                    return;
                myContributions = value;
                RaisePropertyChanged(() => MyContributions);
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy == value)
                    return;
                isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        #endregion Properties
    }

    /// <summary>
    /// The lowercase property names are the JSON field names that are sent and read.
    /// </summary>
    public class GetMyContributionREQ
    {
        public string userId { get; set; }
    }

    public class GetMyContributionANS
    {
        public List<DocsItem> docs { get; set; }

        public int numFound { get; set; }
    }

    public class DeleteFileREQ
    {
        public string userId { get; set; }

        public int fileId { get; set; }
    }

    public class DeleteFileANS
    {
        public string alert { get; set; }
    }
}
