/*
 * A user control that shows the current user's contributions and lets its host navigate back. It
 * builds a view model that holds a reference to the control, binds it as the data context, and
 * passes Refresh calls on to that view model's GetMyContributions.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using GalaSoft.MvvmLight.Command;
using Newtonsoft.Json;
using GarteLix.MSG;

namespace GarteLix
{
    /// <summary>
    /// MyContribution.xaml 的交互逻辑
    /// </summary>
    public partial class MyContribution : UserControl
    {
        #region 字段
        /// <summary>
        /// 视图模型
        /// </summary>
        private MyContributionViewModel viewModel;
        #endregion

        #region 构造函数
        public MyContribution()
        {
            InitializeComponent();
            // The view model gets this control so it can reach the view, and it must exist before
            // it becomes the DataContext.
            viewModel = new MyContributionViewModel(this);
            this.DataContext = viewModel;
        }
     
        #endregion

        #region 事件
        /// <summary>
        /// 返回事件
        /// </summary>
        public event Action GoBack;

        #endregion

        #region 方法
        /// <summary>
        /// 返回按钮的点击事件
        /// </summary>
        /// <param name="sender">事件源对象</param>
        /// <param name="e">不使用的事件参数</param>
        private void BtnGoBack_Click(object sender, RoutedEventArgs e)
        {
            // If no handler is attached, the back button does nothing.
            if (GoBack != null)
                GoBack();
        }

        /// <summary>
        /// 从服务器上获取新数据并重新绑定
        /// </summary>
        public void Refresh()
        {
            this.viewModel.GetMyContributions();
        }
        #endregion
    }
}
