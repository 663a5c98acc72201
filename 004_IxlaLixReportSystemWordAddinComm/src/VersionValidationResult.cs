using IxlaLix.ReportSystem.Common;
using IxlaLix.ReportSystem.Common.Api.ReportVersion;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Members have no explicit values, so they number from zero in declared order, and reordering
    /// changes any stored numeric value.
    /// </summary>
    public enum VersionValidationResult
    {
        /// <summary>
        /// 已是最新版本
        /// </summary>
        Newest,
        /// <summary>
        /// 版本有更新，且可以修复
        /// </summary>
        NeedRepair,
        /// <summary>
        /// 版本太旧
        /// </summary>
        Old,
        /// <summary>
        /// 无相关版本信息
        /// </summary>
        NoVersionMsg,
        /// <summary>
        /// 不规则的XML
        /// </summary>
        IrregularXML,
        /// <summary>
        /// 不是格式正确的XML
        /// </summary>
        Invalid,
        /// <summary>
        /// 版本低于程序的模板版本
        /// </summary>
        LowVersion,
        /// <summary>
        /// 版本高于程序的模板版本
        /// </summary>
        HighVersion,
        /// <summary>
        /// 无版本信息，需写入默认版本
        /// </summary>
        NeedSetVersion,
    }
}
