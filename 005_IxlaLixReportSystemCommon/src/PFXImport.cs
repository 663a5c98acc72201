/*
 * Installs certificates from a PFX file into a LocalMachine certificate store, and checks whether
 * a certificate with a given issuer and subject is already there. Import loads every certificate
 * in the file, keeping the private keys persisted in the machine key set, and adds each one the
 * chosen store does not already contain. CertExists scans the chosen store and compares issuer and
 * subject names as exact strings.
 */
using System;
using System.Linq;
using System.Security.Cryptography.X509Certificates;

namespace IxlaLix.ReportSystem.Common
{
    /// <summary>
    /// pfx文件导入类
    /// </summary>
    public class PFXImport
    {
        #region 将pfx证书证书导入服务器

        /// <summary>
        /// 将pfx证书证书导入服务器
        /// </summary>
        /// <param name="path">pfx证书文件路径</param>
        /// <param name="password">密码</param>
        /// <param name="storeName">存储名称</param>
        public static void Import(string path, string password, StoreName storeName)
        {
            X509Certificate2Collection xc = new X509Certificate2Collection();
            // PersistKeySet keeps the imported private keys after the certificate objects are
            // released. MachineKeySet stores them for the machine rather than for the current
            // user.
            xc.Import(path, password, X509KeyStorageFlags.PersistKeySet | X509KeyStorageFlags.MachineKeySet);
            foreach (X509Certificate2 item in xc)
            {
                if (item != null)
                {
                    // A new LocalMachine store is opened for writing for each certificate in the
                    // file.
                    X509Store xs = new X509Store(storeName, StoreLocation.LocalMachine);
                    xs.Open(OpenFlags.ReadWrite);
                    // The Contains check stops a certificate that is already installed from being
                    // added a second time.
                    if (!xs.Certificates.Contains(item))
                        xs.Add(item);
                }
            }
        }

        #endregion

        #region 检查证书是否存在

        /// <summary>
        /// 检查证书是否存在
        /// </summary>
        /// <param name="issuer">颁发人</param>
        /// <param name="subject">适用人</param>
        /// <param name="storeName">存储名称</param>
        /// <returns>true：证书已存在 false：证书未存在</returns>
        public static bool CertExists(string issuer, string subject, StoreName storeName)
        {
            X509Store xs = new X509Store(storeName, StoreLocation.LocalMachine);
            xs.Open(OpenFlags.ReadOnly);
            foreach (X509Certificate2 item in xs.Certificates)
            {
                // Both distinguished names must match exactly. For example, "CN=A, O=B" does not
                // match "O=B, CN=A".
                if (item.Issuer == issuer && item.Subject == subject)
                    return true;
            }
            // Returns false when no certificate matches, including when the store is empty.
            return false;
        }

        #endregion
    }
}
