/*
 * Holds one user's account and login state: credentials, symbol code and name, an optional hosting
 * broker id, phone and contact text, an optional expiry date, the last login time, an auto-login
 * flag, and VIP and user type. Every member is a plain property with no validation, so any rules
 * on these values are kept by the code that fills the object.
 */
using System;

namespace IxlaLix.ReportSystem.Common
{
    public class UserInfo
    {
        private string _UserName;

        public string UserName
        {
            get { return _UserName; }
            set { _UserName = value; }
        }

        /// <summary>
        /// Stored exactly as assigned; this class does not transform or clear it.
        /// </summary>
        private string _Password;

        public string Password
        {
            get { return _Password; }
            set { _Password = value; }
        }

        private string _SymbolCode;

        public string SymbolCode
        {
            get { return _SymbolCode; }
            set { _SymbolCode = value; }
        }

        private string _SymbolName;

        public string SymbolName
        {
            get { return _SymbolName; }
            set { _SymbolName = value; }
        }

        /// <summary>
        /// Nullable, so "not set" (null) is distinct from an id of 0; read HasValue before using
        /// Value.
        /// </summary>
        private int? _HostingBrokerId;

        public int? HostingBrokerId
        {
            get { return _HostingBrokerId; }
            set { _HostingBrokerId = value; }
        }

        private string _CellphoneNumber;

        /// <summary>
        /// 手机号码
        /// </summary>
        public string CellphoneNumber
        {
            get { return _CellphoneNumber; }
            set { _CellphoneNumber = value; }
        }

        private string _Contact;

        public string Contact
        {
            get { return _Contact; }
            set { _Contact = value; }
        }

        /// <summary>
        /// Null is a separate state from any date, and readers must handle it before comparing
        /// against the current time.
        /// </summary>
        private DateTime? _ExpireDate;

        /// <summary>
        /// 到期日
        /// </summary>
        public DateTime? ExpireDate
        {
            get { return _ExpireDate; }
            set { _ExpireDate = value; }
        }

        /// <summary>
        /// Not nullable, so an unassigned value reads as DateTime.MinValue rather than null.
        /// </summary>
        private DateTime _LastLoginTime;

        /// <summary>
        /// 上次登录时间
        /// </summary>
        public DateTime LastLoginTime
        {
            get { return _LastLoginTime; }
            set { _LastLoginTime = value; }
        }

        /// <summary>
        /// Defaults to false when never assigned.
        /// </summary>
        private bool _AutoLogin;

        /// <summary>
        /// 是否自动登录
        /// </summary>
        public bool AutoLogin
        {
            get { return _AutoLogin; }
            set { _AutoLogin = value; }
        }

        /// <summary>
        /// When unassigned, this field and UserType hold their enum's zero value.
        /// </summary>
        private VipType _VipType;

        public VipType VipType
        {
            get { return _VipType; }
            set { _VipType = value; }
        }

        private UserType _UserType;

        public UserType UserType
        {
            get { return _UserType; }
            set { _UserType = value; }
        }
    }
}
