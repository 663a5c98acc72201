/*
 * Exports a saved Word report as three files in a date-named subfolder next to it: an XBRL
 * instance, a PDF, and a processed copy of the .docx. Export runs the steps in order: PDF
 * prerequisite check, save and hyperlink validation, target path calculation, XBRL export to a
 * temp file, PDF build from a cleaned copy of the document, and copying the temp files to their
 * targets. The two hashes are chained. The XBRL hash goes into the PDF's custom properties, and
 * the PDF hash is then appended to the XBRL as a trailing XML comment. Most steps that show a
 * dialog can end the export early without writing any target file.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Diagnostics;
using System.IO;
using System.IO.Packaging;
using System.Windows.Forms;
using System.Xml;
using System.Xml.Linq;

using NetOffice.WordApi.Enums;
using NetOffice.WordApi;
using NetOffice.OfficeApi.Enums;

using XBRLKernel;
using Log4cb;

using DocumentFormat.Common;
using DocumentFormat.OpenXml.Packaging;
using DocumentFormat.OpenXml.Wordprocessing;
using ExcelTools;
using BenMaster.Win_Office;
using DocumentFormat.OpenXml;

using IxlaLix.ReportSystem.Common;

using Application = NetOffice.WordApi.Application;
using Document = NetOffice.WordApi.Document;
using Hyperlink = NetOffice.WordApi.Hyperlink;
using Text = DocumentFormat.OpenXml.Wordprocessing.Text;

namespace IxlaLix.ReportSystem.WordAddinCommon {
  public class ExportPDFAndXbrl {
    /// <summary>
    /// Entry point for the export. A false result or a declined dialog at any stage returns at
    /// once. Target files are only written after every temp file has been produced.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    public static void Export(Document wordDoc, Type dataVerificationPaneType, string exportSign) {
      // When the check fails, the export stops after showing the prompt form modally.
      if (!PdfHotfixCheck.CheckPdfHotfix(wordDoc)) {
        PdfHotfixPrompt frm = new PdfHotfixPrompt();
        frm.ShowDialog();
        return;
      }

      bool hasInvalidHyperlinks;
      if (!ValidateDoc(wordDoc, out hasInvalidHyperlinks)) {
        return;
      }

      string targetWordFullPath, targetPdfFullPath, targetXbrlFullPath;
      // Returns false, with a warning already shown, if any target file is currently open. In that
      // case nothing further happens.
      if (GetExportFileNames(wordDoc, DateTime.Now, out targetWordFullPath, out targetPdfFullPath, out targetXbrlFullPath)) {
        // Only an existing PDF triggers the overwrite question. Existing XBRL and .docx targets
        // are overwritten without asking.
        if (File.Exists(targetPdfFullPath)) {
          if (MessageBox.Show(string.Format("文件【{0}】已存在，是否覆盖？", Path.GetFileName(targetPdfFullPath)), 
                              "覆盖提示", MessageBoxButtons.YesNo, MessageBoxIcon.Question) != DialogResult.Yes) {
            return;
          }
        }

        // Path.GetTempFileName creates an empty file for each path. The export steps below write
        // over these files.
        string tempXbrlFilePath = Path.GetTempFileName();
        string tempPdfFilePath = Path.GetTempFileName();
        string tempWordFilePath = Path.GetTempFileName();

        if (!ExportXbrl(wordDoc, dataVerificationPaneType, tempXbrlFilePath)) {
          return;
        }

        // The hash is taken before the PDF hash comment is appended. It therefore covers the XBRL
        // exactly as embedded in the PDF.
        string xbrlMd5 = Utilities.GetMD5HashFromFile(tempXbrlFilePath);

        if (!ExportPdf(wordDoc, tempPdfFilePath, tempWordFilePath, tempXbrlFilePath, xbrlMd5, exportSign, hasInvalidHyperlinks)) {
          return;
        }

        string pdfMd5 = Utilities.GetMD5HashFromFile(tempPdfFilePath);

        // The result is not checked. If appending fails, the XBRL is still copied, just without
        // the trailing comment.
        AppendPdfMd5ToXbrl(tempXbrlFilePath, pdfMd5);

        try {
          string folder = Path.GetDirectoryName(targetWordFullPath);
          if (!Directory.Exists(folder)) {
            Directory.CreateDirectory(folder);
          }

          // Repeats the open-file check because a target may have been opened during the dialogs
          // and conversion. The && chain stops at the first open file, so only that one is
          // reported and nothing is copied.
          if (IsFileFree(targetPdfFullPath) && IsFileFree(targetWordFullPath) && IsFileFree(targetXbrlFullPath)) {
            File.Copy(tempPdfFilePath, targetPdfFullPath, true);
            File.Copy(tempXbrlFilePath, targetXbrlFullPath, true);
            File.Copy(tempWordFilePath, targetWordFullPath, true);

            try {
              // Opening the output folder in the shell is a convenience. A failure here is only
              // logged.
              Process.Start(Path.GetDirectoryName(targetWordFullPath));
            } catch (Exception ex) {
              LogHelperLocator.LogHelper.LogErrMsg(ex);
            }
          }
        } catch (Exception ex) {
          LogHelperLocator.LogHelper.LogErrMsg(ex);
        } finally {
          TryDelFile(tempPdfFilePath);
          TryDelFile(tempWordFilePath);
          TryDelFile(tempXbrlFilePath);
        }
      }
    }

    /// <summary>
    /// Ensures the on-disk file is current, because later steps copy wordDoc.FullName from disk. A
    /// document whose FullName is empty or not a rooted path counts as never saved. Invalid
    /// hyperlinks do not block the export but set the flag that enables repair of the copy.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool ValidateDoc(Document wordDoc, out bool hasInvalidHyperlinks) {
      hasInvalidHyperlinks = false;

      if (string.IsNullOrEmpty(wordDoc.FullName) || !Path.IsPathRooted(wordDoc.FullName)) {
        if (MessageBox.Show("文档没保存过，是否要先保存文档再导出？", "保存提示", MessageBoxButtons.YesNo) != DialogResult.Yes) {
          return false;
        }
        wordDoc.Save();
      } else if (!wordDoc.Saved) {
        if (MessageBox.Show("文档有更新，是否需要先保存文档再导出？", "保存提示", MessageBoxButtons.YesNo) != DialogResult.Yes) {
          return false;
        }
        wordDoc.Save();
      }

      List<string> invalidHyperlinks = GetInvalidHyperlinks(wordDoc);
      if (invalidHyperlinks != null && invalidHyperlinks.Count > 0) {
        string links = string.Join(Environment.NewLine, invalidHyperlinks);
        // {0} is used twice, so the list of links is followed by a line break before the question.
        if (MessageBox.Show(string.Format("文档存在不合法的超链接，无法跳转。不合法的超链接为：{0}{0}是否继续导出？", links),
         "保存提示", MessageBoxButtons.YesNo, MessageBoxIcon.Warning) != DialogResult.Yes) {
          return false;
        }
        hasInvalidHyperlinks = true;
      }

      return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool GetExportFileNames(Document wordDoc, DateTime now,
                                           out string targetWordFullPath,
                                           out string targetPdfFullPath,
                                           out string targetXbrlFullPath) {
      targetWordFullPath = null;
      targetPdfFullPath = null;
      targetXbrlFullPath = null;

      string exportFileName = null;

      DocumentContext docContext = DocumentContext.GetContext(wordDoc);
      XbrlInfo xbrlInfo = new XbrlInfo(wordDoc);

      exportFileName = string.Format("{0}_{1}_{2}.{3}",
                                     xbrlInfo.ZhengQuanDaiMa,
                                     xbrlInfo.ReportCode,
                                     XbrlUtils.GetReportDate(wordDoc),
                                     "xbrl");
      
      string tempFolder = wordDoc.Path;
      targetXbrlFullPath = Path.Combine(tempFolder, now.ToString("yyyy-MM-dd"), exportFileName);

      string wordFileName = wordDoc.Name;
      string pdfFileName = Path.GetFileNameWithoutExtension(wordFileName) + ".pdf";
      targetWordFullPath = Path.Combine(tempFolder, now.ToString("yyyy-MM-dd"), wordFileName);
      targetPdfFullPath = Path.Combine(tempFolder, now.ToString("yyyy-MM-dd"), pdfFileName);
      
      // Each open file shows its own warning. Short-circuiting means later files are not checked
      // once one is open.
      if (IsFileFree(targetXbrlFullPath) &&
          IsFileFree(targetWordFullPath) &&
          IsFileFree(targetPdfFullPath)) {
        return true;
      } else {
        return false;
      }
    }

    /// <summary>
    /// A file that does not exist counts as free. Only an existing file that WinAPI reports as
    /// opened blocks the export.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool IsFileFree(string filePath) {
      if (File.Exists(filePath) && WinAPI.IsFileOpened(filePath)) {
        MessageBox.Show(string.Format("文件【{0}】已经被打开，请关闭该文件后方可导出文件。", filePath), "文件打开提示", 
                        MessageBoxButtons.OK, MessageBoxIcon.Warning);
        
        return false;
      }

      return true;
    }

    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool ExportXbrl(Document wordDoc, Type dataVerificationPaneType, string targetFilePath) {
      try {
        // The active Word window handle is passed as the owner for the validation result display.
        IntPtr mainHwnd = WordHelper.GetActiveWordHwnd(wordDoc.Application);

        XbrlInstance xbrl;
        ValidationResult result;
        XbrlValidationFunc.ExportAndValidate(wordDoc, out xbrl, out result);
        // Validation results are always shown, even when the data is perfect.
        XbrlValidationFunc.ShowValidationResult(wordDoc, xbrl, result, dataVerificationPaneType, mainHwnd, false);

        // An imperfect validation only asks the user. Choosing OK continues and exports the flawed
        // data.
        if (!result.IsPerfect && MessageBox.Show("数据校验有误，仍继续导出？", "导出确认", MessageBoxButtons.OKCancel) == DialogResult.Cancel) {
          return false;
        }

        //调整Xbrl上下文、allQueryTable等属性
        XbrlUtils.ProcessContextAndRef(xbrl, wordDoc);

        XmlDocument xmlDoc = xbrl.ToXml();
        XbrlUtils.AddCommentsToXbrlInstance(xmlDoc, wordDoc);

        // true makes the writer emit a UTF-8 byte order mark. The StreamWriter's false argument
        // overwrites the temp file rather than appending.
        UTF8Encoding encoding = new UTF8Encoding(true);
        using (StreamWriter sw = new StreamWriter(targetFilePath, false, encoding)) {
          xmlDoc.Save(sw);
        }

        return true;
      } catch (Exception ex) {
        LogHelperLocator.LogHelper.LogErrMsg(ex);
        MessageBox.Show(string.Format("导出XBRL文件失败：{0}", ex.Message));

        return false;
      }
    }

    /// <summary>
    /// Custom PDF keys listed here are written as PDF strings. Any other key, such as reportId,
    /// reportXbrlData or reportType, is stored as a custom value built from UTF-8 bytes.
    /// </summary>
    static string[] pdfKeys = new string[] {
      "reportPDFMd5",
      "reportUploadTime",
      "stockNo",
      "publishDate",
      "stockCode",
      "publicationDate"
    };

    /// <summary>
    /// Builds the PDF from a processed copy written to wordFilePath, not from the open document.
    /// The wait cursor is restored in finally. The document is saved afterwards whether or not
    /// conversion succeeded. Returns false after logging and a message if anything in the
    /// conversion throws.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool ExportPdf(Document wordDoc, string targetPdfFilePath, 
                                  string wordFilePath, 
                                  string xbrlFilePath, 
                                  string xbrlMd5,
                                  string exportSign, bool hasInvalidHyperlinks) {
      // Captured before the conversion so the deleted-paragraph display can be refreshed
      // afterwards when it was on.
      bool isShowDeletedPara = ShowDeletedParaFunc.IsShowingDeletedPara(wordDoc);

      bool success = false;

      using (NetOffice.WordApi.System sys = wordDoc.Application.System) {
        using (var timer = new ProcessTimer(LogHelperLocator.LogHelper, "导出PDF", 0)) {
          try {
            sys.Cursor = WdCursorType.wdCursorWait;

            // Also produces the .docx that Export later copies to the target folder.
            FillEmptyCCAndSaveCopy(exportSign, wordDoc, wordFilePath, hasInvalidHyperlinks);

            DocumentContext docContext = DocumentContext.GetContext(wordDoc);
            XbrlInfo xbrlInfo = new XbrlInfo(wordDoc);

            var properties = new Dictionary<string, string>();
            properties["reportKey"] = "<REPORT_KEY>";
            properties["reportId"] = docContext.ReportID;
            // reportPDFMd5 carries the XBRL file's hash here. The PDF's own hash only exists after
            // this PDF is written.
            properties["reportPDFMd5"] = xbrlMd5;
            properties["reportUploadTime"] = DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
            properties["stockNo"] = docContext.ReportConfig.Code;

            string publishDate = string.Empty;
            // A ReportYear outside 1901–2999 leaves publishDate empty, and empty values are
            // skipped when writing PDF properties. Code "1" gives Y-12-31 and code "2" gives
            // Y-06-30 for ReportYear Y. Any other code uses GongGaoRiQi.
            if (xbrlInfo.ReportYear > 1900 && xbrlInfo.ReportYear < 3000) {
              DateTime cur = new DateTime();

              if (docContext.ReportConfig.Code == "1") {
                //年报， 到年底
                cur = new DateTime(xbrlInfo.ReportYear, 12, 31);
              } else if (docContext.ReportConfig.Code == "2") {
                //半年报  到半年
                cur = new DateTime(xbrlInfo.ReportYear, 6, 30);
              } else {
                //公告日
                cur = xbrlInfo.GongGaoRiQi;
              }

              publishDate = cur.ToString("yyyy-MM-dd");
            }
            properties["publishDate"] = publishDate;

            //公告日期
            properties["stockCode"] = xbrlInfo.ZhengQuanDaiMa;
            // Unlike publishDate, this is formatted without any year range check.
            properties["publicationDate"] = xbrlInfo.GongGaoRiQi.ToString("yyyy-MM-dd");

            //xbrl内容
            properties["reportXbrlData"] = File.ReadAllText(xbrlFilePath, Encoding.UTF8);

            // 报告类型
            properties["reportType"] = docContext.ReportConfig.Code;

            ConvertToPDF(wordFilePath, targetPdfFilePath, properties);

            success = true;
          } catch (Exception ex) {
            LogHelperLocator.LogHelper.LogErrMsg(ex);
            success = false;
            MessageBox.Show("导出PDF发生错误。");
          } finally {
            sys.Cursor = WdCursorType.wdCursorNormal;
          }
        }
      }

      if (isShowDeletedPara) {
        ShowDeletedParaFunc.Update(wordDoc, true);
      }

      // Runs even when the conversion failed.
      wordDoc.Save();

      return success;
    }

    /// <summary>
    /// An address counts as invalid only when Uri.TryCreate rejects it even as a relative URI.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static List<string> GetInvalidHyperlinks(Document wordDoc) {
      List<string> invalidateHyperlinks = new List<string>();

      foreach (Hyperlink link in wordDoc.Hyperlinks) {
        string address = link.Address;
        Uri uri;
        bool isValid = Uri.TryCreate(address, UriKind.RelativeOrAbsolute, out uri);
        if (!isValid) {
          invalidateHyperlinks.Add(address);
        }
      }

      return invalidateHyperlinks;
    }

    /// <summary>
    /// Works only on the copy at tempFile, leaving the open document untouched. It detaches content
    /// controls from their data bindings. It replaces each visible placeholder's content with
    /// exportSign. Controls whose properties contain a hidden (Vanish) mark keep their placeholder.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void FillEmptyCCAndSaveCopy(string exportSign, Document wordDoc, string tempFile, bool hasInvalidHyperlinks) {
      //前处理以修复无效链接
      File.Copy(wordDoc.FullName, tempFile, true);

      if (hasInvalidHyperlinks) {
        var preProcessor = new PreOpenXmlProcessor();
        // Disposing the Package writes the processor's changes before the SDK reopens the same
        // file.
        using (Package package = Package.Open(tempFile)) {
          preProcessor.Process(package);
        }
      }

      //处理CC以避免白屏
      using (FileStream stream = new FileStream(tempFile, FileMode.Open, FileAccess.ReadWrite, FileShare.Read)) {
        using (WordprocessingDocument doc = WordprocessingDocument.Open(stream, true)) {
          //删除ExtendProperties，否则为报错：已损坏的 OPEN 格式文档
          RemoveTemplateInfo(doc);

          // ToList snapshots the elements so removing them does not disturb the live descendant
          // enumeration. Without bindings, controls keep their current text.
          foreach (DataBinding db in doc.MainDocumentPart.RootElement.Descendants<DataBinding>().ToList()) {
            db.Remove();
          }

          foreach (ShowingPlaceholder placeholder in doc.MainDocumentPart.RootElement.Descendants<ShowingPlaceholder>().ToList()) {
            // ShowingPlaceholder sits inside the control's properties, which sit inside the
            // content control, hence two Parent steps.
            SdtElement sdt = placeholder.Parent.Parent as SdtElement;

            //属性中含隐藏标记的，保留占位符
            SdtProperties sdtProperties = sdt.Elements<SdtProperties>().FirstOrDefault();
            // A Vanish element anywhere in the control's properties marks it as hidden, so its
            // placeholder is kept.
            bool isDispauditor =  !sdtProperties.Descendants<Vanish>().FirstOrDefault().IsNull();
            if (isDispauditor) {
              continue;
            }  

            placeholder.Remove();

            List<Text> texts = sdt.Descendants<Text>().ToList();
            if (texts.Count > 0) {
              //清空第一个文本的格式
              Text firstText = texts[0];

              // Removing the run's formatting makes the mark text use the paragraph's default
              // formatting.
              foreach (var item in firstText.Parent.Elements<RunProperties>()) {
                item.Remove();
              }

              //放置标记文字
              firstText.Text = exportSign;

              //删除其余内容
              for (int i = 1; i < texts.Count; i++) {
                // Removes each remaining text's whole run, so only the first run with exportSign
                // is left in the control.
                texts[i].Parent.Remove();
              }
            }
          }

          // The part must be saved before Close for the edits to reach the stream.
          doc.MainDocumentPart.Document.Save();
          doc.Close();
        }
      }
    }

    /// <summary>
    /// Strips every reference to an attached template: the Template extended property, the first
    /// attachedTemplate external relationship, and the AttachedTemplate setting. It expects the
    /// extended properties and settings parts to exist.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void RemoveTemplateInfo(WordprocessingDocument doc) {
      var template = doc.ExtendedFilePropertiesPart.Properties.Elements<DocumentFormat.OpenXml.ExtendedProperties.Template>().FirstOrDefault();
      if (!template.IsNull()) {
        template.Remove();
      }

      foreach (var item in doc.MainDocumentPart.DocumentSettingsPart.ExternalRelationships) {
        if (item.RelationshipType.EndsWith("attachedTemplate")) {
          doc.MainDocumentPart.DocumentSettingsPart.DeleteExternalRelationship(item);
          // Stops after the first deletion so the relationship collection is not enumerated
          // further after being modified.
          break;
        }
      }

      var attachedTemplate = doc.MainDocumentPart.DocumentSettingsPart.Settings.Elements<AttachedTemplate>().FirstOrDefault();
      if (!attachedTemplate.IsNull()) {
        attachedTemplate.Remove();
      }
    }

    /// <summary>
    /// Converts in a separate hidden Word instance with alerts off. Two add-ins, selected by
    /// ProgId, are disconnected while it runs. Only add-ins that were connected and successfully
    /// disconnected are reconnected in finally. Cleanup errors are swallowed so they cannot hide
    /// the conversion result.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void ConvertToPDF(string wordFile, string exportFile, IDictionary<string, string> customValues) {
      Application app = null;
      List<NetOffice.OfficeApi.COMAddIn> disableAddins = new List<NetOffice.OfficeApi.COMAddIn>();

      try {
        //先创建Word-Application
        app = new Application();
        app.Visible = false;
        app.DisplayAlerts = WdAlertLevel.wdAlertsNone;

        //禁用指定的加载项
        foreach (NetOffice.OfficeApi.COMAddIn item in app.COMAddIns) {
          if (item.ProgId != "<WPS_ADDIN_PROGID>" && item.ProgId != "<HEBTOOLS_ADDIN_PROGID>") {
            continue;
          }

          // Failing to disconnect an add-in is ignored, and it is then not recorded for
          // reconnection.
          try {
            if (item.Connect == true) {
              item.Connect = false;
              disableAddins.Add(item);
            }
          } catch {
          }
        }

        //再打开Word文档
        Document docOpened = null;
        // Opens with ConfirmConversions false and ReadOnly true. The fallback passes the same
        // values positionally, with the thirteenth argument (OpenAndRepair) set to true.
        try {
          //Microsoft.Office.Interop.Word 的 OpenNoRepairDialog 和 NetOffice.WordApi 的不兼容，且可以通过参数名进行可选参数传入
          docOpened = app.Documents.Open(wordFile, false, true);
        } catch {
          //一些机子上会抛出异常
          //Documents.Open(FileName, ConfirmConversions, ReadOnly, AddToRecentFiles, PasswordDocument, PasswordTemplate, 
          //Revert, WritePasswordDocument, WritePasswordTemplate, Format, Encoding, Visible, OpenAndRepair, DocumentDirection, 
          //NoEncodingDialog, XMLTransform)"未能加载类型“NetOffice.WordApi.Tools.Type”，通过它加载了类型“NetOffice.WordApi.Document”v4.0.2.3": 未能找到请求的程序集。
          //所以改用默认参数
          docOpened = app.Documents.Open(wordFile, false, true, Type.Missing, Type.Missing, Type.Missing, Type.Missing,
            Type.Missing, Type.Missing, Type.Missing, Type.Missing, Type.Missing, true);
        }        

        try {
          //执行转换
          CovertWordDocToPDF(docOpened, exportFile, customValues);
          return;
        } finally {
          //关闭Word文档
          docOpened.Close(false);
        }
      } finally {
        //关闭Word-Application
        if (app != null) {
          try {
            foreach (var item in disableAddins) {
              try {
                item.Connect = true;
              }
              catch {
              }
            }

            // Quit(false) exits the hidden instance without saving. Dispose then releases the
            // wrapper.
            app.Quit(false);
            app.Dispose();
          } catch {
          }
        }
      }
    }

    /// <summary>
    /// Throws if the target exists and is open; ExportPdf catches this. With custom values, Word
    /// exports to an intermediate temp PDF, PdfSharp adds the values, and the result is saved to
    /// the target. Otherwise Word exports straight to the target.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void CovertWordDocToPDF(Document wordDoc, string exportFilePath, 
                                           IDictionary<string, string> customValues) {
      if (File.Exists(exportFilePath) && WinAPI.IsFileOpened(exportFilePath)) {
        throw new Exception(string.Format("文件【{0}】已经被打开，请关闭该文件后方可导出文件。", exportFilePath));
      }

      using (var timer = new ProcessTimer(LogHelperLocator.LogHelper, "Convert To PDF", 0)) {
        if (customValues != null && customValues.Count > 0) {
          //在pdf中写入自定义信息
          //因为Word导出pdf时无法保存自定义信息，所以需要先导出为pdf，再设置自定义信息。
          string tempPath = Path.GetTempFileName();
          wordDoc.ExportAsFixedFormat(tempPath, WdExportFormat.wdExportFormatPDF);

          using (PdfSharp.Pdf.PdfDocument pdf = PdfSharp.Pdf.IO.PdfReader.Open(tempPath)) {
            foreach (var pair in customValues) {
              //不能添加空的值
              if (string.IsNullOrEmpty(pair.Value)) {
                continue;
              }

              //注意，key前面必须有斜杠   

              if (pdfKeys.Contains(pair.Key)) {
                // Keys become PDF names, so "stockCode" is stored as "/stockCode".
                pdf.CustomValues.Elements.SetString("/" + pair.Key, pair.Value);
              } else {
                pdf.CustomValues["/" + pair.Key] = new PdfSharp.Pdf.PdfCustomValue(Encoding.UTF8.GetBytes(pair.Value));
              }
            }

            pdf.Save(exportFilePath);
            return;
          } 
        } else {
          //不加入其他自定义信息
          wordDoc.ExportAsFixedFormat(exportFilePath, WdExportFormat.wdExportFormatPDF);
        }
      }
    }

    /// <summary>
    /// The comment is appended after the XBRL's root element, where an XML comment is still
    /// well-formed. Failure is logged and reported as false.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static bool AppendPdfMd5ToXbrl(string xbrlPath, string pdfMd5) {
      try {
        File.AppendAllText(xbrlPath, string.Format("<!-- reportPdfMd5:{0} -->", pdfMd5), Encoding.UTF8);
        return true;
      } catch (Exception ex) {
        LogHelperLocator.LogHelper.LogErrMsg(ex);
        return false;
      }
    }

    /// <summary>
    /// Ignores a null, empty or missing path. Exceptions from File.Delete are not caught here.
    /// </summary>
    [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
    private static void TryDelFile(string fileName) {
      if (string.IsNullOrEmpty(fileName))
        return;

      if (File.Exists(fileName))
        File.Delete(fileName);
    }
  }
}
