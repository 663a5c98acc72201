/*
 * Turns off hidden-text display and the show-all formatting marks for Word's active document when
 * the add-in registers, and for each document opened or created after that. Register keeps the
 * application in a static field, applies SetView to the current document if there is one, then
 * subscribes SetView to the open and new-document events.
 */
namespace IxlaLix.ReportSystem.WordAddinCommon
{
    using NetOffice.WordApi;
    using System;

    public class ChangeViewSettingFunc
    {
        /// <summary>
        /// Shared by all callers. Each Register call overwrites it with that add-in's application.
        /// </summary>
        private static NetOffice.WordApi.Application wordApp;

        public static void Register(WordAddinBase addin)
        {
            wordApp = addin.MyApplication.Application;
            NetOffice.WordApi.Document activeDoc = WordHelper.TryGetActiveWordDocument(wordApp);
            if (activeDoc != null)
            {
                SetView(activeDoc);
            }
            // Each call to Register adds one more subscription to both events.
            wordApp.DocumentOpenEvent += new Application_DocumentOpenEventHandler(ChangeViewSettingFunc.SetView);
            wordApp.NewDocumentEvent += new Application_NewDocumentEventHandler(ChangeViewSettingFunc.SetView);
        }

        private static void SetView(NetOffice.WordApi.Document doc)
        {
            if (doc != null)
            {
                // Each setting has its own try block, so if one fails it is logged and the other
                // is still applied.
                try
                {
                    doc.ActiveWindow.View.ShowHiddenText = false;
                }
                catch (Exception exception)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(exception, "隐藏文字显示设置失败", new object[0]);
                }
                try
                {
                    doc.ActiveWindow.View.ShowAll = false;
                }
                catch (Exception exception2)
                {
                    LogHelperLocator.LogHelper.LogErrMsg(exception2, "显示段落标记设置失败", new object[0]);
                }
            }
        }
    }
}
