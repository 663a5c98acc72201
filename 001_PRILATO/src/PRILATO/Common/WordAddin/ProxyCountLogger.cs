/*
 * Measures how many COM proxy objects the Word application's factory holds across a block of code.
 * The constructor records the factory's ProxyCount, and Dispose reads it again and writes both
 * counts to the debug log when the chosen Option allows, so the class is meant to wrap code in a
 * using statement.
 */
using NetOffice;
using System;
using System.Runtime.CompilerServices;
using NetOffice.WordApi;
using static PRILATO.Common.Utils.Logger;

namespace PRILATO.Common.WordAddin
{
    /// <summary>
    /// 遇到死活释放不了的Com，使用此类来进行跟踪代理对象的个数情况
    /// </summary>
    class ProxyCountLogger : IDisposable
    {
        /// <summary>
        /// All logs on every Dispose. The other two options skip the log when the count is
        /// unchanged, or when it has not grown.
        /// </summary>
        public enum Option
        {
            WhenCountChanged,
            WhenCountIncreased,
            All
        }
        Core factory;
        int oriProxyCount;
        string name;
        Option logOption;
        [MethodImpl(MethodImplOptions.NoInlining)]
        public ProxyCountLogger(string name, Option option= Option.WhenCountIncreased)
        {
            this.name = name;
            factory = WordAddinBase.Instance.Application.Factory;
            oriProxyCount = factory.ProxyCount;
            logOption = option;
        }


        #region IDispose接口
        [MethodImpl(MethodImplOptions.NoInlining)]
        public void Dispose()
        {
            int newCount = factory.ProxyCount;
            if (logOption == Option.WhenCountChanged && newCount == oriProxyCount)
                return;
            if (logOption == Option.WhenCountIncreased && newCount <= oriProxyCount)
                return;
            LogHelper.LogDebugMsg("{0} oriProxyCount :{1} newProxyCount :{2}", name, oriProxyCount, newCount);
        }
        #endregion
    }
}
