/*
 * Plain data holders: one carries two lock flags for a content control, the other carries a
 * revision markup mode and a show flag, with no logic or checks between the values.
 */
namespace IxlaLix.ReportSystem.WordAddinCommon
{
    using System.Diagnostics.CodeAnalysis;
    /// <summary>
    /// 内容控件锁定信息。
    /// </summary>
    public class ContentControlLockInfo
    {
        /// <summary>
        /// Both flags are public fields that start false on a new instance until a caller assigns
        /// them.
        /// </summary>
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "方便直接赋值")]
        public bool LockContents;
        [SuppressMessage("Microsoft.Design", "CA1051:DoNotDeclareVisibleInstanceFields", Justification = "方便直接赋值")]
        public bool LockContentControl;
    }
    /// <summary>
    /// 修订信息。
    /// </summary>
    public class RevisionsMarkupInfo
    {
        /// <summary>
        /// Typed with the NetOffice Word enumeration, so only that enum's values can be stored
        /// here.
        /// </summary>
        public NetOffice.WordApi.Enums. WdRevisionsMarkup Markup { get; set; }
        public bool ShowRevisionsAndComments { get; set; }
    }
}
