using blToolkit = BLToolkit;
using WordNetOffice = NetOffice.WordApi;
using IxlaLix.ReportSystem.WordAddinCommon;

namespace ZalleLor
{
    /// <summary>
    /// 实现 IRefreshRibbon 接口来刷新 RibbonUI 上的控件。
    /// </summary>
    public class RefreshRibbonService : IRefreshRibbon
    {
        private Addin addIn;

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="addIn"></param>
        public RefreshRibbonService(Addin addIn)
        {
            this.addIn = addIn;
        }

        /// <summary>
        /// 刷新 Ribbon UI 上的控件。
        /// </summary>
        public void Refresh()
        {
            try
            {
                // Word throws on ActiveDocument when no document is open; the empty catch turns
                // that, and any UpdateRibbon failure, into a silent no-op.
                var currentDocument = this.addIn.Application.ActiveDocument;
                this.addIn.UpdateRibbon(currentDocument);
            }
            catch
            {
            }
        }
    }
}
