namespace IxlaLix.ReportSystem.Common
{
    /// <summary>
    /// 全局常量类
    /// </summary>
    class GlobalConsts
    {
        /// <summary>
        /// 路径相关常量
        /// </summary>
        public class Path
        {

        }

        /// <summary>
        /// XBRL相关常量
        /// </summary>
        public class XBRL
        {

        }

        /// <summary>
        /// 消息号常量
        /// </summary>
        public class MsgNum
        {

        }
    }
}
