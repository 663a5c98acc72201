using System;
using System.Collections.Generic;
using System.Threading;
using IxlaLix.ReportSystem.Common;

namespace GarteLix
{
    /// <summary>
    /// 券商列表缓存：first the list kept in the client database (ClientData.db), then the account
    /// service's list, which replaces it and is kept for the next start. BrokerListReady is set once
    /// the service's list has arrived.
    /// </summary>
    public static class BrokerInfoCache
    {
        public static readonly ManualResetEvent BrokerListReady = new ManualResetEvent(false);

        public static List<BrokerInfo> Brokers { get; private set; }

        static BrokerInfoCache()
        {
            try
            {
                Brokers = new BrokerInfoRepository().GetAllBrokerInfos();
            }
            catch (Exception ex)
            {
                App.LogHelper.LogErrMsg(ex, "读取本地券商列表失败");
            }
            DataServiceLocator.GetDataService().GetAllBrokers(OnBrokersArrived);
        }

        private static void OnBrokersArrived(List<BrokerInfo> brokers, Exception ex)
        {
            if (ex != null || brokers == null)
            {
                App.LogHelper.LogErrMsg(ex, "获取券商列表失败");
                return;
            }
            Brokers = brokers;
            try
            {
                lock (BrokerInfoRepository.SyncRoot)
                {
                    new BrokerInfoRepository().SaveAllBrokerInfos(brokers);
                }
            }
            catch (Exception e)
            {
                App.LogHelper.LogErrMsg(e, "保存券商列表失败");
            }
            BrokerListReady.Set();
        }
    }
}
