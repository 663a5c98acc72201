/*
 * Ribbon toggle that shows or hides a per-document task pane holding a DocumentMappingPanelHolder.
 * The button is enabled only when DocumentInfo marks the hosting document as a report, and its
 * pressed state is read back from the pane's visibility. Show makes the pane visible, hooks one
 * visibility handler and refreshes the WPF control for the document. When the pane is hidden by
 * any route, the handler re-syncs the toggle and disposes the WPF control, so each Show refreshes
 * it again.
 */
using PRILATO.Common.WordAddin;
using NetOffice.WordApi;
using System.Drawing;
using NetOffice.OfficeApi;

namespace GarteLix.Addin.RibbonHandlers
{
    class ShowDocumentMap : RibbonHandlerBase
    {
        public override string[] RibbonIds
        {
            get
            {
                return new string[] { "ribbonToggleButtonDocMap" };
            }
        }

        public override System.Drawing.Bitmap GetImage(IRibbonControl control)
        {
            return null;
        }

        public override bool GetEnabled(IRibbonControl control)
        {
            using (Document wordDoc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                DocumentInfo docInfo = DocumentInfo.Get(wordDoc);
                return docInfo.IsReport;
            }
        }

        public override bool GetPressed(IRibbonControl control)
        {
            using (Document wordDoc = WordHelper.GetHostingDoc(WordAddinBase.Instance.Application, control))
            {
                // The pressed state comes from the pane itself, so closing the pane from its own
                // caption also un-presses the toggle once the ribbon re-queries.
                return GetPaneVisible(wordDoc);
            }
        }

        public static bool GetPaneVisible(Document wordDoc)
        {
            // A document with no pane counts as not visible.
            var pane = TaskPaneManager<DocumentMappingPanelHolder>.GetTaskPane(wordDoc);
            if (pane != null)
                return pane.Visible;
            return false;
        }

        public static void Dispose()
        {
            TaskPaneManager<DocumentMappingPanelHolder>.DisposeAll();
        }

        public override void OnRibbonAction(IRibbonControl control, bool? pressed = null)
        {
            // Acts on the active document, not on the control's hosting document; with no open
            // document the action does nothing.
            using (Document wordDoc = WordHelper.TryGetActiveWordDocument(WordAddinBase.Instance.Application))
            {
                if (wordDoc == null)
                    return;
                // A null pressed value (a call not coming from a toggle) changes nothing.
                if (pressed.HasValue)
                {
                    if (pressed == true)
                        Show(wordDoc);
                    else
                        Hide(wordDoc);
                }
            }
        }

        public static void Show(Document wordDoc)
        {
            var pane = TaskPaneManager<DocumentMappingPanelHolder>.GetTaskPane(wordDoc);
            if (pane != null)
            {
                pane.Visible = true;

                // Removing before adding keeps exactly one subscription however often Show is
                // called for the same pane.
                pane.VisibleStateChangeEvent -= TaskPane_VisibleStateChangeEvent;
                pane.VisibleStateChangeEvent += TaskPane_VisibleStateChangeEvent;

                DocumentMappingPanelHolder userControl = pane.ContentControl as DocumentMappingPanelHolder;
                userControl.WpfControl.Refresh(wordDoc);
            }
        }

        static void TaskPane_VisibleStateChangeEvent(_CustomTaskPane customTaskPaneInst)
        {
            // Forces the ribbon to call GetPressed again, so the toggle follows the pane when it
            // is closed outside the ribbon.
            WordAddinBase.Instance.RibbonUI.InvalidateControl("ribbonToggleButtonDocMap");
            if(!customTaskPaneInst.Visible)
            {
                var userControl = customTaskPaneInst.ContentControl as DocumentMappingPanelHolder;
                if (userControl != null)
                {
                    // The control is disposed on every hide; the next Show calls Refresh on it
                    // again before it is used.
                    userControl.WpfControl.Dispose();
                }
            }
        }

        public static void Hide(Document wordDoc)
        {
            var pane = TaskPaneManager<DocumentMappingPanelHolder>.GetTaskPane(wordDoc);
            if (pane != null)
                pane.Visible = false;
        }
    }
}
