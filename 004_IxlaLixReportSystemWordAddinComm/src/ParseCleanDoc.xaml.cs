/*
 * Dialog that asks the user to pick a report configuration before a document is parsed, plus a
 * financial statement type when that configuration offers one. The window creates a view model
 * that holds a reference back to it. The view model loads the visible regular report configs, and
 * its StartParse command validates the choices, sets DialogResult to true and closes the window.
 * Choosing a report refreshes the statement list from that report's BalanceSheetConsolidateOrNot
 * condition. After ShowDialog returns true, the caller reads SelectedConfig and
 * SelectedFinacialStatement from the window.
 */
using System.Collections.Generic;
using System.Linq;
using System.Windows;
using GalaSoft.MvvmLight.Command;
using System.Windows.Forms;
using IxlaLix.ReportSystem.Common;
using GalaSoft.MvvmLight;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// ParseCleanDoc.xaml 的交互逻辑
    /// </summary>
    public partial class ParseCleanDoc : Window
    {
        private ParseCleanDocViewModel viewModel = null;

        public ParseCleanDoc()
        {
            InitializeComponent();

            // Created after InitializeComponent and given this window, so StartParse can show
            // message boxes owned by it and can set its DialogResult.
            this.viewModel = new ParseCleanDocViewModel(this);
            this.DataContext = this.viewModel;


        }

        /// <summary>
        /// 选中的解析配置
        /// </summary>
        public ReportConfig SelectedConfig
        {
            get
            {
                return this.viewModel.SelectedReport;
            }
        }

        public string SelectedFinacialStatement
        {
            get
            {
                // Returns the chosen item's Value rather than the item itself. It returns null
                // when nothing is chosen, including for reports that offer no statement options.
                if (this.viewModel.SelectedFinacialStatement != null)
                    return this.viewModel.SelectedFinacialStatement.Value;
                else
                    return null;
            }
        }


    }

    public class ParseCleanDocViewModel : ViewModelBase
    {
        private ParseCleanDoc view;

        public ParseCleanDocViewModel(ParseCleanDoc view)
        {
            this.view = view;

            Init();
        }


        /// <summary>
        /// 初始化
        /// </summary>
        private void Init()
        {
            // Only configs marked Visible are offered. The list is built once here and is not
            // reloaded while the dialog is open.
            this.AllReportConfigs = Configuration.GetAllRegularReportConfigs().Where((c) => c.Visible).ToList();
            // The command has no CanExecute, so the button stays enabled and StartParse itself
            // reports any missing choice.
            this.StartParseCommand = new RelayCommand(this.StartParse);
        }

        /// <summary>
        /// 开始解析
        /// </summary>
        private void StartParse()
        {
            if (this.SelectedReport == null)
            {
                System.Windows.MessageBox.Show(this.view, "请选择一个报表类型后，再开始解析！");
                return;
            }

            // A statement type is required only when the selected report actually offers choices;
            // a null or empty list lets parsing start without one.
            if (this.FinacialStatements != null && this.FinacialStatements.Count > 0 && this.SelectedFinacialStatement == null)
            {
                System.Windows.MessageBox.Show(this.view, "请选择合并报表或者母公司报表后，再开始解析！");
                return;
            }

            // Setting DialogResult to true tells the caller of ShowDialog that the selections
            // passed these checks; closing the window any other way makes ShowDialog return false.
            this.view.DialogResult = true;
            this.view.Close();
        }



        private List<ReportConfig> allReportConfigs;
        /// <summary>
        /// 所有的报表配置
        /// </summary>
        public List<ReportConfig> AllReportConfigs
        {
            get
            {
                return allReportConfigs;
            }
            set
            {
                this.allReportConfigs = value;
                RaisePropertyChanged(() => this.AllReportConfigs);
            }
        }

        private ReportConfig selectedReport;
        /// <summary>
        /// 选中的报表
        /// </summary>
        public ReportConfig SelectedReport
        {
            get
            {
                return selectedReport;
            }
            set
            {
                // Reassigning the same report is ignored, so the statement list is not rebuilt and
                // no change notification is raised.
                if (this.selectedReport == value)
                    return;

                this.selectedReport = value;
                RaisePropertyChanged(() => this.SelectedReport);

                // The statement choices come from the report's condition named
                // BalanceSheetConsolidateOrNot. Reports without conditions, or without that
                // condition, get a null list, which StartParse treats as no choice needed.
                if (this.selectedReport != null && this.selectedReport.Conditions != null)
                {
                    IxlaLix.ReportSystem.Common.Condition condition = this.selectedReport.Conditions.FirstOrDefault((c) => c.Name == "BalanceSheetConsolidateOrNot");
                    if (condition != null)
                    {
                        this.FinacialStatements = condition.Items;
                    }
                    else
                    {
                        this.FinacialStatements = null;
                    }
                }
                else
                {
                    this.FinacialStatements = null;
                }


            }
        }

        private List<ConditionItem> finacialStatements;
        /// <summary>
        /// 财务报表类型：合并报表、母公司个报表
        /// </summary>
        public List<ConditionItem> FinacialStatements
        {
            get
            {
                return finacialStatements;
            }
            set
            {
                this.finacialStatements = value;
                // Raising the change lets the bound list refresh whenever another report is
                // picked.
                this.RaisePropertyChanged(() => this.FinacialStatements);
            }
        }

        private ConditionItem selectedFinacialStatement;
        /// <summary>
        /// 选中财务报表类型
        /// </summary>
        public ConditionItem SelectedFinacialStatement
        {
            get
            {
                return selectedFinacialStatement;
            }
            set
            {
                if (this.selectedFinacialStatement == value)
                    return;

                this.selectedFinacialStatement = value;
                this.RaisePropertyChanged(() => this.SelectedFinacialStatement);
            }
        }

        private RelayCommand stratParseCommand;
        /// <summary>
        /// 开始解析命令
        /// </summary>
        public RelayCommand StartParseCommand
        {
            get { return stratParseCommand; }
            // Private setter: only Init assigns the command, once, during construction.
            private set { stratParseCommand = value; }
        }
    }
}
