/*
 * A WPF view model for a shared-document search page that loads hot words and the newest documents
 * at startup and runs paged full-text searches. The search commands record the keyword and sort in
 * queryingKeyword and queryingSort and reset paging; ChangePageIndex reuses those saved values, so
 * page changes follow the last search rather than whatever is now typed. The startup loads call
 * the service asynchronously and marshal results back through the view's Dispatcher. Keyword
 * searches and permission checks call the service synchronously on the calling thread. Download
 * asks the service for a permitted URL, re-encodes its path and hands it to the shell.
 */
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using ServiceStack;
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Windows;
using System.Linq;
using System.Windows.Threading;
using System.Diagnostics;
using System.Web;
using System.Text;

namespace GarteLix
{
    public class ShareSearchViewModel : ViewModelBase
    {
        /// <summary>
        /// Selects which right-hand panel is shown: the initial page with hot and latest lists, or
        /// the result list.
        /// </summary>
        public enum View
        {
            FirstPage,
            SearchResult
        }

        /// <summary>
        /// Owning window; its Dispatcher is used to apply results that arrive on background task
        /// threads.
        /// </summary>
        private ShareSearch view;

        //当前已经查询的关键词
        private string queryingKeyword;

        //当前已经查询的排序 
        private string queryingSort;


        #region Properties
        /// <summary>
        /// Filled from the sum field of the hot-word response, as text exactly as the service
        /// returns it.
        /// </summary>
        private string totalStorage;
        public string TotalStorage
        {
            get
            {
                return totalStorage;
            }
            set
            {
                if (totalStorage == value)
                {
                    return;
                }
                totalStorage = value;
                RaisePropertyChanged(() => TotalStorage);
            }
        }


        /// <summary>
        /// Setters in this region compare by reference, so assigning a newly built list always
        /// raises PropertyChanged, even if its contents are equal.
        /// </summary>
        private List<HotWordModel> hottest;
        //热门搜索
        public List<HotWordModel> Hottest
        {
            get
            {
                return hottest;
            }
            set
            {
                if (hottest == value)
                {
                    return;
                }
                hottest = value;
                RaisePropertyChanged(() => Hottest);
            }
        }

        private List<HotWordModel> latest;
        //最新文档，以文档名称填充
        public List<HotWordModel> Latest
        {
            get
            {
                return latest;
            }
            set
            {
                if (latest == value)
                {
                    return;
                }
                latest = value;
                RaisePropertyChanged(() => Latest);
            }
        }


        private string keyword;
        public string Keyword
        {
            get
            {
                return keyword;
            }
            set
            {
                if (keyword == value)
                {
                    return;
                }
                keyword = value;
                RaisePropertyChanged(() => Keyword);
            }
        }

        private ObservableCollection<DocModel> searchResults;
        //查询结果，提供pagination支持
        public ObservableCollection<DocModel> SearchResults
        {
            get
            {
                return searchResults;
            }
            set
            {
                if (searchResults == value)
                {
                    return;
                }
                searchResults = value;
                RaisePropertyChanged(() => SearchResults);
            }
        }

        /// <summary>
        /// One-based page number sent as the page parameter; the search commands reset it to 1, and
        /// a bound pager is expected to change it before ChangePageIndexCommand runs.
        /// </summary>
        private int pageIndex;
        public int PageIndex
        {
            get
            {
                return pageIndex;
            }
            set
            {
                if (pageIndex == value)
                {
                    return;
                }
                pageIndex = value;
                RaisePropertyChanged(() => PageIndex);
            }
        }

        private int totalCount;
        public int TotalCount
        {
            get
            {
                return totalCount;
            }
            set
            {
                if (totalCount == value)
                {
                    return;
                }
                totalCount = value;
                RaisePropertyChanged(() => TotalCount);
            }
        }

        /// <summary>
        /// Used as the rows count for every search request, including the latest-documents query,
        /// so it caps both the page length and the Latest list.
        /// </summary>
        private int pageSize = 10;
        public int PageSize
        {
            get
            {
                return pageSize;
            }
            set
            {
                if (pageSize == value)
                {
                    return;
                }
                pageSize = value;
                RaisePropertyChanged(() => PageSize);
            }
        }


        private View currentView;
        //当前右侧显示的是初始搜索页面，还是查询结果
        public View CurrentView
        {
            get
            {
                return currentView;
            }
            set
            {
                if (currentView == value)
                {
                    return;
                }
                currentView = value;
                RaisePropertyChanged(() => CurrentView);
            }
        }

        private bool isBusy;
        public bool IsBusy
        {
            get
            {
                return isBusy;
            }
            set
            {
                if (isBusy == value)
                {
                    return;
                }
                isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }

        #endregion

        #region Commands

        public RelayCommand UploadFileCommand { get; private set; }

        public RelayCommand SearchCommand { get; private set; }

        public RelayCommand SearchOrderByTimeCommand { get; private set; }

        public RelayCommand SearchOrderByDownloadTimesCommand { get; private set; }

        public RelayCommand ClearKeywordCommand { get; private set; }

        public RelayCommand<HotWordModel> SearchHotWordCommand { get; private set; }

        public RelayCommand ChangePageIndexCommand { get; private set; }

        public RelayCommand<DocModel> DownloadCommand { get; private set; }

        #endregion

        #region 

        /// <summary>
        /// Runs after LoadData in the constructor, so the command properties are still null while
        /// the startup requests are being started.
        /// </summary>
        private void InitCommands()
        {
            UploadFileCommand = new RelayCommand(UploadFile);

            SearchCommand = new RelayCommand(Search);

            SearchOrderByTimeCommand = new RelayCommand(SearchOrderByTime);

            SearchOrderByDownloadTimesCommand = new RelayCommand(SearchOrderByDownloadTimes);

            SearchHotWordCommand = new RelayCommand<HotWordModel>(Search);

            ClearKeywordCommand = new RelayCommand(ClearKeyword);

            ChangePageIndexCommand = new RelayCommand(ChangePageIndex);

            DownloadCommand = new RelayCommand<DocModel>(Download);
        }

        #endregion

        /// <summary>
        /// LoadData only starts asynchronous requests, so Hottest and Latest are filled later, when
        /// the callbacks run.
        /// </summary>
        public ShareSearchViewModel(ShareSearch view)
        {
            this.view = view;

            LoadData();

            InitCommands();
        }

        public void LoadData()
        {
            GetHottest();

            GetLatest();
        }

        /// <summary>
        /// Opens the upload window modally, blocking until it closes; the lists are not refreshed
        /// afterwards.
        /// </summary>
        private void UploadFile()
        {
            ShareFileUpload win = new ShareFileUpload();
            win.ShowDialog();
        }

        /// <summary>
        /// Synchronous dispatch: the background continuation waits until the action has run on the
        /// view's UI thread.
        /// </summary>
        private void Invoke(Action action)
        {
            view.Dispatcher.Invoke(action);
        }

        /// <summary>
        /// Resets TotalCount and PageIndex and saves the keyword before the blank check, so even a
        /// blank search clears the count and paging state.
        /// </summary>
        private void Search()
        {
            queryingKeyword = Keyword;
            queryingSort = "";

            TotalCount = 0;
            PageIndex = 1;

            // A keyword of only spaces also counts as blank, for example "   " trims to "", which
            // clears the results and returns to the first page.
            if (string.IsNullOrEmpty(Keyword) || string.IsNullOrEmpty(Keyword.Trim()))
            {
                SearchResults = null;
                CurrentView = View.FirstPage;
                return;
            }

            // An empty sort string is sent, leaving the ordering to the service.
            Search(Keyword, PageIndex, queryingSort);
        }

        /// <summary>
        /// Same as Search, except this sort string is saved and sent with every later page of this
        /// query.
        /// </summary>
        private void SearchOrderByTime()
        {
            queryingKeyword = Keyword;
            queryingSort = "indexDateTime+desc";

            TotalCount = 0;
            PageIndex = 1;

            if (string.IsNullOrEmpty(Keyword) || string.IsNullOrEmpty(Keyword.Trim()))
            {
                SearchResults = null;
                CurrentView = View.FirstPage;
                return;
            }

            Search(Keyword, PageIndex, queryingSort);
        }

        /// <summary>
        /// Same flow again, saving a download-count sort string for later page changes.
        /// </summary>
        private void SearchOrderByDownloadTimes()
        {
            queryingKeyword = Keyword;
            queryingSort = "download_Times";

            TotalCount = 0;
            PageIndex = 1;

            if (string.IsNullOrEmpty(Keyword) || string.IsNullOrEmpty(Keyword.Trim()))
            {
                SearchResults = null;
                CurrentView = View.FirstPage;
                return;
            }

            Search(Keyword, PageIndex, queryingSort);
        }

        /// <summary>
        /// Copies the clicked word into Keyword first, so the search box shows it and the unsorted
        /// Search path uses it.
        /// </summary>
        private void Search(HotWordModel hotword)
        {
            Keyword = hotword.Word;
            Search();
        }

        /// <summary>
        /// Parameter order here is keyword, page, sort; the call below swaps the last two to match
        /// the synchronous service overload's order, sort then page.
        /// </summary>
        private void Search(string keyword, int pageIndex, string sort)
        {
            // A null answer means the request threw and was logged; the previous SearchResults
            // then stay, and the view still switches to the result panel.
            var ans = Search(keyword, sort, pageIndex);
            if (ans != null)
            {
                ObservableCollection<DocModel> results = new ObservableCollection<DocModel>();
                if (ans.response != null && ans.response.docs != null)
                {
                    foreach (var d in ans.response.docs)
                    {
                        results.Add(new DocModel(d));
                    }
                }
                // A response with no docs still yields an empty collection, so the result panel
                // shows nothing rather than the previous page.
                SearchResults = results;
                TotalCount = ans.response != null ? ans.response.numFound : 0;
            }

            CurrentView = View.SearchResult;
        }

        private void ClearKeyword()
        {
            Keyword = string.Empty;
        }

        /// <summary>
        /// Uses the saved query, not Keyword, so text edited after the last search does not affect
        /// paging.
        /// </summary>
        private void ChangePageIndex()
        {
            Search(queryingKeyword, PageIndex, queryingSort);
        }
        #region Services

        //获取最热搜索关键词
        private void GetHottest()
        {
            #region NewCode
            // Requests the top 10 hot words; the result is applied in GetHottestCallback.
            string url = AppConfig.URLForShareFile + @"/searchhistory/hotword.json";

            try
            {
                using (JsonServiceClient client = new JsonServiceClient(url))
                {
                    // The continuation runs on a task thread; exceptions thrown later inside the
                    // task are not caught by this try block and show up only as a non-completed
                    // task status.
                    client.GetAsync<GetHotWordANS>(new GetHotWordREQ() { num = 10 }).ContinueWith(GetHottestCallback);
                }
            }
            catch (Exception ex)
            {
                App.LogHelper.LogErrMsg(ex);
            }

            #endregion
        }
        /// <summary>
        /// Faulted or cancelled tasks, and null results, are ignored, leaving Hottest and
        /// TotalStorage unchanged.
        /// </summary>
        private void GetHottestCallback(System.Threading.Tasks.Task<GetHotWordANS> task)
        {
            if (task.Status == System.Threading.Tasks.TaskStatus.RanToCompletion && task.Result != null)
            {
                Invoke(() =>
                {
                    TotalStorage = task.Result.sum;
                    List<HotWordModel> list = new List<HotWordModel>();
                    if (task.Result.termfreq != null)
                    {
                        // Orders the term-frequency pairs by count, highest first, keeping only
                        // the words. For example {a:3, b:7} gives [b, a], which become models (b,
                        // 0) and (a, 1), so index 0 is the most frequent.
                        var sortedList = from r in task.Result.termfreq orderby r.Value descending select r.Key;
                        List<string> words = sortedList.ToList();
                        for (int i = 0; i < words.Count; i++)
                        {
                            HotWordModel model = new HotWordModel(words[i], i);
                            list.Add(model);
                        }
                    }
                    Hottest = list;
                });
            }
        }

        /// <summary>
        /// 获取最新文档，不改变全局的totalCount
        /// </summary>
        private void GetLatest()
        {
            // Empty keyword with a sort string on page 1, through the callback overload, so no
            // search state or TotalCount is touched.
            Search("", new Action<SearchANS>(GetLatestCallback), "indexDateTime+desc", 1);
        }
        /// <summary>
        /// Receives null when the request did not complete; Latest then becomes an empty list.
        /// </summary>
        private void GetLatestCallback(SearchANS ans)
        {
            Invoke(() =>
            {
                List<HotWordModel> list = new List<HotWordModel>();
                // Each document's title becomes one entry, numbered by its position in the
                // response.
                if (ans != null && ans.response.docs != null)
                {
                    List<string> titles = (from d in ans.response.docs select d.title).ToList();
                    for (int i = 0; i < titles.Count; i++)
                    {
                        HotWordModel model = new HotWordModel(titles[i], i);
                        list.Add(model);
                    }
                }
                Latest = list;
            });
        }

        #endregion

        #region webservices

        /// <summary>
        /// Blocking request; returns null if the client throws, after logging the exception.
        /// </summary>
        private SearchANS Search(string keyword, string order = "", int pageNumber = 1)
        {
            SearchANS ret = null;
            string url = AppConfig.URLForShareFile + @"/fulltextsearch/search";
            try
            {
                using (JsonServiceClient client = new JsonServiceClient(url))
                {
                    // rows comes from PageSize at call time, so changing PageSize changes the page
                    // length of the next request.
                    ret = client.Get<SearchANS>(new SearchREQ() { q = keyword, rows = PageSize, page = pageNumber, sort = order });
                }
            }
            catch (Exception ex)
            {
                App.LogHelper.LogErrMsg(ex);
            }

            return ret;
        }

        /// <summary>
        /// Non-blocking variant: the callback runs on a task thread, not the UI thread, so callers
        /// must marshal through Invoke.
        /// </summary>
        private void Search(string keyword, Action<SearchANS> callback, string order = "", int pageNumber = 1)
        {
            string url = AppConfig.URLForShareFile + @"/fulltextsearch/search";
            try
            {
                using (JsonServiceClient client = new JsonServiceClient(url))
                {
                    client.GetAsync<SearchANS>(new SearchREQ() { q = keyword, rows = PageSize, page = pageNumber, sort = order }).ContinueWith(t =>
                    {
                        if (callback != null)
                        {
                            // Faulted and cancelled requests both reach the callback as null, so
                            // the callback cannot tell them apart.
                            if (t.Status != System.Threading.Tasks.TaskStatus.RanToCompletion)
                            {
                                callback(null);
                            }
                            else
                            {
                                callback(t.Result);
                            }
                        }
                    });
                }
            }
            catch (Exception ex)
            {
                App.LogHelper.LogErrMsg(ex);
            }
        }

        /// <summary>
        /// Asks the service for a download URL first; a null answer, an empty URL or permitted
        /// being false all lead to the message box.
        /// </summary>
        private void Download(DocModel doc)
        {
            GetDownloadPermissionANS getPermissionResult = GetDownloadPermission(doc.DocItem.fileId);
            if (null != getPermissionResult && !string.IsNullOrEmpty(getPermissionResult.url) && getPermissionResult.permitted)
            {
                string[] encode = getPermissionResult.url.Substring("http://".Length).Split(new char[] { '/', '?' });
                string encodeChinese = HttpUtility.UrlEncode(encode[1], Encoding.GetEncoding("utf-8"));
                string url = "http://" + encode[0] + "/" + encodeChinese + "?" + encode[2];

                // Passing the URL to explorer.exe opens it through the shell's default handler.
                Process.Start("explorer.exe", url);
            }
            else
            {
                // The message box is owned by the main window, so it appears over it.
                MessageBox.Show(Application.Current.MainWindow, "权限不足");
            }
        }
        /// <summary>
        /// Identifies the user by the cellphone number from the global user info; returns null
        /// after logging if the call throws.
        /// </summary>
        private GetDownloadPermissionANS GetDownloadPermission(int fileId)
        {
            string url = AppConfig.URLForShareFile + @"/documentstorage/document/documentstorageservice.asmx/GetDocumentURL";
            GetDownloadPermissionANS ans = null;
            try
            {
                // Forces GET, so Send puts the request fields in the query string.
                using (JsonServiceClient client = new JsonServiceClient(url)
                {
                   HttpMethod = HttpMethods.Get
                })
                {
                    ans = client.Send<GetDownloadPermissionANS>(new GetDownloadPermissionREQ()
                    {
                        fileId = fileId,
                        userId = GlobalContext.Instance.UserInfo.CellphoneNumber
                    });
                }
            }
            catch (Exception ex)
            {
                App.LogHelper.LogErrMsg(ex);
            }
            return ans;
        }

        #endregion
    }
}
