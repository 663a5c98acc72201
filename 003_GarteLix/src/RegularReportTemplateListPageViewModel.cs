/*
 * Builds the two lists of regular report templates, split by report code into annual and
 * semi-annual, and opens the creation dialog when one is chosen. The static constructor makes a
 * single instance, and its private constructor loads every visible config once with no filter.
 * Setting Filter reloads from Configuration and rebuilds both collections, while SetSearchResult
 * replaces their contents directly with a given list.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using IxlaLix.ReportSystem.Common;
using System.Text.RegularExpressions;

namespace GarteLix
{
    public class RegularReportTemplateListPageViewModel : ViewModelBase
    {
        // 对外展示的实例
        private static RegularReportTemplateListPageViewModel instance;

        private RegularReportTemplateListPageViewModel()
        {
            AnnualReports = new ObservableCollection<ReportConfigModel>();
            SemiAnnualReports = new ObservableCollection<ReportConfigModel>();

            LoadReportConfigs();

            SelectCommand = new RelayCommand<ReportConfigModel>(Select);
        }

        /// <summary>
        /// Clears both collections and refills them in configuration order. A config is kept only
        /// if it is visible and matches the filter, and one whose Code is neither of the two values
        /// below is dropped.
        /// </summary>
        private void LoadReportConfigs()
        {
            var rereports = Configuration.GetAllRegularReportConfigs();
            AnnualReports.Clear();
            SemiAnnualReports.Clear();

            foreach (var rc in rereports)
            {
                if (rc.Visible && Match(rc, Filter))
                {
                    var rm = new ReportConfigModel(rc);

                    if (rc.Code == "00000000")
                        AnnualReports.Add(rm);
                    else if (rc.Code == "10000000")
                        SemiAnnualReports.Add(rm);
                }
            }
        }

        /// <summary>
        /// 判断报表是否匹配过滤条件
        /// </summary>
        /// <param name="cfg"></param>
        /// <param name="filter"></param>
        /// <returns></returns>
        private bool Match(ReportConfig cfg, string filter)
        {
            // A null or empty filter matches every config.
            if (string.IsNullOrEmpty(filter))
                return true;

            // Spaces are removed first, so typing "a b" searches for "ab". The first test on Name
            // is case-sensitive; the second compares the lowercased result of
            // EcanConvertToCh.convertCh with the lowercased filter.
            filter = filter.Replace(" ", "");
            if (cfg.Name != null && cfg.Name.Contains(filter))
                return true;

            string chName = EcanConvertToCh.convertCh(cfg.Name).ToLower();
            return chName.ToLower().Contains(filter.ToLower());
        }

        /// <summary>
        /// 获取实例
        /// </summary>
        /// <returns></returns>
        public static RegularReportTemplateListPageViewModel GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// 年报
        /// </summary>
        public ObservableCollection<ReportConfigModel> AnnualReports
        {
            get;
            private set;
        }

        /// <summary>
        /// 半年报
        /// </summary>
        public ObservableCollection<ReportConfigModel> SemiAnnualReports
        {
            get;
            private set;
        }

        /// <summary>
        /// 已选择的报表
        /// </summary>
        public ReportConfig SelectedReport
        {
            get;
            private set;
        }

        /// <summary>
        /// 报表过滤条件
        /// </summary>
        public string Filter
        {
            get { return filter; }
            set
            {
                // Assigning the same text does nothing; any other value, including null, rebuilds
                // both lists at once.
                if (filter == value)
                    return;
                filter = value;
                LoadReportConfigs();
            }
        }
        private string filter;

        public RelayCommand<ReportConfigModel> SelectCommand
        {
            get;
            private set;
        }

        /// <summary>
        /// 只有实例一个
        /// </summary>
        static RegularReportTemplateListPageViewModel()
        {
            // Runs once before the type is first used, so GetInstance returns this object from its
            // first call on.
            instance = new RegularReportTemplateListPageViewModel();
        }

        /// <summary>
        /// 选择报表模板
        /// </summary>
        /// <param name="rm"></param>
        private void Select(ReportConfigModel rm)
        {
            // ShowDialog blocks until the dialog closes. Only a true result navigates back,
            // through the page held in ReportCreationPage.Instance, so that page must have been
            // created first.
            SelectedReport = rm.ReportConfig;
            ReportCreationWindow dlg = new ReportCreationWindow(rm.ReportConfig);
            bool? ok = dlg.ShowDialog();
            if (ok == true)
            {
                ReportCreationPage.Instance.GoBack();
            }
        }

        /// <summary>
        /// 设置查找结果
        /// </summary>
        /// <param name="reports"></param>
        public void SetSearchResult(List<ReportConfig> reports)
        {
            // Unlike LoadReportConfigs, this skips the Visible and Filter checks; a null list
            // leaves both collections empty.
            AnnualReports.Clear();
            SemiAnnualReports.Clear();

            if (reports != null)
            {
                foreach (var rc in reports)
                {
                    ReportConfigModel rm = new ReportConfigModel(rc);
                    if (rc.Code == "00000000")
                        AnnualReports.Add(rm);
                    else if (rc.Code == "10000000")
                        SemiAnnualReports.Add(rm);
                }
            }
        }
    }
}
