/*
 * Shows the service agreement. Once the window loads, it reads licenseagreement.rtf from the
 * application base directory into the rich text box, or logs an error if the file is absent.
 * LoadFile chooses the load format from the file extension.
 */
using System;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Shapes;
using System.IO;
namespace GarteLix
{
    /// <summary>
    /// ServiceAgreement.xaml 的交互逻辑
    /// </summary>
    public partial class ServiceAgreement : ExtWindow
    {
        public ServiceAgreement()
        {
            InitializeComponent();
            this.Loaded +=new RoutedEventHandler(ServiceAgreement_Loaded);
        }

        private void ServiceAgreement_Loaded(object sender, RoutedEventArgs e)
        {
            // The path is resolved against the application base directory rather than the working
            // directory, so launching from another folder still finds the file.
            string path = System.IO.Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "licenseagreement.rtf");
            if (File.Exists(path))
            {
                LoadFile(path, this.rtbx_Agreement as RichTextBox);
            }
            else
            {
                // A missing file is only logged, and the window stays open without loading any
                // agreement text.
                App.LogHelper.LogErrMsg("服务协议文件不存在:{0}",path);
            }
           
        }
        /// <summary>
        /// 加载富文本（.rtf,.xaml文件）
        /// </summary>
        /// <param name="fileName">文件的路径</param>
        /// <param name="richTextBox">富文本实例</param>
        static void LoadFile(string fileName, RichTextBox richTextBox)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                throw new ArgumentNullException();
            }
            if (!File.Exists(fileName))
            {
                throw new FileNotFoundException();
            }
            using (FileStream fs = File.OpenRead(fileName))
            {
                // The range spans the whole document, so Load replaces the existing content
                // instead of inserting into it.
                TextRange textRange = new TextRange(richTextBox.Document.ContentStart, richTextBox.Document.ContentEnd);
                string dataFormat = DataFormats.Text;
                string fileExtension = System.IO.Path.GetExtension(fileName);
                // The comparison ignores case, so ".RTF" loads as Rtf, and any other extension,
                // such as ".txt", loads as plain text.
                if (String.Compare(fileExtension, ".xaml", true) == 0)
                {
                    dataFormat = DataFormats.Xaml;
                }
                else if (String.Compare(fileExtension, ".rtf", true) == 0)
                {
                    dataFormat = DataFormats.Rtf;
                }
                textRange.Load(fs, dataFormat);
            }
        }

        private void Btn_Close_Click(object sender, RoutedEventArgs e)
        {
            this.Close();
        }
    }
}
