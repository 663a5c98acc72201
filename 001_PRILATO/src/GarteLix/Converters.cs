/*
 * WPF value converters, each also a markup extension, that turn a bound value into a size string,
 * a bool, a Visibility or a bitmap. Each ProvideValue returns a new instance, so each XAML use
 * gets its own converter. Format patterns, suffixes, separators and keys all come from D.e8Z2cyNK3
 * by numeric key. Most Convert paths return DependencyProperty.UnsetValue for null or unusable
 * input so the binding falls back. Only EnumBoolConverter and OppositeVisibilityValueConverter
 * implement ConvertBack; the other converters throw.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using D = e5d1OZESgxkHKTAiuF.eqqrt5LE3cVaS2s6Kr;

namespace GarteLix
{
    public class BytesSuffixConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Indexed by how many times formatBytes divided by 1024, so valid indexes run from 0 to 4.
        /// </summary>
        private static string[] Suffix = { D.e8Z2cyNK3(5494), D.e8Z2cyNK3(5500), D.e8Z2cyNK3(5508), D.e8Z2cyNK3(5516), D.e8Z2cyNK3(5524) };
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new BytesSuffixConverter();
        }

        /// <summary>
        /// The value's ToString() is parsed, so numeric values and numeric strings both work.
        /// float.TryParse here uses the current culture, not the culture argument. Unparseable text
        /// gives UnsetValue.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return DependencyProperty.UnsetValue;

            var valueDouble = 0f;
            if (float.TryParse(value.ToString(), out valueDouble))
            {
                return formatBytes(valueDouble);
            }
            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// Divides by 1024 while the integer part of bytes/1024 stays positive, and keeps the last
        /// quotient in dblext. For 1536: 1536/1024 = 1.5, so dblext = 1.5 and i = 1, then 1.5/1024
        /// truncates to 0 and the loop stops. For 3145728: dblext becomes 3072, then 3, with i = 2.
        /// Values below 1024, and negative values, skip the loop with i = 0 and dblext = bytes.
        /// </summary>
        private object formatBytes(float bytes)
        {
            int i;
            double dblext = bytes;
            for (i = 0; (int)(bytes / 1024) > 0; i++, bytes /= 1024.0f)
                dblext = bytes / 1024.0;
            // Indexes 0 and 1 use one format pattern; 2 and above use the other.
            if (i == 0 || i == 1)
                return string.Format(D.e8Z2cyNK3(5444), dblext, Suffix[i]);
            return string.Format(D.e8Z2cyNK3(5466), dblext, Suffix[i]);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    /// <summary>
    /// ProvideValue copies the three properties into the new instance and fills null types with
    /// defaults, but Convert and ConvertBack read only the binding's own parameter argument, not
    /// these properties.
    /// </summary>
    public class EnumBoolConverter : MarkupExtension, IValueConverter
    {

        public object Parameter { get; set; }

        public Type TargetType { get; set; }

        public Type FromType { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var converter = new EnumBoolConverter();
            converter.FromType = FromType ?? typeof(Enum);
            converter.TargetType = TargetType ?? typeof(bool);
            converter.Parameter = Parameter;
            return converter;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var enumeration = parameter as string;
            if (enumeration == null) return DependencyProperty.UnsetValue;
            // value's runtime type drives both checks. A null value, and values that are not
            // defined members, such as combined flags, give UnsetValue.
            if (value == null || !Enum.IsDefined(value.GetType(), value)) return DependencyProperty.UnsetValue;
            // Enum.Parse resolves the parameter against value's own enum type, case-sensitively,
            // and throws if the name is not a member of that type.
            var parameterValue = Enum.Parse(value.GetType(), enumeration) ?? new object();
            // Boxed enum Equals compares both type and underlying value, so the result is a boxed
            // bool.
            return parameterValue.Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var enumeration = parameter as string;
            if (enumeration == null)
            {
                return DependencyProperty.UnsetValue;
            }
            // The parameter's member is returned unless the incoming value is false.
            if (value is bool && !(bool)value) return Binding.DoNothing;
            // targetType is the binding source's type and must be an enum type containing the
            // parameter's name, or Enum.Parse throws.
            return Enum.Parse(targetType, enumeration);
        }
    }

    /// <summary>
    /// The parameter holds one member name or several names joined by the separator at key 5532.
    /// The result is Visible when value equals any of them, and Collapsed otherwise.
    /// </summary>
    public class EnumVisibilityConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var enumeration = parameter as string;
            if (enumeration == null) return DependencyProperty.UnsetValue;
            if (value == null || !Enum.IsDefined(value.GetType(), value)) return DependencyProperty.UnsetValue;
            if (enumeration.Contains(D.e8Z2cyNK3(5532)))
            {
                // RemoveEmptyEntries drops empty pieces left by doubled or trailing separators. A
                // piece that names no member makes Enum.Parse throw.
                var enumList = enumeration.Split(new string[] { D.e8Z2cyNK3(5532) }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var e in enumList)
                {
                    var parameterValue = Enum.Parse(value.GetType(), e) ?? new object();
                    if (parameterValue.Equals(value))
                        return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
            // Single-name path, with the same comparison as in EnumBoolConverter.
            var pValue = Enum.Parse(value.GetType(), enumeration) ?? new object();
            if (pValue.Equals(value))
                return Visibility.Visible;
            return Visibility.Collapsed;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // One-way converter; any write back through the binding throws.
            throw new Exception();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new EnumVisibilityConverter();
        }
    }

    public class FileIconConverter : MarkupExtension, IValueConverter
    {

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new FileIconConverter();
        }

        /// <summary>
        /// A leading prefix is stripped, the rest is lowercased, and it is matched against a fixed
        /// set of keys. Each matched key maps to a bitmap URI built from the pattern at key 5634.
        /// Some keys share one image, and unmatched keys get the fallback image. Each call creates
        /// a new BitmapImage.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return DependencyProperty.UnsetValue;
            var fileType = value as string;
            if (string.IsNullOrEmpty(fileType)) return DependencyProperty.UnsetValue;
            // When the value starts with this prefix, exactly one leading character is removed.
            if (fileType.StartsWith(D.e8Z2cyNK3(4972)))
                fileType = fileType.Substring(1);
            var key = fileType.ToLower();
            // ToLower uses the current culture, so matching is case-insensitive only as far as
            // that culture's casing rules go.
            if (key == D.e8Z2cyNK3(5538))
                return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format(D.e8Z2cyNK3(5634), D.e8Z2cyNK3(5716))));
            if (key == D.e8Z2cyNK3(5548))
                return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format(D.e8Z2cyNK3(5634), D.e8Z2cyNK3(5754))));
            if (key == D.e8Z2cyNK3(5558))
                return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format(D.e8Z2cyNK3(5634), D.e8Z2cyNK3(5754))));
            if (key == D.e8Z2cyNK3(5570))
                return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format(D.e8Z2cyNK3(5634), D.e8Z2cyNK3(5794))));
            if (key == D.e8Z2cyNK3(5580))
                return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format(D.e8Z2cyNK3(5634), D.e8Z2cyNK3(5794))));
            if (key == D.e8Z2cyNK3(5592))
                return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format(D.e8Z2cyNK3(5634), D.e8Z2cyNK3(5836))));
            if (key == D.e8Z2cyNK3(5602))
                return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format(D.e8Z2cyNK3(5634), D.e8Z2cyNK3(5836))));
            if (key == D.e8Z2cyNK3(5614))
                return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format(D.e8Z2cyNK3(5634), D.e8Z2cyNK3(5874))));
            if (key == D.e8Z2cyNK3(5624))
                return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format(D.e8Z2cyNK3(5634), D.e8Z2cyNK3(5912))));
            // Fallback for any file type not matched above.
            return new System.Windows.Media.Imaging.BitmapImage(new Uri(string.Format(D.e8Z2cyNK3(5634), D.e8Z2cyNK3(5950))));
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class NullOrEmptyVisibilityConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// Null and empty collections collapse; every other value, including an empty string, is
        /// Visible, since a string is neither IList nor ICollection.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return Visibility.Collapsed;
            if (value is System.Collections.IList)
            {
                if ((value as System.Collections.IList).Count == 0)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }
            else if (value is System.Collections.ICollection)
            {
                if ((value as System.Collections.ICollection).Count == 0)
                    return Visibility.Collapsed;
                return Visibility.Visible;
            }

            return Visibility.Visible;

        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new NullOrEmptyVisibilityConverter();
        }
    }

    /// <summary>
    /// Its properties are copied by ProvideValue, as in EnumBoolConverter, but Convert does not
    /// read them.
    /// </summary>
    public class OppositeVisibilityValueConverter : MarkupExtension, IValueConverter
    {

        public object Parameter { get; set; }

        public Type TargetType { get; set; }

        public Type FromType { get; set; }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            var converter = new OppositeVisibilityValueConverter();
            converter.FromType = FromType ?? typeof(bool);
            converter.TargetType = TargetType ?? typeof(bool);
            converter.Parameter = Parameter;
            return converter;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Collapsed is the default, so null and any value that is not a Visibility collapse.
            // Collapsed and Hidden both map to Visible, and Visible maps to Collapsed.
            var oppositeVisibility = Visibility.Collapsed;
            if (value != null && value is Visibility)
            {
                if ((Visibility)value == Visibility.Collapsed)
                {
                    oppositeVisibility = Visibility.Visible;
                }
                else if ((Visibility)value == Visibility.Visible)
                {
                    oppositeVisibility = Visibility.Collapsed;
                }
                else if ((Visibility)value == Visibility.Hidden)
                {
                    oppositeVisibility = Visibility.Visible;
                }
                else
                {
                    oppositeVisibility = Visibility.Collapsed;
                }
            }
            return oppositeVisibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Returns the value unchanged, without inverting it back.
            return value;
        }
    }
}
