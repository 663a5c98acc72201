/*
 * Holds process-wide session state in one eagerly created instance: the signed-in user, the
 * password typed at login and the login status.
 */
using IxlaLix.ReportSystem.Common;
using GalaSoft.MvvmLight;

namespace GarteLix
{
    class GlobalContext : ObservableObject
    {
        static GlobalContext instance = new GlobalContext();

        private GlobalContext()
        {
        }

        public static GlobalContext Instance
        {
            get { return GlobalContext.instance; }
        }

        private UserInfo userInfo;

        public UserInfo UserInfo
        {
            get { return userInfo; }
            set
            {
                // Change notification is raised only when == reports a different value, so
                // assigning the same object again stays silent.
                if (userInfo == value)
                    return;
                userInfo = value;
                RaisePropertyChanged(() => UserInfo);
            }
        }

        private string tempPwd;
        /// <summary>
        /// Plain field access: unlike the other two properties, setting this raises no
        /// PropertyChanged.
        /// </summary>
        public string TempPassowrd { get { return tempPwd; } set { tempPwd = value; } }

        LoginStatus loginStatus;

        public LoginStatus LoginStatus
        {
            get { return loginStatus; }
            set
            {
                if (loginStatus == value)
                    return;
                loginStatus = value;
                RaisePropertyChanged(() => LoginStatus);
            }
        }
    }
}
