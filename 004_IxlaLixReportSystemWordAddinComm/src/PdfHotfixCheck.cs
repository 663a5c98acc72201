using System.IO;
using System.Windows;
using System.Windows.Controls;
using NetOffice.WordApi;
using NetOffice.WordApi.Enums;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    /// <summary>
    /// Word 2016 ("16.0") without its PDF update cannot export PDF: a trial export tells. Other
    /// versions pass.
    /// </summary>
    public static class PdfHotfixCheck
    {
        public static bool CheckPdfHotfix(Document wordDoc)
        {
            // Exact match: any other version string passes without a trial export.
            if (wordDoc.Application.Version != "16.0")
            {
                return true;
            }
            // Creates an empty file that the export writes over; it is removed in finally whatever
            // happens.
            string tempPath = Path.GetTempFileName();
            try
            {
                wordDoc.ExportAsFixedFormat(tempPath, WdExportFormat.wdExportFormatPDF);
                return true;
            }
            catch
            {
                return false;
            }
            finally
            {
                // A failed delete is ignored so that it cannot replace the result.
                try { File.Delete(tempPath); } catch { }
            }
        }
    }

    /// <summary>Tells the user that Word needs its PDF update before a PDF can be exported.</summary>
    public class PdfHotfixPrompt : System.Windows.Window
    {
        /// <summary>
        /// Built in code; Enter presses OK, which only closes the window.
        /// </summary>
        public PdfHotfixPrompt()
        {
            Title = "提示";
            Width = 360;
            SizeToContent = SizeToContent.Height;
            WindowStartupLocation = WindowStartupLocation.CenterScreen;
            ResizeMode = ResizeMode.NoResize;
            var ok = new Button { Content = "确定", Width = 80, Margin = new Thickness(0, 12, 0, 0), HorizontalAlignment = HorizontalAlignment.Right, IsDefault = true };
            ok.Click += (s, e) => Close();
            var panel = new StackPanel { Margin = new Thickness(16) };
            panel.Children.Add(new TextBlock
            {
                Text = "当前Word无法导出PDF，请先安装Word的PDF导出更新补丁，再重新导出。",
                TextWrapping = TextWrapping.Wrap
            });
            panel.Children.Add(ok);
            Content = panel;
        }
    }
}
