// Part of the local stand-in server: the account service (ServiceStack-style {prefix}/json/reply/{Dto},
// Basic auth). Sign-in is a plain stand-in: accounts live in state.json; the client sends each password
// hashed and AES-encrypted with a key text (the lower-case user name; the phone number for a reset),
// the server keeps the decrypted hash and compares hashes. SMS PIN codes are written to
// DIR/sms/{phone}.txt instead of being sent. Payment never completes: services stay unpaid; only the
// test-only route /test/setUserService changes them. No ads.
// Data files the server reads when present: DIR/products.json (list of products), DIR/brokers.json
// (list of brokers), DIR/notices.json (list of {Id, SymbolCode, Title}).
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using Newtonsoft.Json.Linq;

namespace LocalServer
{
    class Account
    {
        public string Password;
        /// <summary>The user's profile as the client sent it (UserName, PhoneNumber, ContactPerson, ...).</summary>
        public JObject UserInfo;
        public string VipType = "NotVip";
        public DateTime? ExpireDate;
        public JArray Services = new JArray();
    }

    partial class Server
    {
        object AccountService(Request r, string name, JObject dto)
        {
            string auth = r.Headers["Authorization"];
            if (auth == null || !auth.StartsWith("Basic ", StringComparison.OrdinalIgnoreCase))
                throw new ServiceError(401, "Unauthorized", "Basic authentication required");

            switch (name)
            {
                case "SendPhonePINCodeREQ": return SendPin(Str(dto, "PhoneNumber"), Str(dto, "Purpose"));
                case "CheckPINCodeREQ": return new { IsValid = PinMatches(Str(dto, "PhoneNumber"), Str(dto, "PinCode")) };
                case "GetIsUserNameExistsREQ": return new { Exists = state.Accounts.ContainsKey(Str(dto, "UserName") ?? "") };
                case "UserRegisterREQ": return Register(dto);
                case "LogInREQ": return LogIn(Str(dto, "UserName"), Str(dto, "Password"));
                case "ChangePasswordREQ":
                    {
                        string userName = Str(dto, "UserName");
                        var account = Find(userName);
                        if (account.Password != Hash(Str(dto, "CurrentPassword"), userName))
                            throw new ServiceError(400, "InvalidPassword", "当前密码错误");
                        account.Password = Hash(Str(dto, "NewPassword"), userName);
                        return new { };
                    }
                case "ResetPasswordREQ":
                    {
                        string phone = Str(dto, "PhoneNumber");
                        var account = state.Accounts.Values.FirstOrDefault(a => Str(a.UserInfo, "PhoneNumber") == phone)
                            ?? throw new ServiceError(404, "UserNotFound", "该手机号未注册");
                        UsePin(phone, Str(dto, "PinCode"));
                        account.Password = Hash(Str(dto, "Password"), phone);
                        return new { };
                    }
                case "ModifyUserInfoREQ":
                    {
                        var info = (JObject)dto.GetValue("UserInfo", StringComparison.OrdinalIgnoreCase) ?? new JObject();
                        var account = Find(Str(info, "UserName"));
                        foreach (var p in info.Properties())
                            if (!new[] { "UserName", "VipType", "ExpireDate", "NoticeExpireDate" }.Contains(p.Name, StringComparer.OrdinalIgnoreCase))
                                account.UserInfo[p.Name] = p.Value;
                        return new { };
                    }
                case "GetUsersServicesREQ":
                    {
                        var account = Find(Str(dto, "UserName"));
                        return new { UsersService = new { account.VipType, account.ExpireDate } };
                    }
                case "GetUsersServices2REQ": return new { Find(Str(dto, "UserName")).Services };
                case "GetAllProductsREQ": return new { Products = DataFile<JArray>("products.json") ?? new JArray() };
                case "GenerateNewOrderREQ": return NewOrder(dto);
                case "QueryADREQ": return new { ADs = new JArray() };
                case "GetContentREQ": throw new ServiceError(404, "NotFound", "没有该内容");
                case "QueryReportNoticeREQ": return Notices(dto);
                case "GetAllBrokersREQ": return new { Brokers = DataFile<JArray>("brokers.json") ?? new JArray() };
                case "GetUsersCountREQ": return new { Count = state.Accounts.Count };
                case "ReportBugREQ":
                    File.WriteAllText(Path.Combine(Folder("bugs"), DateTime.Now.ToString("yyyyMMddHHmmssfff") + ".json"), dto.ToString());
                    return new { };
            }
            return null;
        }

        Account Find(string userName) =>
            userName != null && state.Accounts.TryGetValue(userName, out var account)
                ? account
                : throw new ServiceError(404, "UserNotFound", "用户不存在");

        object SendPin(string phone, string purpose)
        {
            if (string.IsNullOrEmpty(phone))
                throw new ServiceError(400, "ArgumentNullException", "手机号不能为空");
            bool registered = state.Accounts.Values.Any(a => Str(a.UserInfo, "PhoneNumber") == phone);
            if (purpose == "Register" && registered)
                throw new ServiceError(400, "PhoneNumberExists", "该手机号已注册");
            if (purpose == "ResetPassword" && !registered)
                throw new ServiceError(404, "UserNotFound", "该手机号未注册");
            string pin = new Random().Next(0, 1000000).ToString("000000");
            state.Pins[phone] = pin;
            File.WriteAllText(Path.Combine(Folder("sms"), phone + ".txt"), pin);
            Console.WriteLine("SMS to " + phone + ": " + pin);
            return new { };
        }

        bool PinMatches(string phone, string pin) =>
            phone != null && pin != null && state.Pins.TryGetValue(phone, out var sent) && sent == pin;

        void UsePin(string phone, string pin)
        {
            if (!PinMatches(phone, pin))
                throw new ServiceError(400, "InvalidPINCode", "验证码错误");
            state.Pins.Remove(phone);
        }

        object Register(JObject dto)
        {
            var user = (JObject)dto.GetValue("User", StringComparison.OrdinalIgnoreCase);
            string userName = Str(user, "UserName");
            if (string.IsNullOrEmpty(userName) || string.IsNullOrEmpty(Str(dto, "Password")))
                throw new ServiceError(400, "ArgumentNullException", "用户名和密码不能为空");
            if (state.Accounts.ContainsKey(userName))
                throw new ServiceError(400, "UserNameExists", "用户名已存在");
            UsePin(Str(user, "PhoneNumber"), Str(dto, "PINCode"));
            state.Accounts[userName] = new Account { Password = Hash(Str(dto, "Password"), userName), UserInfo = user };
            return new { };
        }

        object LogIn(string userName, string password)
        {
            if (userName == null || !state.Accounts.TryGetValue(userName, out var account) || account.Password != Hash(password, userName))
                throw new ServiceError(401, "InvalidCredentials", "用户名或密码错误");
            var info = (JObject)account.UserInfo.DeepClone();
            info["VipType"] = account.VipType;
            info["ExpireDate"] = account.ExpireDate;
            return new { UserInfo = info, Token = Guid.NewGuid() };
        }

        /// <summary>The password hash inside the client's encrypted form: AES-256-CBC with the key
        /// SHA-256(keyText) and the IV MD5(keyText) (keyText lower-cased), Base64; null when it is not
        /// such a form.</summary>
        static string Hash(string encrypted, string keyText)
        {
            if (string.IsNullOrEmpty(encrypted) || keyText == null)
                return null;
            try
            {
                byte[] key = Encoding.UTF8.GetBytes(keyText.ToLowerInvariant());
                using (var aes = System.Security.Cryptography.Aes.Create())
                using (var sha = System.Security.Cryptography.SHA256.Create())
                using (var md5 = System.Security.Cryptography.MD5.Create())
                {
                    aes.Key = sha.ComputeHash(key);
                    aes.IV = md5.ComputeHash(key);
                    byte[] input = Convert.FromBase64String(encrypted);
                    using (var decryptor = aes.CreateDecryptor())
                        return Encoding.UTF8.GetString(decryptor.TransformFinalBlock(input, 0, input.Length));
                }
            }
            catch (Exception)
            {
                return null;
            }
        }

        /// <summary>Records an order that stays unpaid; the pay page says payment is not available.</summary>
        object NewOrder(JObject dto)
        {
            Find(Str(dto, "UserName"));
            string id = (++state.LastId).ToString();
            var order = new JObject { ["ShortOrderId"] = id, ["Paid"] = false };
            order.Merge(dto);
            state.Orders.Add(order);
            return new { ShortOrderId = id, WxPayUrl = baseUrl + "/pay/wx/" + id };
        }

        /// <summary>Notices with an id above LastID for the symbol (or for every symbol when the notice
        /// has none), as "title,id"; LastID is the highest id seen.</summary>
        object Notices(JObject dto)
        {
            long lastId = (long?)dto.GetValue("LastID", StringComparison.OrdinalIgnoreCase) ?? 0;
            string symbol = Str(dto, "SymbolCode");
            var news = (DataFile<JArray>("notices.json") ?? new JArray()).OfType<JObject>()
                .Where(n => (long)n["Id"] > lastId && (string.IsNullOrEmpty(Str(n, "SymbolCode")) || Str(n, "SymbolCode") == symbol))
                .OrderBy(n => (long)n["Id"]).ToList();
            return new
            {
                MesList = news.Select(n => Str(n, "Title") + "," + n["Id"]).ToList(),
                LastID = news.Count == 0 ? lastId : (long)news.Last()["Id"]
            };
        }

        void PayPage(Request r) =>
            Send(r, 200, "text/html; charset=utf-8",
                Encoding.UTF8.GetBytes("<html><body>本地替代服务器：不提供支付，订单保持未支付。</body></html>"));

        /// <summary>TEST-ONLY route (no program calls it): POST /test/setUserService with
        /// {UserName, VipType, ExpireDate, Services} sets what a completed payment would.</summary>
        void TestOnly(Request r)
        {
            if (!r.Ends("/test/setUserService") || r.Method != "POST")
            {
                Text(r, 404, "not found");
                return;
            }
            var dto = r.Json;
            if (!state.Accounts.TryGetValue(Str(dto, "UserName") ?? "", out var account))
            {
                Text(r, 404, "no such user");
                return;
            }
            if (dto["VipType"] != null) account.VipType = Str(dto, "VipType");
            if (dto["ExpireDate"] != null) account.ExpireDate = (DateTime?)dto["ExpireDate"];
            if (dto["Services"] is JArray services) account.Services = services;
            Json(r, 200, new { result = true });
        }
    }
}
