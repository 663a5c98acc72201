/*
 * Formats a byte count as text with a B, KB, MB, GB or TB suffix for display; the conversion only
 * goes one way.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace PRILATO.Common.Wpf
{
    public class BytesSuffixConverter : MarkupExtension, IValueConverter
    {
        private static string[] Suffix = { "B", "KB", "MB", "GB", "TB" };
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new BytesSuffixConverter();
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return DependencyProperty.UnsetValue;
            float size;
            // The value is parsed from its ToString text using the current culture, and text that
            // does not parse yields UnsetValue.
            if (float.TryParse(value.ToString(), out size))
            {
                return formatBytes(size);
            }
            else
                return DependencyProperty.UnsetValue;
        }
        private object formatBytes(float bytes)
        {
            int i = 0;
            double dblBytes = bytes;
            // Each pass divides by 1024 while the integer part of the quotient is at least 1, so i
            // counts steps up the Suffix table. For example, 3,000,000 becomes 2929.69 after one
            // pass and 2.86 after two, giving "2.86MB".
            for (i = 0; (int)(bytes / 1024) > 0; i++, bytes /= 1024)
                dblBytes = bytes / 1024.0;
            // B and KB show whole numbers, so 500 gives "500B"; MB and above show two decimals.
            if (i == 0 || i == 1)
                return string.Format("{0:0}{1}", dblBytes, Suffix[i]);
            else
                return string.Format("{0:0.00}{1}", dblBytes, Suffix[i]);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
