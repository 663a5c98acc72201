/*
 * Maps a file extension string to an icon image from the Images folder in the AttachmentVerify
 * assembly's resources. The extension may carry a leading dot and is matched case-insensitively
 * against a fixed list, and extensions not on the list get a generic icon. Each call builds a new
 * BitmapImage, and the conversion only goes one way.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace PRILATO.Common.Wpf
{
    public class FileIconConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Each XAML use receives its own converter instance.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new FileIconConverter();
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return DependencyProperty.UnsetValue;
            // Non-string values and empty strings yield UnsetValue rather than an icon.
            string extensionName = value as string;
            if (string.IsNullOrEmpty(extensionName))
                return DependencyProperty.UnsetValue;
            // Only one leading dot is removed, so ".PDF" and "pdf" both match "pdf", while "..pdf"
            // becomes ".pdf" and gets the generic icon.
            if (extensionName.StartsWith(".")) extensionName = extensionName.Substring(1);
            // ToLower uses the casing rules of the current culture.
            string extensionNameLower = extensionName.ToLower();
            
            // The switch compares exact lowercase text, so a full filename such as "report.pdf" is
            // not reduced to its extension and gets the generic icon.
            switch (extensionNameLower)
            {
                case "bmp":
                    // Each path uses the "/assembly;component/" resource form. The format string
                    // has no placeholders, so string.Format returns the path unchanged.
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format("/AttachmentVerify;component/Images/bmp-icon.png", ""), UriKind.Relative));
                // csv files share the spreadsheet icon used for xls.
                case "csv":
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format("/AttachmentVerify;component/Images/xls-icon.png", ""), UriKind.Relative));
                case "doc":
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format("/AttachmentVerify;component/Images/doc-icon.png", ""), UriKind.Relative));
                // Each Office format has separate icons for its older and newer extension, for
                // example doc and docx.
                case "docx":
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format("/AttachmentVerify;component/Images/docx-icon.png", ""), UriKind.Relative));
                case "gif":
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format("/AttachmentVerify;component/Images/gif-icon.png", ""), UriKind.Relative));
                case "html":
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format("/AttachmentVerify;component/Images/html-icon.png", ""), UriKind.Relative));
                // jpeg and jpg map to different images, even though both name the same format.
                case "jpeg":
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format("/AttachmentVerify;component/Images/jpeg-icon.png", ""), UriKind.Relative));
                case "jpg":
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format("/AttachmentVerify;component/Images/jpg-icon.png", ""), UriKind.Relative));
                case "jsp":
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format("/AttachmentVerify;component/Images/jsp-icon.png", ""), UriKind.Relative));
                case "png":
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format("/AttachmentVerify;component/Images/png-icon.png", ""), UriKind.Relative));
                case "pdf":
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format("/AttachmentVerify;component/Images/pdf-icon.png", ""), UriKind.Relative));
                case "ppt":
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format("/AttachmentVerify;component/Images/ppt-icon.png", ""), UriKind.Relative));
                case "pptx":
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format("/AttachmentVerify;component/Images/pptx-icon.png", ""), UriKind.Relative));
                case "rar":
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format("/AttachmentVerify;component/Images/rar-icon.png", ""), UriKind.Relative));
                case "sfx":
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format("/AttachmentVerify;component/Images/sfx-icon.png", ""), UriKind.Relative));
                // Only the four-letter "tiff" is listed, so "tif" falls through to the generic
                // icon.
                case "tiff":
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format("/AttachmentVerify;component/Images/tiff-icon.png", ""), UriKind.Relative));
                case "txt":
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format("/AttachmentVerify;component/Images/txt-icon.png", ""), UriKind.Relative));
                case "xls":
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format("/AttachmentVerify;component/Images/xls-icon.png", ""), UriKind.Relative));
                case "xlsx":
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format("/AttachmentVerify;component/Images/xlsx-icon.png", ""), UriKind.Relative));
                case "zip":
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format("/AttachmentVerify;component/Images/zip-icon.png", ""), UriKind.Relative));
                // Any extension not listed above, including "htm", gets the generic file icon.
                default:
                    return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format("/AttachmentVerify;component/Images/other-file-icon.png", ""), UriKind.Relative));
            }
        }

        /// <summary>
        /// Converting an image back to an extension is not supported.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
