/*
 * MvvmLight messenger message types: one carries the Word document after the active view document
 * switches, the other carries the SelectionInfo after the mapping list selection changes.
 */
using GalaSoft.MvvmLight.Messaging;
using NetOffice.WordApi;
using static GarteLix.Addin.SelectionChangeHandler;

namespace GarteLix.Addin.Messaging
{
    /// <summary>
    /// 当前视图文档切换的消息
    /// </summary>
    class SectionSwitchedMessage: MessageBase
    {
        /// <summary>
        /// 新打开的Word文档
        /// </summary>
        public Document WordDoc { get; set; }        
    }
    /// <summary>
    /// 选中映射列表发生变化
    /// </summary>
    class SelectedMappingChangedMessage : MessageBase
    {
        public SelectionInfo SelectionInfo { get; set; }
    }
    
}
