namespace GarteLix
{
    /// <summary>
    /// 上传共享文档：由其视图模型选择文件并上传。
    /// </summary>
    public partial class ShareFileUpload : ExtWindow
    {
        public ShareFileUpload()
        {
            InitializeComponent();
            // Owned by the main window, so it is kept in front of it and closed with it.
            this.Owner = System.Windows.Application.Current.MainWindow;
            this.DataContext = new ShareFileUploadViewModel(this);
        }
    }
}
