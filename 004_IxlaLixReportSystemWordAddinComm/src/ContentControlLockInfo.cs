/*
 * Carries two public lock flags for a content control, with no behaviour.
 */
namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class ContentControlLockInfo
    {
        public bool LockContents;
        public bool LockContentControl;
    }
}
