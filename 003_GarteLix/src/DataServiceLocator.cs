/*
 * Builds a new data service over the configured server URLs on every call, with no caching.
 */
using System.Runtime.CompilerServices;

namespace GarteLix
{
    class DataServiceLocator
    {
        // 定位资料服务接口
        [MethodImpl(MethodImplOptions.NoInlining)]
        public static IDataService GetDataService()
        {
            return new DataService(AppConfig.ServerUrls);
        }
    }
}
