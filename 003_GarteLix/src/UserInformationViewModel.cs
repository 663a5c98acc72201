/*
 * View model behind the UserInformation window, which shows and edits the signed-in user's
 * profile. The constructor takes the user from GlobalContext and copies it into bindable
 * properties through InitUserInfos. The edit and cancel commands toggle IsEditing and reload those
 * properties. SaveChanges validates the fields according to UserType, builds a request in
 * changingUserInfo and passes it to ModifyUserInfo. On success, Callback copies that request into
 * currentUser, rewrites the local repository and broadcasts UserInfoChangedMessage. UserImg picks
 * an avatar image using a flag fetched over HTTP.
 */
using System;
using System.Net;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using GalaSoft.MvvmLight;
using GalaSoft.MvvmLight.Command;
using System.Windows;
using IxlaLix.ReportSystem.Common;
using IxlaLix.ReportSystem.WordAddinCommon;
using GarteLix.MSG;
using System.Text.RegularExpressions;
using GalaSoft.MvvmLight.Messaging;
using System.Windows.Threading;
using System.Web;
using System.IO;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using IxlaLix.AutoUpgrade;
using OfficeInteropeLibrary;
using UserInfo = IxlaLix.ReportSystem.Common.UserInfo;
namespace GarteLix
 
{
    public class UserInformationViewModel : ViewModelBase
    {
         /// <summary>
         /// The window this view model drives: it owns the message boxes, provides the Dispatcher,
         /// and is closed when switching to the login window.
         /// </summary>
         UserInformation view;
        #region Fields

         /// <summary>
         /// Built by SaveChanges and read back by UpdateLocalUser once the server confirms the
         /// change.
         /// </summary>
         GarteLix.MSG.UserInfo changingUserInfo;
        
        /// <summary>
        /// Holds the same object as GlobalContext.Instance.UserInfo, so UpdateLocalUser's edits are
        /// visible through the global context too.
        /// </summary>
        UserInfo currentUser;

        string userName;
        string symbolCode;
        string symbolName;
        string contact;
        string cellphoneNumber;        
        BrokerInfo selectedBrokerInfo;

        bool isEditing;
        bool isBusy;
        #endregion
        public UserInformationViewModel(UserInformation view)
        {
            this.view = view;
            currentUser = GlobalContext.Instance.UserInfo;
            // Captured once here, whereas GotoEditView reads the global status fresh each time.
            LoginStatus = GlobalContext.Instance.LoginStatus;
            InitUserInfos();
            InitCommands();
        }

        #region Commands

        void InitCommands()
        {
            GotoEditViewCommand = new RelayCommand(GotoEditView);
            SaveChangesCommand = new RelayCommand(SaveChanges);
            CancelChangesCommand = new RelayCommand(CancelChanges);
        }

        public RelayCommand GotoEditViewCommand { get; private set; }
        public RelayCommand SaveChangesCommand { get; private set; }
        public RelayCommand CancelChangesCommand { get; private set; }

        /// <summary>
        /// 跳转到修改界面
        /// </summary>
        void GotoEditView()
        {
            // A signed-in user enters edit mode. Otherwise, after the user confirms, the main
            // window is hidden, a UserWindow is shown, GoOnline is called and this view closes.
            if (GlobalContext.Instance.LoginStatus == LoginStatus.Login)
            {
                IsEditing = true;
            }
            else
            {
                if (MessageBox.Show(Application.Current.MainWindow, "您尚未登录，登录后将退出试用版，继续登录吗？", "", MessageBoxButton.YesNo, MessageBoxImage.Question) == MessageBoxResult.Yes)
                {
                    Application.Current.MainWindow.Visibility = Visibility.Hidden;
                    var vm = new UserWindow();
                    vm.Show();
                    UserLoginViewModel .Instance.GoOnline();
                    this.view.Close();
                }
            }
        }
        /// <summary>
        /// Posts an empty request with 2-second connect and read timeouts and returns the body
        /// decoded as UTF-8. Exceptions from GetResponse propagate to the caller.
        /// </summary>
        public string GetWebResponse(string url)
        {
            string result = string.Empty;
            HttpWebRequest httpRequest = (HttpWebRequest)WebRequest.Create(url);
            //Set the Method property of the request to POST.
            httpRequest.Method = "POST";
            httpRequest.Timeout = 2000;
            httpRequest.ReadWriteTimeout = 2000;

            //Get the Response.
            WebResponse httpResponse = httpRequest.GetResponse();
            using (StreamReader httpStreamReader = new StreamReader(httpResponse.GetResponseStream(), Encoding.GetEncoding("utf-8")))
            {
                //Get HTML.
                result =  httpStreamReader.ReadToEnd();
            }
            return result;
        }
        /// <summary>
        /// 撤销修改并还原
        /// </summary>
        void CancelChanges()
        {
            // Discards edits by reloading from currentUser, which changes only after a successful
            // save.
            InitUserInfos();
            IsEditing = false;
        }

        /// <summary>
        /// 保存修改到远程数据库
        /// </summary>
        void SaveChanges()
        {            
            //检查数据的合法性。
            if (this.UserType == IxlaLix.ReportSystem.Common.UserType.Broker)
            {
                // Brokers need a non-blank code made only of digits, a non-blank short name and a
                // selected broker. For example, "600 " trims to "600" and passes, while "60A" is
                // rejected.
                if (string.IsNullOrEmpty(SymbolCode) || string.IsNullOrEmpty(SymbolCode.Trim()))
                {
                    MessageBox.Show(this.view, "券商代码不能为空。");
                    return;
                }
                if (!Regex.IsMatch(SymbolCode.Trim(), @"^[0-9]*$"))
                {
                    MessageBox.Show(this.view, "券商代码不正确");
                    return;
                }
                if (string.IsNullOrWhiteSpace(SymbolName) || string.IsNullOrWhiteSpace(SymbolName.Trim()))
                {
                    MessageBox.Show(this.view, "券商简称不能为空。");
                    return;
                }
                if (SelectedBrokerInfo == null)
                {
                    MessageBox.Show("请选择报送券商。");
                    return;
                }
            }
            else if (this.UserType == IxlaLix.ReportSystem.Common.UserType.Fund)
            {
                // Funds only need a selected broker; other user types skip both blocks.
                if (this.SelectedBrokerInfo == null)
                {
                    MessageBox.Show("请选择报送券商。");
                    return;
                }
            }
            // The contact person is required for every user type.
            if (string.IsNullOrEmpty(this.Contact) || string.IsNullOrEmpty(this.Contact.Trim()))
            {
                MessageBox.Show(this.view, "联系人不能为空。");
                return;
            }
            // Cleared only in Callback.
            this.IsBusy = true;
            changingUserInfo = new GarteLix.MSG.UserInfo
            {
                ContactPerson = this.Contact.Trim(),
                PhoneNumber = this.CellphoneNumber,
                UserName = this.UserName,
                StockCode = this.SymbolCode != null ? this.SymbolCode.Trim() : null,
            };
            if(this.SelectedBrokerInfo != null)
            {
                // BrokerId is held as a string, and int.Parse requires it to be numeric.
                changingUserInfo.BrokerID = int.Parse(SelectedBrokerInfo.BrokerId);
            }
            if (this.UserType == IxlaLix.ReportSystem.Common.UserType.Broker)
            {
                // Brokers send their typed short name, funds send the selected broker's short
                // name, and other types leave it unset.
                changingUserInfo.StockShortName = this.SymbolName.Trim();
            }
            else if (this.UserType == IxlaLix.ReportSystem.Common.UserType.Fund)
            {
                changingUserInfo.StockShortName = this.SelectedBrokerInfo.BrokerSimpleName;
            }
            var dataService = DataServiceLocator.GetDataService();
            dataService.ModifyUserInfo(changingUserInfo, this.Callback);


        }

        void Callback(Exception ex)
        {
            // All the work runs through the view's Dispatcher because it touches bound properties
            // and shows dialogs.
            view.Dispatcher.Invoke(new Action(() =>
            {
                IsBusy = false;
                if (ex != null)
                {
                    MessageBox.Show(this.view,ex.Message);
                }
                else
                {
                    // Runs first so that the repository write and the message below both carry the
                    // new values.
                    UpdateLocalUser();
                    AddOrUpdateUser(CurrentUser);
                    Messenger.Default.Send<UserInfoChangedMessage>(new UserInfoChangedMessage(this.currentUser));
                    this.IsEditing = false;
                }
            }));
        }

        void UpdateLocalUser()
        {
            CurrentUser.Contact = changingUserInfo.ContactPerson;
            CurrentUser.CellphoneNumber = changingUserInfo.PhoneNumber;
            CurrentUser.SymbolName= changingUserInfo.StockShortName;
            CurrentUser.SymbolCode=  changingUserInfo.StockCode;
            CurrentUser.HostingBrokerId = changingUserInfo.BrokerID;
            // Self-assignment runs the setter, which raises change notifications for CurrentUser
            // and DisplayName.
            CurrentUser = CurrentUser;            
        }



        /// <summary>
        /// 缓存器重写更新用户信息
        /// </summary>
        /// <param name="user"></param>
        public void AddOrUpdateUser(UserInfo user)
        {
            // Deletes every stored user and then adds the given one, so afterwards the repository
            // holds only this user. If any delete returns false, the method returns without
            // adding.
            UserInfoRepository repository = new UserInfoRepository();
            List<UserInfo> allUser =repository.GetAllUserInfos();
            foreach (UserInfo users in allUser)
            {
                if (!repository.DelUserInfo(users.UserName))
                {
                    return;
                }
            }
            repository.AddOrUpdateUserInfo(user);
        }

        #endregion

        private void InitUserInfos()
        {
            // With no user, every field keeps its default value.
            if (currentUser == null)
                return;
            UserName = currentUser.UserName;
            SymbolCode = currentUser.SymbolCode;
            SymbolName = currentUser.SymbolName;
            Contact = currentUser.Contact;
            CellphoneNumber = currentUser.CellphoneNumber;
            UserType = currentUser.UserType;

            // The broker is matched by comparing strings. For example, a HostingBrokerId of 12
            // matches BrokerId "12" but not "012". No match, or a null cache, leaves the selection
            // unchanged or null.
            if (AllBrokerInfos != null)
                SelectedBrokerInfo = AllBrokerInfos.FirstOrDefault(b => b.BrokerId == currentUser.HostingBrokerId.ToString());
        }

        #region Properties
        public UserInfo CurrentUser
        {
            get { return currentUser; }
            // Notifies unconditionally, even for the same value, which UpdateLocalUser relies on.
            set
            {
                currentUser = value;
                RaisePropertyChanged(() => CurrentUser);
                RaisePropertyChanged(() => DisplayName);
            }
        }

        public LoginStatus LoginStatus { get; private set; }

        /// <summary>
        /// 当前的用户类型，Unknown表示当前暂未登录。
        /// </summary>
        public UserType UserType { get; private set; }
        /// <summary>
        /// 用户图标
        /// </summary>
        public string UserImg
        {
            get
            {
                // Every read requests AppConfig.IsBindingUser followed by the phone number and
                // stores the JSON "isheadbelong" value in VariableTransport. Any failure is
                // ignored, and the previously stored value is used instead.
                try
                {
                    string strurl = AppConfig.IsBindingUser;
                    string strurlPrame = "" ;
                    strurlPrame = GlobalContext.Instance.UserInfo.CellphoneNumber;
                    string jbelong = GetWebResponse(strurl + strurlPrame);
                    JObject jo = JObject .Parse(jbelong);
                    OfficeInteropeLibrary.VariableTransport.SetValue("isheadbelong", jo["isheadbelong"].ToString());
                }
                catch
                {

                }
                // Only the exact string "true" picks one of the two alternate images; the login
                // status then chooses between each pair.
                if (OfficeInteropeLibrary.VariableTransport.GetValue("isheadbelong") == "true")
                {
                    if (GlobalContext.Instance.LoginStatus == LoginStatus.Login)
                    {
                        return "pack://application:,,,/GarteLix;component/xml/UserSkin/hLogin.png";
                    }
                    else
                    {
                        return "pack://application:,,,/GarteLix;component/xml/UserSkin/hlHead.png";
                    }
                
                }
                if (GlobalContext.Instance.LoginStatus == LoginStatus.Login)
                {
                    return "pack://application:,,,/GarteLix;component/xml/UserSkin/login.png";                
                }
                else
                {
                    return "pack://application:,,,/GarteLix;component/xml/UserSkin/lHead.png";
                }      
            }        
        }
        /// <summary>
        /// 用户的前台显示名字
        /// </summary>
        public string UserName
        {
            get { return userName; }
            set
            {
                if (userName == value)
                    return;
                userName = value;
                RaisePropertyChanged(() => UserName);
            }
        }

        /// <summary>
        /// 基金代码（证券代码）
        /// </summary>
        public string SymbolCode
        {
            get { return symbolCode; }
            set
            {
                if (symbolCode == value)
                    return;
                // The value is stored after ToDBC conversion, so it may differ from what was
                // assigned.
                symbolCode = DBC_SBC_Converter.ToDBC(value);
                RaisePropertyChanged(()=>SymbolCode);
            }
        }

        /// <summary>
        /// 基金简称
        /// </summary>
        public string SymbolName
        {
            get { return symbolName; }
            set
            {
                if (symbolName == value)
                    return;
                symbolName = value;
                RaisePropertyChanged(() => SymbolName);
            }
        }

        /// <summary>
        /// 基金联系人
        /// </summary>
        public string Contact
        {
            get { return contact; }
            set
            {
                if (contact == value)
                    return;
                contact = value;
                RaisePropertyChanged(()=>this.Contact);
            }
        }
        /// <summary>
        /// 基金联系人联系方式
        /// </summary>
        public string CellphoneNumber
        {
            get { return cellphoneNumber; }
            set
            {
                if (cellphoneNumber == value)
                    return;
                cellphoneNumber = value;
                RaisePropertyChanged(()=>CellphoneNumber);
            }
        }



        public List<BrokerInfo> AllBrokerInfos
        {
            get
            {
                 // Read from the shared cache on every access; InitUserInfos guards against it
                 // being null.
                 return BrokerInfoCache.Brokers;
            }
        }

        public BrokerInfo SelectedBrokerInfo
        {
            get { return selectedBrokerInfo; }
            set
            {
                if (this.selectedBrokerInfo == value)
                    return;
                selectedBrokerInfo = value;
                RaisePropertyChanged(()=>SelectedBrokerInfo);
            }
        }


        /// <summary>
        /// 正在显示的账户的名字
        /// </summary>
        public string DisplayName
        {
            get
            {
                // Brokers show "name(code)", for example "ABC(600000)", funds show the short name,
                // and other types show the contact. It reads currentUser, not the edit fields, so
                // it changes only after a save.
                if (this.currentUser == null)
                    return null;
                if(this.UserType == UserType.Broker)
                {
             return string.Format("{0}({1})",currentUser.SymbolName,currentUser.SymbolCode);
                }
                else if (this.UserType == UserType.Fund)
                {
                    return this.CurrentUser.SymbolName;
                }
                else
                {
                    return currentUser.Contact;
                }
            }

        }

        public bool IsEditing
        {
            get { return isEditing; }
            set
            {
                if (IsEditing == value)
                    return;
                isEditing = value;
                RaisePropertyChanged(() => IsEditing);
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (isBusy == value)
                    return;
                isBusy = value;
                RaisePropertyChanged(() => IsBusy);
            }
        }



        #endregion
    }
}
