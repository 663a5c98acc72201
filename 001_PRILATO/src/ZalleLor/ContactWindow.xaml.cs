/*
 * Lets the user bind a username, password and broker to a stored user record, and re-validate that
 * record. The constructor fills the broker combo from Configuration.Brokers. InitializeUserInfo
 * then loads any stored record and switches the form between a read-only bound view (Edit and
 * Check shown) and an editable unbound view (Confirm and Cancel shown). Confirm and Check send a
 * record to ConnectFunc.ContactWithServer. Only a result with a non-empty token is saved locally
 * and reapplied through InitializeUserInfo.
 */
using Microsoft.Win32;
using System.Linq;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using System.Windows.Media.Animation;

namespace ZalleLor
{
    /// <summary>
    /// ContactWindow.xaml 的交互逻辑
    /// </summary>
    public partial class ContactWindow : Window
    {
        /// <summary>
        /// Record last loaded from the local store; null means unbound, and it is the record Check
        /// resends.
        /// </summary>
        DorvaVelUserInfo userInfo;
        public ContactWindow()
        {
            userInfo = null;
            InitializeComponent();
            Border_Title.MouseDown += Border_Title_MouseDown;
            // ItemsSource is set before InitializeUserInfo so the SelectedItem it assigns can
            // match an item already in the list.
            CbxBrokers.ItemsSource = Configuration.Brokers;
            InitializeUserInfo();
            Broker broker = null;
            if(userInfo != null)
                broker = Configuration.Brokers.FirstOrDefault(b => b.ID == userInfo.brokerId);
            // The broker name label is filled only when the stored brokerId matches a configured
            // broker; otherwise this constructor leaves it as it is.
            TB_Binding.Visibility = Visibility.Visible;
            if (broker != null)
                TB_BrokerName.Text = broker.Name;
            
        }

        void Border_Title_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.DragMove();
        }

        void InitializeUserInfo()
        {
            // Reloads from the local store on every call, so whatever was assigned to the field
            // before a call is replaced by what was actually stored.
            userInfo = ConnectFunc.TryGetUserInfoFromLocalDB();

            // All four buttons are made visible first and the branch then hides the pair that does
            // not apply, so each call leaves exactly one pair visible whatever the previous state.
            BTN_Confirm.Visibility = Visibility.Visible;
            BTN_Cancel.Visibility = Visibility.Visible;
            BTN_Edit.Visibility = Visibility.Visible;
            BTN_Check.Visibility = Visibility.Visible;
            if (userInfo != null)
            {
                TB_Binding.Text = "(已绑定)";
                TBX_UserName.Text = userInfo.duuid;
                TBX_PassWord.Password = userInfo.dupwd;
                CbxBrokers.SelectedItem = Configuration.Brokers.FirstOrDefault(b => b.ID == userInfo.brokerId);
                CbxBrokers.IsEnabled = false;
                TBX_UserName.IsEnabled = false;
                TBX_PassWord.IsEnabled = false;
                BTN_Confirm.Visibility = Visibility.Hidden;
                BTN_Cancel.Visibility = Visibility.Hidden;
            }
            else
            {
                TB_Binding.Text = "(未绑定)";
                BTN_Edit.Visibility = Visibility.Hidden;
                BTN_Check.Visibility = Visibility.Hidden;
            }
        }

        /// <summary>
        /// Checks run in order (username, password, broker); the first failure shows its message
        /// and returns before any server call.
        /// </summary>
        private void BTN_Confirm_Click(object sender, RoutedEventArgs e)
        {
            if(string.IsNullOrEmpty(TBX_UserName.Text))
            {
                MessageBox.Show("请选择经纪人账号");
                return;
            }
            if (string.IsNullOrEmpty(TBX_PassWord.Password))
            {
                MessageBox.Show("请输入密码");
                return;
            }
            if (CbxBrokers.SelectedItem == null)
            {
                MessageBox.Show("请选择经纪人");
                return;
            }
            // This local variable shadows the field, so the field changes only after the server
            // returns a token and the save succeeds.
            DorvaVelUserInfo userInfo = new DorvaVelUserInfo();
            userInfo.duuid = TBX_UserName.Text;
            userInfo.dupwd = TBX_PassWord.Password;
            userInfo.brokerId = (CbxBrokers.SelectedItem as Broker).ID;
            userInfo = ConnectFunc.ContactWithServer(userInfo);
            if (userInfo != null && !string.IsNullOrEmpty(userInfo.token))
            {
                // The save runs before the field is set, so if saving or reloading throws, the
                // field keeps its previous record and the local-file message is shown.
                try
                {
                    ConnectFunc.TrySetUserInfoFromLocalDB(userInfo);
                    this.userInfo = userInfo;
                    InitializeUserInfo();
                    MessageBox.Show("绑定成功");
                }
                catch
                {
                    MessageBox.Show("绑定失败，无法读写本地文件！");
                }
            }
            else
            {
                MessageBox.Show("绑定失败，请检查用户名密码是否正确！");
            }
        }

        /// <summary>
        /// Clears the inputs and then reloads; when a record is stored, the reload refills and
        /// re-locks the fields, so Cancel during an edit restores the bound view.
        /// </summary>
        private void BTN_Cancel_Click(object sender, RoutedEventArgs e)
        {
            TBX_UserName.Text = "";
            TBX_PassWord.Password = "";
            CbxBrokers.SelectedItem = null;
            InitializeUserInfo();
        }

        /// <summary>
        /// Unlocks the inputs and swaps the button pairs; the stored record stays in force until a
        /// Confirm succeeds.
        /// </summary>
        private void BTN_Edit_Click(object sender, RoutedEventArgs e)
        {
            BTN_Confirm.Visibility = Visibility.Visible;
            BTN_Cancel.Visibility = Visibility.Visible;
            TBX_UserName.IsEnabled = true;
            TBX_PassWord.IsEnabled = true;
            CbxBrokers.IsEnabled = true;

            BTN_Edit.Visibility = Visibility.Hidden;
            BTN_Check.Visibility = Visibility.Hidden;
        }

        private void BTN_Check_Click(object sender, RoutedEventArgs e)
        {
            // Resends the stored record, not the text in the boxes; Check is visible only in the
            // bound view, where the field was loaded non-null.
            var userInfo = ConnectFunc.ContactWithServer(this.userInfo);
            if (userInfo != null && !string.IsNullOrEmpty(userInfo.token))
            {
                try
                {
                    ConnectFunc.TrySetUserInfoFromLocalDB(userInfo);
                    this.userInfo = userInfo;
                    InitializeUserInfo();
                    MessageBox.Show("校验完成");
                }
                catch
                {
                    MessageBox.Show("刷新绑定失败，无法读写本地文件！");
                }
            }
            else
            {
                MessageBox.Show("绑定失败，请检查用户名密码是否正确！");
            }
        }

        private void Image_MouseDown(object sender, MouseButtonEventArgs e)
        {
            this.Close();
        }

        private void Image_MouseEnter(object sender, MouseEventArgs e)
        {
            // Shared by the image elements: hover halves the opacity and leave restores it.
            Image image = sender as Image;
            image.Opacity = 0.5;
        }

        private void Image_MouseLeave(object sender, MouseEventArgs e)
        {
            Image image = sender as Image;
            image.Opacity = 1;
        }

        private void BTN_Check_MouseEnter(object sender, MouseEventArgs e)
        {
            BTN_Check.Opacity = 0.7;
        }

        private void BTN_Check_MouseLeave(object sender, MouseEventArgs e)
        {
            BTN_Check.Opacity = 1;
        }

        /// <summary>
        /// Shows the chosen broker's name, or the fallback text when the selection is cleared, for
        /// example by Cancel.
        /// </summary>
        private void CbxBrokers_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            Broker broker = CbxBrokers.SelectedItem as Broker;
            if (broker != null)
                TB_BrokerName.Text = broker.Name;
            else
                TB_BrokerName.Text = "未选中";
        }
    }
}
