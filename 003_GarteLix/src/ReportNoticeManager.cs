/*
 * Runs a single shared manager that polls the data service for new notices and shows them as
 * stacked popups. StartQuery creates the instance and, depending on the signed-in user's numeric
 * code, either starts a display loop, which in turn starts a search loop, or stops both. The
 * search loop queries every ten minutes from the stored last id, and its callback appends results
 * to a shared queue. The display loop drains that queue at one popup per second while fewer than
 * five are open. Popup creation, closing and restacking run on the UI dispatcher, and a badge
 * shows the waiting count once five popups are open.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Ink;
using System.Runtime.CompilerServices;

namespace GarteLix
{
    /// <summary>
    /// 公告通知管理类
    /// </summary>
    class ReportNoticeManager
    {
        /// <summary>
        /// Last notice id reported by the service; it starts at 1 and is overwritten from the
        /// stored "ReportLastId" value before each query and by each successful callback.
        /// </summary>
        private long lastId = 1;

        private System.Threading.Tasks.Task newReportNoticeThread;
        private System.Threading.Tasks.Task newReportSearchThread;
        /// <summary>
        /// Stop requests for the display loop and the search loop; each loop clears its own flag as
        /// it exits.
        /// </summary>
        private bool threadStop1 = false;
        private bool threadStop2 = false;
        /// <summary>
        /// Run number bumped on every start and on display-loop stops; a loop keeps going only
        /// while it equals the number the loop was started with, so loops from an earlier start
        /// exit even after a new start resets both flags.
        /// </summary>
        private int runGeneration = 0;

        private static ReportNoticeManager instance;
        private static object syncObj = new object();

        /// <summary>
        /// Open popups in stack order, where list position i holds Index i + 1; this list is only
        /// changed inside dispatcher calls.
        /// </summary>
        List<NewReportNoticeWindowInfo> NPNWIList = new List<NewReportNoticeWindowInfo>();
        /// <summary>
        /// Notice strings waiting for a popup, appended by QueryCallback and taken from the front
        /// by NoteAction.
        /// </summary>
        List<string> noticeList = new List<string>();

        /// <summary>
        /// Created once on the first start and reused afterwards; NoteAction and NPNW_Closed assume
        /// it exists.
        /// </summary>
        private NewReportNoticeCount NPNWC;

        private delegate void outputDelegate(string msg);

        [MethodImpl(MethodImplOptions.NoInlining)]
        private ReportNoticeManager()
        {
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void StartQuery()
        {
            // The lock serialises callers, so only one instance is created and start/stop
            // decisions cannot interleave.
            lock (syncObj)
            {
                if (instance == null)
                {
                    instance = new ReportNoticeManager();
                }
                instance.QueryNewNotices();
            }
        }

        /// <summary>
        /// 查询新条目
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void QueryNewNotices()
        {
            try
            {
                // Starts only when the code parses to a positive integer and no display loop is
                // recorded; a non-numeric code makes int.Parse throw and ends in the catch below.
                if (GlobalContext.Instance.UserInfo != null && !string.IsNullOrEmpty(GlobalContext.Instance.UserInfo.SymbolCode)
                    && int.Parse(GlobalContext.Instance.UserInfo.SymbolCode) > 0 && newReportNoticeThread == null)
                {
                    threadStop1 = false;
                    threadStop2 = false;
                    // The new run number is captured by the lambda and passed on to both loops.
                    int gen = System.Threading.Interlocked.Increment(ref runGeneration);
                    newReportNoticeThread = new System.Threading.Tasks.Task(() => NewReportNotice(gen));
                    newReportNoticeThread.Start();
                    App.LogHelper.LogInfoMsg("开启公告通知线程");
                    if (NPNWC == null)
                    {
                        NPNWC = new NewReportNoticeCount();
                        // Showing and then hiding creates the badge window once, so later Count
                        // changes only toggle its visibility.
                        NPNWC.Show();
                        NPNWC.Visibility = System.Windows.Visibility.Hidden;
                    }
                }
                else if (GlobalContext.Instance.UserInfo == null || int.Parse(GlobalContext.Instance.UserInfo.SymbolCode) <= 0)
                {
                    if (newReportNoticeThread != null)
                    {
                        // Stopping raises the flag, advances the run number and drops the reference.
                        // The notice loop notices it within about a second.
                        threadStop1 = true;
                        System.Threading.Interlocked.Increment(ref runGeneration);
                        newReportNoticeThread = null;
                        App.LogHelper.LogInfoMsg("关闭公告通知线程");
                    }
                    if (newReportSearchThread != null)
                    {
                        // The search loop sees this flag only at the top of its loop, which can be
                        // up to ten minutes later while it sleeps after a query.
                        threadStop2 = true;
                        newReportSearchThread = null;
                        App.LogHelper.LogInfoMsg("关闭公告通知线程");
                    }
                }
            }
            catch
            {
                // Any failure while deciding stops both loops exactly as the stop branch does.
                if (newReportNoticeThread != null)
                {
                    threadStop1 = true;
                    System.Threading.Interlocked.Increment(ref runGeneration);
                    newReportNoticeThread = null;
                    App.LogHelper.LogInfoMsg("未能开启公告通知线程");
                }
                if (newReportSearchThread != null)
                {
                    threadStop2 = true;
                    newReportSearchThread = null;
                    App.LogHelper.LogInfoMsg("未能开启公告通知线程");
                }
            }
        }

        /// <summary>
        /// 新条目监视线程
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NewReportNotice(int myGen)
        {
            #region 初始化
            // Runs synchronously on the UI thread and closes popups left from an earlier run;
            // NPNW_Closed is unhooked first so the restacking logic does not run while the list is
            // being iterated and cleared.
            Application.Current.Dispatcher.Invoke(new Action(() =>
            {
                foreach (NewReportNoticeWindowInfo thisNPNWI in NPNWIList)
                {
                    if (thisNPNWI.NPNW != null)
                    {
                        thisNPNWI.NPNW.Closed -= NPNW_Closed;
                        try { thisNPNWI.NPNW.Close(); }
                        catch { }
                    }
                }
                NPNWIList.Clear();
            }));
            #endregion

            // The search loop is started from here with the same run number, so both loops end
            // together when the number changes.
            newReportSearchThread = new System.Threading.Tasks.Task(() => NewReportSearch(myGen));
            newReportSearchThread.Start();

            while (true)
            {
                if (threadStop1 || myGen != System.Threading.Thread.VolatileRead(ref runGeneration))
                {
                    break;
                }
                // Shows at most one popup per second, and only while fewer than five are open.
                if (noticeList.Count > 0 && NPNWIList.Count < 5)
                {
                    Note("");
                }
                System.Threading.Thread.Sleep(1000);
            }
            threadStop1 = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void Note(string msg)
        {
            // Invoke blocks this loop until the UI thread has finished NoteAction.
            Application.Current.Dispatcher.Invoke(new outputDelegate(NoteAction), msg);
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NoteAction(string msg)
        {
            // An empty message means "show the next queued notice"; "UpdateCount" only refreshes
            // the badge.
            if (string.IsNullOrWhiteSpace(msg))
            {
                NewReportNoticeWindowInfo node = new NewReportNoticeWindowInfo();
                NewReportNoticeWindow thisNPNW = new NewReportNoticeWindow();
                thisNPNW.Notice = noticeList[0];
                // Remove drops the first equal string, which is the entry at index 0 just read.
                this.noticeList.Remove(this.noticeList[0]);
                // The popup is attached before Index and Color are set, because both setters act
                // on it.
                node.NPNW = thisNPNW;
                bool[] colorV3 = new bool[] { true, true, true, true, true }; ;
                // The new popup goes above those already open; with two open it gets index 3.
                node.Index = this.NPNWIList.Count + 1;
                // Each slot used by an open popup is marked taken, and the lowest free slot is
                // chosen; with popups on slots 1 and 3, the new one gets 2.
                foreach (NewReportNoticeWindowInfo thisNode in NPNWIList)
                {
                    colorV3[thisNode.Color - 1] = false;
                }
                node.Color = colorV3[0] ? 1 : colorV3[1] ? 2 : colorV3[2] ? 3 : colorV3[3] ? 4 : (colorV3[4] ? 5 : 0);
                NPNWIList.Add(node);
                thisNPNW.Topmost = true;
                thisNPNW.Show();
                // The badge shows the queued count only when all five popups are open; otherwise
                // it is hidden with 0.
                if (noticeList.Count > 0 && NPNWIList.Count == 5)
                {
                    NPNWC.Count = noticeList.Count;
                }
                else
                {
                    NPNWC.Count = 0;
                }
                thisNPNW.Closed += new EventHandler(NPNW_Closed);
            }
            // Sent by QueryCallback after new notices arrive, so the badge reflects the grown
            // queue.
            if (msg == "UpdateCount")
            {
                if (noticeList.Count > 0 && NPNWIList.Count == 5)
                {
                    NPNWC.Count = noticeList.Count;
                }
                else
                {
                    NPNWC.Count = 0;
                }
            }
        }

        /// <summary>
        /// 搜索线程
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NewReportSearch(int myGen)
        {
            while (true)
            {
                if (threadStop2 || myGen != System.Threading.Thread.VolatileRead(ref runGeneration))
                {
                    break;
                }

                // Only enterprise users are queried; other users just wait one second per pass.
                if (GlobalContext.Instance.UserInfo != null)
                {
                    if (GlobalContext.Instance.UserInfo.UserType == IxlaLix.ReportSystem.Common.UserType.EnterpriseUser)
                    {
                        try
                        { // 获取当前id
                            // A stored value overrides the in-memory id, and an unparsable value
                            // resets it to 1; when nothing is stored (null), the current value is
                            // kept.
                            string id = OfficeInteropeLibrary.VariableTransport.GetValue("ReportLastId");
                            if (id != null)
                            {
                                if (!long.TryParse(id, out this.lastId))
                                {
                                    this.lastId = 1;
                                }
                            }
                        }
                        catch
                        { }

                        try
                        {
                            IDataService ds = DataServiceLocator.GetDataService();
                            // The service reports back through QueryCallback with the new notices,
                            // the new last id, or an exception.
                            ds.QueryReportNotice(GlobalContext.Instance.UserInfo.SymbolCode, this.lastId, new Action<System.Collections.Generic.List<string>, long, Exception>(this.QueryCallback));
                        }
                        catch
                        { }
                        finally
                        {
                            // The 600000 ms sleep follows every query attempt, whether it
                            // succeeded or failed.
                            System.Threading.Thread.Sleep(1000 * 60 * 10);
                        }
                    }
                }
                System.Threading.Thread.Sleep(1000);
            }
            threadStop2 = false;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        private void QueryCallback(List<string> msg, long lastId, Exception ex)
        {
            // On success, the new last id is stored so the next query and the next session start
            // from it, and the notices are then queued.
            if (ex == null)
            {
                try
                {
                    this.lastId = lastId;
                    // 更新本地最大id记录
                    OfficeInteropeLibrary.VariableTransport.SetValue("ReportLastId", lastId.ToString());

                    noticeList.AddRange(msg);
                    Note("UpdateCount");
                }
                catch (Exception e)
                {
                    App.LogHelper.LogErrMsg(e);
                }
            }
            else
            {
                App.LogHelper.LogErrMsg(ex);
            }
        }

        #region NPNC关闭
        [MethodImpl(MethodImplOptions.NoInlining)]
        private void NPNW_Closed(object sender, EventArgs e)
        {
            NewReportNoticeWindow thisNPNW = (NewReportNoticeWindow)sender;
            // Close-all closes every popup without restacking, discards the queue, and hides the
            // badge because the emptied queue gives a count of 0.
            if (thisNPNW.CloseAll)
            {
                foreach (NewReportNoticeWindowInfo thisNPNWI in NPNWIList)
                {
                    thisNPNWI.NPNW.Closed -= NPNW_Closed;
                    try { thisNPNWI.NPNW.Close(); }
                    catch { }
                }
                this.noticeList.Clear();
                if (noticeList.Count > 0 && NPNWIList.Count == 5)
                {
                    NPNWC.Count = noticeList.Count;
                }
                else
                {
                    NPNWC.Count = 0;
                }
                NPNWIList.Clear();
            }
            else
            {
                // The closed popup's Index minus one gives its list position.
                int thisIndex = 0;
                foreach (NewReportNoticeWindowInfo thisNPNWI in NPNWIList)
                {
                    if (thisNPNWI.NPNW == thisNPNW)
                    {
                        // The handler is unhooked before Close so this method is not entered again
                        // for the same window.
                        thisNPNWI.NPNW.Closed -= NPNW_Closed;
                        try { thisNPNWI.NPNW.Close(); }
                        catch { }
                        
                        thisIndex = thisNPNWI.Index - 1;
                    }
                }
                // Each later entry moves down one position and gets Index i + 1, which lowers its
                // popup on screen; the duplicated last entry is then removed. For example, closing
                // the middle of three leaves two entries with Index 1 and 2.
                for (int i = thisIndex; i < NPNWIList.Count; i++)
                {
                    if (i == NPNWIList.Count - 1)
                    {
                        NPNWIList.Remove(NPNWIList[i]);
                    }
                    else
                    {
                        NPNWIList[i] = NPNWIList[i + 1];
                        NPNWIList[i].Index = i + 1;
                    }
                }
            }
        }
        #endregion
    }
}
