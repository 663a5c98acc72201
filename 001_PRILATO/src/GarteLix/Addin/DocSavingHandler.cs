/*
 * Takes over Word's Save As for documents that do not yet exist on disk, showing a .docx save
 * dialog prefilled with a name from the document's XBRL info and then cancelling Word's own save.
 * Register must run first: it captures the application, reads the Word version used to choose the
 * save call, and subscribes; Unregister reuses the captured application. IsSavingDoc is a shared
 * guard, so any before-save raised while it is set returns early. Documents already on disk, and
 * saves that do not request the Save As UI, pass through to Word unchanged.
 */
using PRILATO.Common;
using PRILATO.Common.Utils;
using PRILATO.Common.WordAddin;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;
using NetOffice.WordApi.GlobalHelperModules;
using System;
using System.Diagnostics.CodeAnalysis;
using System.IO;

namespace GarteLix.Addin
{
    public class DocSavingHandler
    {
        public static bool IsSavingDoc = false;
        private static int WordVersion;

        #region 接管保存函数
        
        //如果注册了DocSavingHandler.Register，则在其他地方应注销该事件，防止重复触发。
        //如果没有注册DocSavingHandler.Register，注意处理其他的保存操作
        private static Application wordApp;

        public static void Register()
        {
            wordApp = GlobalModule.Application;
            // Word reports versions like "14.0"; parsing with the invariant culture reads the dot
            // the same in every locale, and the cast truncates, so "14.0" gives 14.
            WordVersion = (int)double.Parse(wordApp.Version, System.Globalization.CultureInfo.InvariantCulture);
            wordApp.DocumentBeforeSaveEvent += Application_DocumentBeforeSaveEvent;
        }

        public static void Unregister()
        {
            wordApp.DocumentBeforeSaveEvent -= Application_DocumentBeforeSaveEvent;
        }

        private static void Application_DocumentBeforeSaveEvent(Document wordDoc, ref bool saveAsUI, ref bool cancel)
        {
            try
            {
                using (wordDoc)
                {
                    // Plain saves and re-entrant calls leave IsSavingDoc unchanged and let Word
                    // continue.
                    if (!saveAsUI || IsSavingDoc) return;

                    IsSavingDoc = true;
                    //当文档为新建文档时，接管保存并弹出另存为对话框保存结构化文件
                    if ((string.IsNullOrEmpty(wordDoc.Name) || string.IsNullOrEmpty(wordDoc.FullName))
                        || !File.Exists(wordDoc.FullName))
                    {
                        System.Windows.Forms.SaveFileDialog dlg = new System.Windows.Forms.SaveFileDialog();
                        dlg.AddExtension = true;
                        dlg.DefaultExt = ".docx";
                        dlg.OverwritePrompt = true;
                        dlg.CheckFileExists = false;
                        dlg.InitialDirectory = wordDoc.Path;
                        dlg.Filter = "XBRL中文报告文件(*.docx)|*.docx";

                        //从文档中获取名称和编号
                        string defaultName = GetDefaultDocName(wordDoc);
                        // When no default name is found, the dialog opens with an empty file name.
                        if (!string.IsNullOrEmpty(defaultName)) dlg.FileName = string.Format("{0}.docx", defaultName);

                        if (dlg.ShowDialog() == System.Windows.Forms.DialogResult.OK)
                        {
                            // Version 14 and later use SaveAs2; older versions use SaveAs with the
                            // default document format.
                            if (WordVersion >= 14)
                            {
                                wordDoc.SaveAs2(dlg.FileName);
                            }
                            else
                            {
                                wordDoc.SaveAs(dlg.FileName, WdSaveFormat.wdFormatDocumentDefault); 
                            }
                            
                        }

                        // Cancel is set whether or not the user confirmed, so Word's own dialog
                        // never follows; choosing Cancel saves nothing.
                        cancel = true;    //若为True则不发送文档。
                    }
                    // Reached for existing files too, where Word then shows its own Save As
                    // dialog.
                    IsSavingDoc = false;
                }
            }
            catch
            { IsSavingDoc = false; }
        }

        /// <summary>
        /// 如果保存文件时，没有对应的元数据，从元数据中获取“公告名称+公告编号”
        /// </summary>
        /// <param name="wordDoc"></param>
        public static string GetDefaultDocName(Document wordDoc)
        {
            // Any failure, such as missing document info, yields null, which leaves the dialog's
            // file name empty.
            try
            {
                DocumentInfo di = DocumentInfo.Get(wordDoc);

                //根据Mapping的DocumentInfo设置文件名
                XbrlInfo xbrlInfo = di.XbrlInfo;
                string gongGaoBianhao = xbrlInfo.GongGaoBianHao;
                string gongGaoMingcheng = xbrlInfo.GongGaoMingCheng;
                // Name "X" with number "001" gives "X（公告编号：001）"; with a blank number only "X" is
                // returned, and an absent name formats as an empty string.
                if (!string.IsNullOrWhiteSpace(gongGaoBianhao) && !string.IsNullOrWhiteSpace(gongGaoMingcheng))
                    return string.Format("{0}（公告编号：{1}）", gongGaoMingcheng, gongGaoBianhao);
                else
                    return string.Format("{0}", gongGaoMingcheng);
                
            }
            catch { return null; }
        }
        #endregion
    }
}
