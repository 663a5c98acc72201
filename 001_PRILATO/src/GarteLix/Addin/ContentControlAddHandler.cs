/*
 * Deletes content controls as soon as they are added to a report document. RegisterEvent attaches
 * the after-add handler to the active document if it is a report, then hooks new-document and
 * open-document events so each later document also gets the handler, whose report check happens
 * when a control is added. The static TurnOff flag is shared by every attached handler and
 * silences them all at once. UnregisterEvent only removes the application-level hooks and sets
 * TurnOff, so handlers already on documents stay attached but return early.
 */
using static PRILATO.Common.Utils.Logger;
using PRILATO.Common.WordAddin;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using PRILATO.Common.XbrlMapping;
using System;
using System.Diagnostics.CodeAnalysis;

namespace GarteLix.Addin
{
    /// <summary>
    /// 禁止在报告文档中添加内容控件
    /// </summary>
    internal class ContentControlAddHandler
    {
        /// <summary>
        /// Read by Doc_ContentControlAfterAddEvent on every add; true means added controls are
        /// kept. RegisterEvent clears it, UnregisterEvent sets it, and
        /// TurnOffContentControlAddFobidden changes it for a scope.
        /// </summary>
        public static bool TurnOff = false;

        
        /// <summary>
        /// Set only in RegisterEvent, so UnregisterEvent must not run before RegisterEvent.
        /// </summary>
        private static Application wordApp;

        public static void RegisterEvent()
        {
            LogHelper.LogDebugMsg("ContentControlAddHandler.RegisterEvent");

            wordApp = WordAddinBase.Instance.Application;

            Document doc = WordHelper.TryGetActiveWordDocument(wordApp);
            if (doc != null)
            {
                DocumentInfo di = DocumentInfo.Get(doc);
                if (di.IsReport)
                {
                    // Only this already-open document is filtered by IsReport at attach time;
                    // documents reached through AttachDocEvents are filtered later, inside the
                    // handler.
                    doc.ContentControlAfterAddEvent += Doc_ContentControlAfterAddEvent;
                }
                doc.Dispose(false);
            }

            wordApp.NewDocumentEvent += Application_NewDocumentEvent;
            wordApp.DocumentOpenEvent += Application_DocumentOpenEvent;

            // Re-enables deletion in case an earlier UnregisterEvent left TurnOff set.
            TurnOff = false;
        }

        public static void UnregisterEvent()
        {
            LogHelper.LogDebugMsg("ContentControlAddHandler.UnregisterEvent");

            wordApp.DocumentOpenEvent -= Application_DocumentOpenEvent;
            wordApp.NewDocumentEvent -= Application_NewDocumentEvent;

            TurnOff = true;
        }

        static void Application_NewDocumentEvent(Document doc)
        {
            AttachDocEvents(doc);
        }

        static void Application_DocumentOpenEvent(Document doc)
        {
            AttachDocEvents(doc);
        }

        private static void AttachDocEvents(Document doc)
        {
            LogHelper.LogDebugMsg("ContentControlAddHandler.AttachDocEvents");

            doc.ContentControlAfterAddEvent += Doc_ContentControlAfterAddEvent;
            doc.Dispose(false);
        }

        #region Content Control Add监听
        private static void Doc_ContentControlAfterAddEvent(ContentControl newContentControl, bool inUndoRedo)
        {
            //UndoRedo中不处理内容控件添加事件
            if (inUndoRedo || TurnOff) return;

            try
            {
                using (Range range = newContentControl.Range)
                {
                    DocumentInfo di = DocumentInfo.Get(range.Document);
                    if (di.IsReport)
                        newContentControl.Delete();
                }
            }
            catch { }
        }
        #endregion
    }

    /// <summary>
    /// Scope guard used as using(new ...): it saves the current flag and restores it on dispose, so
    /// nested scopes unwind correctly. With TurnOff false, outer saves false and sets true, inner
    /// saves true, inner restores true, outer restores false.
    /// </summary>
    internal class TurnOffContentControlAddFobidden : IDisposable
    {
        private bool oriStatus;

        public TurnOffContentControlAddFobidden()
        {
            oriStatus = ContentControlAddHandler.TurnOff;
            ContentControlAddHandler.TurnOff = true;
        }

        public void Dispose()
        {
            ContentControlAddHandler.TurnOff = oriStatus;
        }
    }
}
