/*
 * Value converter that reads a byte count from the string form of any value and formats it with a
 * B, KB, MB, GB or TB suffix. Null or unparsable input gives UnsetValue, and converting back is
 * not supported.
 */
using System;
using System.Windows;


namespace GarteLix
{
    public class BytesSuffixConverter : System.Windows.Markup.MarkupExtension, System.Windows.Data.IValueConverter
    {
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            return new BytesSuffixConverter();
        }

        static string[] Suffix = { "B", "KB", "MB", "GB", "TB" };
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return DependencyProperty.UnsetValue;
            }
            float result;
            if (float.TryParse(value.ToString(), out result))
            {
                return this.formatBytes(result);
            }
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Divides by 1024 while the integer part of the quotient is positive, counting the steps.
        /// For example, 3145728 becomes 3072 and then 3, so count is 2 and the result is "3.00MB".
        /// Bytes and kilobytes are shown without decimals, so 500 gives "500B".
        /// </summary>
        private object formatBytes(float bytes)
        {
            int count = 0;
            double bytes2 = bytes;
            for (; (int)(bytes / 1024) > 0; bytes /= 1024)
            {
                bytes2 = bytes / 1024;
                count++;
            }
            if (count == 0 || count == 1)
                return String.Format("{0:0}{1}", bytes2, Suffix[count]);
            else
                return String.Format("{0:0.00}{1}", bytes2, Suffix[count]);
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
