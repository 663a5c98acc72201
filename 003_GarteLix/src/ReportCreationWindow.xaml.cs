using IxlaLix.ReportSystem.Common;

namespace GarteLix
{
    /// <summary>
    /// 新建报告：填写报告信息，由其视图模型创建报告。
    /// </summary>
    public partial class ReportCreationWindow : ExtWindow
    {
        public ReportCreationWindow(ReportConfig config)
        {
            InitializeComponent();
            // Owned by the main window, so it stays in front of it and closes with it.
            this.Owner = System.Windows.Application.Current.MainWindow;
            this.DataContext = new ReportCreationWindowViewModel(this, config);
        }
    }
}
