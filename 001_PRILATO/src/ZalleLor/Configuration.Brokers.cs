/*
 * Keeps the brokers read from DorvaVelConfig.xml next to the program and finds the broker of the
 * user who logged in most recently. The static constructor fills Brokers once, before any member
 * of Configuration is used. GetBrokerInfo then matches the stored user's broker ID against that
 * list and takes the short name from the broker info repository.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml;
using System.IO;
using IxlaLix.ReportSystem.Common;

namespace ZalleLor
{
    public partial class Configuration
    {
        public static List<Broker> Brokers;

        /// <summary>
        /// 加载配置文件
        /// </summary>
        static Configuration()
        {
            // Brokers is created before the file check, so it is an empty list, not null, when the
            // file is absent.
            Brokers = new List<Broker>();
            string path = Path.Combine(ApplicationHelper.GetProgramLocation(), "DorvaVelConfig.xml");

            if (!File.Exists(path))
                return;

            LoadConfig(path);
        }

        /// <summary>
        /// 获取登录用户的券商信息
        /// </summary>
        /// <returns></returns>
        public static Broker GetBrokerInfo()
        {
            Broker broker = new Broker();
            IxlaLix.ReportSystem.Common.UserInfoRepository userInfoRepository = new IxlaLix.ReportSystem.Common.UserInfoRepository();
            var list = userInfoRepository.GetAllUserInfos();
            if (list != null && list.Count > 0)
            {
                //获取最近的一次登录的数据，获取券商ID
                var model = list.OrderByDescending(u => u.LastLoginTime).FirstOrDefault();
                // With logins stored at 09:00 and 10:00, the 10:00 record is first after the
                // descending sort, and its HostingBrokerId becomes the ID to look up.
                broker.ID = model.HostingBrokerId.ToString();
            }
            else
            {
                // With no stored users, the result is a Broker whose ID, Name and Url are all
                // null.
                return broker;
            }

            //获取券商信息
            Broker ThisBroker = Configuration.Brokers.FirstOrDefault(b => b.ID == broker.ID);
            if (ThisBroker != null)
            {
                // This is the list entry itself, so the Name assignment below also changes that
                // entry in Brokers.
                broker = ThisBroker;
            }

            //获取券商简称
            IxlaLix.ReportSystem.Common.BrokerInfoRepository brokerInfoRepository = new IxlaLix.ReportSystem.Common.BrokerInfoRepository();
            var brokerInfoList = brokerInfoRepository.GetAllBrokerInfos();
            if (brokerInfoList != null && brokerInfoList.Count > 0)
            {
                IxlaLix.ReportSystem.Common.BrokerInfo info = brokerInfoList.FirstOrDefault(b => b.BrokerId == broker.ID);
                if (info != null && !String.IsNullOrEmpty(info.BrokerSimpleName))
                {
                    broker.Name = info.BrokerSimpleName;
                }
            }
            return broker;
        }

        /// <summary>
        /// 加载配置项
        /// </summary>
        /// <param name="path">配置文件路径</param>
        private static void LoadConfig(string path)
        {
            try
            {
                System.Xml.XmlDocument xd = new XmlDocument();
                xd.Load(path);

                // The XPath is relative to the root element, so only Broker elements under a
                // Brokers child of the root are read.
                XmlNodeList nodelist = xd.DocumentElement.SelectNodes("Brokers/Broker");

                foreach (XmlElement xe in nodelist)
                {
                    Broker broker;
                    broker = Parse(xe);
                    // Any exception ends the loop silently; brokers added before it stay in the
                    // list.
                    Brokers.Add(broker);
                }
            }
            catch (Exception)
            {
            }
        }


    }

    public partial class Broker
    {
        /// <summary>
        /// 券商ID
        /// </summary>
        public string ID { get; set; }
        /// <summary>
        /// 券商名称
        /// </summary>
        public string Name { get; set; }
        /// <summary>
        /// URL地址，包含http://前缀
        /// </summary>
        public string Url { get; set; }
    }
}
