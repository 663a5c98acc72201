/*
 * A plain data holder for a user's account, contact and login state, with no behaviour of its own.
 */
using System;

namespace PRILATO.Common {
    public class UserInfo {
        public string UserName { get; set; }
        public string Password { get; set; }
        public string SymbolCode { get; set; }
        public string SymbolName { get; set; }
        /// <summary>
        /// HostingBrokerId and ExpireDate are nullable and stay null when unset.
        /// </summary>
        public int? HostingBrokerId { get; set; }
        public string CellphoneNumber { get; set; }
        public string Contact { get; set; }
        public DateTime? ExpireDate { get; set; }
        /// <summary>
        /// Not nullable, so an unset value is DateTime.MinValue.
        /// </summary>
        public DateTime LastLoginTime { get; set; }
        public bool AutoLogin { get; set; }
        public VipType VipType { get; set; }
        public UserType UserType { get; set; }
    }
}
