/*
 * Replaces Word's Save As dialog with the add-in's own dialog for documents that have never been
 * saved, so the file name can be pre-filled from the report. Register stores the Word version and
 * application proxy and hooks DocumentBeforeSave, and Unregister disposes that proxy. The static
 * IsSavingDoc flag is shared state that is set while the handler runs.
 */
using GalaSoft.MvvmLight.Messaging;
using NetOffice.OfficeApi;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using System;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Windows;
using XBRLKernel;
using Application = NetOffice.WordApi.Application;
using Document = NetOffice.WordApi.Document;
using Range = NetOffice.WordApi.Range;
using XBRLKernel.Common;
using Variables = NetOffice.WordApi.Variables;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    public class DocSavingDefaultNameFunc
    {
        public static bool IsSavingDoc;
        /// <summary>
        /// Whole-number major version parsed from Application.Version. For example, "14.0" becomes
        /// 14.
        /// </summary>
        private static int WordVersion;


        private static Application wordApp;

        /// <summary>
        /// 在“保存文件”功能时，为尚未保存过的文档提供默认文件名。
        /// </summary>
        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("ReSharper", "IntroduceOptionalParameters.Local")]
        public static void Register(WordAddinBase addin)
        {
            WordVersion = (int)double.Parse(addin.MyApplication.Version, System.Globalization.CultureInfo.InvariantCulture);
            wordApp = addin.MyApplication.Application;
            wordApp.DocumentBeforeSaveEvent += Application_DocumentBeforeSaveEvent;
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        public static void Unregister()
        {
            // Skips the call when Register never ran or the proxy is already disposed or being
            // disposed.
            if (wordApp != null && !wordApp.IsDisposed && !wordApp.IsCurrentlyDisposing)
            {
                wordApp.Dispose(true);
            }
        }

        [MethodImpl(MethodImplOptions.NoInlining)]
        [SuppressMessage("ReSharper", "RedundantAssignment")]
        private static void Application_DocumentBeforeSaveEvent(Document Doc, ref bool SaveAsUI, ref bool Cancel)
        {
            // The event's document proxy is disposed when the handler returns.
            using (Doc)
            {
                // Acts only when Word is about to show its Save As dialog. IsSavingDoc makes any
                // nested save event raised during this handler return at once.
                if (!SaveAsUI || IsSavingDoc) return;
                IsSavingDoc = true;
                //检测目标文档是否已经保存过至少一次，如果没有保存，则提供默认文件名。
                if (string.IsNullOrEmpty(Doc.Name) || Doc.Name.StartsWith("文档")) //文档尚且未保存过
                {
                    var dialog = new System.Windows.Forms.SaveFileDialog
                    {
                        AddExtension = true,
                        DefaultExt = ".docx",
                        OverwritePrompt = true,
                        CheckFileExists = false,
                        InitialDirectory = Doc.Path,
                        Filter = "Word文档(*.docx)|*.docx"
                    };
                    var defaultDocName = XbrlUtils.GetDefaultDocName(Doc);
                    if (!string.IsNullOrEmpty(defaultDocName))
                    {
                        dialog.FileName = string.Format(Strings.DocSavingDefaultNameFunc_Application_DocumentBeforeSaveEvent_, defaultDocName);
                    }
                    if (dialog.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                    {
                        // Version 14 is Word 2010, the first version to offer SaveAs2, so older
                        // versions fall back to SaveAs with the default format.
                        if (WordVersion >= 14)
                        {
                            Doc.SaveAs2(dialog.FileName);
                        }
                        else
                        {
                            Doc.SaveAs(dialog.FileName, WdSaveFormat.wdFormatDocumentDefault);
                        }
                    }
                    // Cancels Word's own dialog whether the user confirmed or dismissed this one,
                    // so Word's dialog never appears for such documents.
                    Cancel = true;
                }

                IsSavingDoc = false;
            }
        }
    }
}
