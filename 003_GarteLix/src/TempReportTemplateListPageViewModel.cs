/*
 * Builds the lists of temporary report templates, split into XBRL and non-XBRL by each config's
 * IsXBRL flag, and opens the creation dialog for the chosen one. The static constructor creates
 * the one instance, and its private constructor loads all visible configs unfiltered. After that,
 * only setting Filter reloads from Configuration and rebuilds both collections.
 */
using System;
using System.Linq;
using System.Collections.ObjectModel;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using IxlaLix.ReportSystem.Common;
using System.Text.RegularExpressions;

namespace GarteLix
{
    public class TempReportTemplateListPageViewModel : ViewModelBase
    {
        // 对外展示的实例
        private static TempReportTemplateListPageViewModel instance;

        private TempReportTemplateListPageViewModel()
        {
            XbrlReports = new ObservableCollection<ReportConfigModel>();
            NonXbrlReports = new ObservableCollection<ReportConfigModel>();

            LoadReportConfigs();

            SelectCommand = new RelayCommand<ReportConfigModel>(Select);
        }

        /// <summary>
        /// Rebuilds both collections from scratch. Every visible config that passes Match lands in
        /// exactly one of them, in configuration order.
        /// </summary>
        private void LoadReportConfigs()
        {
            var tempReports = Configuration.GetAllTempReportConfigs();
            XbrlReports.Clear();
            NonXbrlReports.Clear();

            foreach (var rc in tempReports)
            {
                if (rc.Visible && Match(rc, Filter))
                {
                    var rm = new ReportConfigModel(rc);
                    if (rc.IsXBRL)
                        XbrlReports.Add(rm);
                    else
                        NonXbrlReports.Add(rm);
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
            if (string.IsNullOrEmpty(filter))
                return true;

            // Example: a filter of " ab " becomes "ab". It matches a Name containing "ab"
            // directly, or else any config whose converted, lowercased name contains "ab".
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
        public static TempReportTemplateListPageViewModel GetInstance()
        {
            return instance;
        }

        /// <summary>
        /// XBRL版财务报表
        /// </summary>
        public ObservableCollection<ReportConfigModel> XbrlReports
        {
            get;
            private set;
        }

        /// <summary>
        /// 非XBRL版财务报表
        /// </summary>
        public ObservableCollection<ReportConfigModel> NonXbrlReports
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
                // An unchanged value returns early, so repeating the same filter text from the
                // page does not reload.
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
        static TempReportTemplateListPageViewModel()
        {
            // Creating the instance here means the first call to GetInstance, or any other static
            // access, loads the configs.
            instance = new TempReportTemplateListPageViewModel();
        }

        /// <summary>
        /// 选择报表模板
        /// </summary>
        /// <param name="rm"></param>
        private void Select(ReportConfigModel rm)
        {
            SelectedReport = rm.ReportConfig;
            ReportCreationWindow dlg = new ReportCreationWindow(rm.ReportConfig);
            // The dialog is modal. On a true result the shared ReportCreationPage navigates back;
            // on false or null the list stays open.
            bool? ok = dlg.ShowDialog();
            if (ok == true)
            {
                ReportCreationPage.Instance.GoBack();
            }
        }
    }
}
