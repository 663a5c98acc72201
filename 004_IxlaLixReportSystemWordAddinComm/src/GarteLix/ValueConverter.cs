/*
 * WPF value converters that are also markup extensions, so XAML can use them inline; each
 * ProvideValue hands back a new instance for that use. They turn bools, enum names, byte counts,
 * file extensions, collections and visibilities into Visibility, bool, size text or icon images.
 * Several return DependencyProperty.UnsetValue when the input or parameter is missing or of the
 * wrong kind, which makes the binding use its fallback. Most ConvertBack methods throw, so those
 * converters work only on one-way bindings.
 */
using System;
using System.Collections;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Windows.Data;
using System.Windows.Media.Imaging;
using System.Windows.Markup;

namespace GarteLix
{
    /// <summary>
    /// 根据布尔值，转换为对应的 Visibility 值
    /// </summary>
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolVisibilityConverter : MarkupExtension, IValueConverter
    {
        public object Parameter { get; set; }
        public Type TargetType { get; set; }
        public Type FromType { get; set; }

        /// <summary>
        /// Copies Parameter and fills FromType and TargetType with defaults, but Convert and
        /// ConvertBack read only their own arguments and never these properties.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new BoolVisibilityConverter()
            {
                FromType = this.FromType != null ? this.FromType : typeof(bool),
                TargetType = this.TargetType != null ? this.TargetType : typeof(Visibility),
                Parameter = this.Parameter
            };
        }

        #region IValueConverter 成员

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Hidden is the result for false or a non-bool value; the exact, case-sensitive string
            // "Collapsed" as parameter changes that result to Collapsed. For example, false with
            // "Collapsed" gives Collapsed, while true gives Visible whatever the parameter.
            Visibility vis = Visibility.Hidden;
            if (parameter != null && parameter is string && (parameter as string) == "Collapsed")
            {
                vis = Visibility.Collapsed;
            }

            if (value is bool)
            {
                if ((bool)value == true)
                {
                    vis = Visibility.Visible;
                }
                else if ((bool)value == false)
                {
                    return vis;
                }
            }

            return vis;
        }

        /// <summary>
        /// Hidden and Collapsed both map back to false and Visible to true; anything that is not a
        /// Visibility also gives false.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value is Visibility)
            {
                if ((Visibility)value == Visibility.Hidden || (Visibility)value == Visibility.Collapsed)
                {
                    return false;
                }
                else
                {
                    return true;
                }
            }

            return false;
        }

        #endregion
    }

    /// <summary>
    /// 返回文件带后缀的输出
    /// 例如,32字节、60.5KB、102.5MB
    /// </summary>
    public class BytesSuffixConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// The index is the number of times the value was divided by 1024, so entry 0 is the byte
        /// label and entry 4 is TB; indexes 0 to 4 cover values below 1024^5 bytes.
        /// </summary>
        static string[] Suffix = new string[] { " 字节", " KB", " MB", " GB", " TB" };

        #region Overrides

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new BytesSuffixConverter();
        }

        #endregion

        #region IValueConverter Members

        /// <summary>
        /// 返回文件带后缀的输出
        /// 例如,32字节、60.5KB、102.5MB
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return DependencyProperty.UnsetValue;
            }

            float bytes;

            // The value's text is parsed as a float with the current culture's number format, so
            // numbers, numeric strings and anything whose ToString reads as a number are accepted;
            // other text gives UnsetValue.
            if (Single.TryParse(value.ToString(), out bytes))
                return formatBytes(bytes);

            return DependencyProperty.UnsetValue;
        }

        /// <summary>
        /// 返回文件带后缀的输出
        /// 例如,32字节、60.5KB、102.5MB
        /// </summary>
        private object formatBytes(float bytes)
        {
            // dblSByte starts as the raw count, so a value below 1024 skips the loop and prints
            // unscaled, for example 500 prints as 500 with the byte label.
            int i = 0;
            double dblSByte = bytes;

            // Divides by 1024 while the quotient's integer part is at least 1. For 1536: 1536/1024
            // is 1, so dblSByte becomes 1.5 and i becomes 1; then 1.5/1024 truncates to 0 and the
            // loop stops, giving 1.5 KB. A negative count never enters the loop, so it stays in
            // bytes.
            for (i = 0; (int)(bytes / 1024) > 0; bytes /= 1024, i++)
                dblSByte = bytes / 1024.0;

            // Bytes and KB keep at most one decimal and MB and above keep two, for example 1.5 KB
            // and 102.46 MB.
            if (i == 0 || i == 1)
                return String.Format("{0:0.#}{1}", dblSByte, Suffix[i]);
            else
                return String.Format("{0:0.##}{1}", dblSByte, Suffix[i]);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// 检查一个枚举与参数是否相等，用于切换显示，用于 RadioButton 等用户交互.
    /// </summary>
    /// <remarks>
    ///  <RadioButton IsChecked="{Binding Path=Direction, Converter={local:EnumBoolConverter}, ConverterParameter={x:Static ScrollDirection.Backward}}" Width="20">< / RadioButton>
    /// 
    /// </remarks>
    public class EnumBoolConverter : MarkupExtension, IValueConverter
    {
        public object Parameter { get; set; }
        public Type TargetType { get; set; }
        public Type FromType { get; set; }


        /// <summary>
        /// FromType defaults to Enum and TargetType to bool; like the other converters, these
        /// properties are not read when converting.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new EnumBoolConverter()
            {
                FromType = this.FromType != null ? this.FromType : typeof(Enum),
                TargetType = this.TargetType != null ? this.TargetType : typeof(bool),
                Parameter = this.Parameter
            };
        }

        #region IValueConverter 成员

        /// <summary>
        /// The parameter must be a string naming an enum member, and the value must be a defined
        /// member of its enum, so a combination of flags that is not itself declared gives
        /// UnsetValue. Enum.Parse matches names case-sensitively and throws when the name is not a
        /// member of the value's enum. For example, value Backward with parameter "Backward" gives
        /// true, and Forward gives false.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // 这种检查明显是最基本的
            if (!(parameter is string)) return DependencyProperty.UnsetValue;
            // 检查枚举的有效性
            if (value == null || !Enum.IsDefined(value.GetType(), value)) return DependencyProperty.UnsetValue;

            // 比较
            return (Enum.Parse(value.GetType(), (parameter as string)) ?? new object()).Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(parameter is string)) return DependencyProperty.UnsetValue;
            // An unchecked RadioButton returns Binding.DoNothing, so only the button that becomes
            // checked writes to the source. Its parameter is parsed into targetType, the source
            // property's enum type.
            if (value is bool && !(bool)value) return Binding.DoNothing;
            // 直接解析返回
            return Enum.Parse(targetType, (string)parameter);
        }

        #endregion
    }

    /// <summary>
    /// 根据枚举类型返回对应的 Visibility 值
    /// </summary>
    public class EnumVisibilityConverter : MarkupExtension, IValueConverter
    {
        /// <summary>
        /// The checks match EnumBoolConverter, but the result is Visible or Collapsed instead of a
        /// bool.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (!(parameter is string)) return DependencyProperty.UnsetValue;
            // 检查枚举的有效性
            if (value == null || !Enum.IsDefined(value.GetType(), value)) return DependencyProperty.UnsetValue;

            // The literal text "Or" is the separator, so "LeftOrRight" shows the element when the
            // value is Left or Right and hides it otherwise. Because the split happens wherever
            // those two letters appear, a member name that contains "Or" is also split.
            if ((parameter as string).Contains("Or"))
            {
                foreach (var p in (parameter as string).Split(new string[] { "Or" }, StringSplitOptions.RemoveEmptyEntries))
                {
                    // 比较
                    if ((Enum.Parse(value.GetType(), p) ?? new object()).Equals(value))
                    {
                        return Visibility.Visible;
                    }
                }

                return Visibility.Collapsed;
            }
            else
            {
                // 比较
                if ((Enum.Parse(value.GetType(), (parameter as string)) ?? new object()).Equals(value))
                {
                    return Visibility.Visible;
                }

                return Visibility.Collapsed;
            }
        }

        /// <summary>
        /// Always throws, so this converter can only be used on one-way bindings.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new Exception();
        }

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new EnumVisibilityConverter();
        }
    }

    /// <summary>
    /// 根据文件类型返回对应的图标
    /// </summary>
    public class FileIconConverter : MarkupExtension, IValueConverter
    {
        #region Overrides

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new FileIconConverter();
        }

        #endregion

        #region IValueConverter Members

        /// <summary>
        /// A non-string or empty value gives UnsetValue. Otherwise a leading dot is removed and the
        /// name is lower-cased, so ".DOCX" becomes "docx" and maps to the Word icon. xls and xlsx
        /// map to the Excel icon and every other extension maps to the generic file icon.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return DependencyProperty.UnsetValue;
            }

            string fileExtention = value as string;
            if (string.IsNullOrEmpty(fileExtention))
            {
                return DependencyProperty.UnsetValue;
            }

            if (fileExtention.StartsWith("."))
            {
                fileExtention = fileExtention.Substring(1);
            }

            switch (fileExtention.ToLower())
            {
                case "doc":
                case "docx":
                    // The pack URI is built from the executing assembly's name, so the icons must
                    // be resources compiled into the assembly that holds this converter. A new
                    // BitmapImage is created on each call.
                    return new BitmapImage(new Uri(String.Format("pack://application:,,,/{0};component/Resources/Icon/word.png", Assembly.GetExecutingAssembly().GetName().Name)));
                case "xls":
                case "xlsx":
                    return new BitmapImage(new Uri(String.Format("pack://application:,,,/{0};component/Resources/Icon/excel.png", Assembly.GetExecutingAssembly().GetName().Name)));
                default:
                    return new BitmapImage(new Uri(String.Format("pack://application:,,,/{0};component/Resources/Icon/file.png", Assembly.GetExecutingAssembly().GetName().Name)));
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }

    /// <summary>
    /// 数据源为null或者空返回<see cref="Visibility.Collapsed"/>，否则返回<see cref="Visibility.Visible"/>
    /// </summary>
    public class NullOrEmptyVisibilityConverter : MarkupExtension, IValueConverter
    {
        #region IValueConverter Members

        /// <summary>
        /// Null, or an IList or ICollection with no items, gives Collapsed; every other value gives
        /// Visible. A string is not an ICollection, so an empty string shows, and so does an empty
        /// type that implements only the generic ICollection&lt;T&gt;, such as HashSet&lt;T&gt;.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return Visibility.Collapsed;
            }

            if (value is IList)
            {
                if ((value as IList).Count == 0)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }

            // The non-generic IList extends ICollection, so this branch covers only collections
            // that are not lists, such as a Hashtable.
            if (value is ICollection)
            {
                if ((value as ICollection).Count == 0)
                {
                    return Visibility.Collapsed;
                }
                else
                {
                    return Visibility.Visible;
                }
            }

            return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion

        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new NullOrEmptyVisibilityConverter();
        }
    }

    /// <summary>
    /// 与指定的Visibility相反的Visibility
    /// </summary>
    /// <remarks>增加系统Visible 和 Hidden之间的转换</remarks>
    public class OppositeVisibilityValueConverter : MarkupExtension, IValueConverter
    {
        public object Parameter { get; set; }
        public Type TargetType { get; set; }
        public Type FromType { get; set; }

        /// <summary>
        /// FromType and TargetType default to bool here, but Convert reads only its arguments, so
        /// they have no effect on the result.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new OppositeVisibilityValueConverter()
            {
                FromType = this.FromType != null ? this.FromType : typeof(bool),
                TargetType = this.TargetType != null ? this.TargetType : typeof(bool),
                Parameter = this.Parameter
            };
        }

        #region IValueConverter 成员

        /// <summary>
        /// Collapsed and Hidden both become Visible and Visible becomes Collapsed; null or a
        /// non-Visibility value stays at the Collapsed default.
        /// </summary>
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility vis = Visibility.Collapsed;

            if (value != null && value is Visibility)
            {
                if ((Visibility)value == Visibility.Collapsed)
                {
                    vis = Visibility.Visible;
                }
                else if ((Visibility)value == Visibility.Visible)
                {
                    vis = Visibility.Collapsed;
                }
                else if ((Visibility)value == Visibility.Hidden)
                {
                    vis = Visibility.Visible;
                }
                else
                {
                    vis = Visibility.Collapsed;
                }
            }

            return vis;

        }

        /// <summary>
        /// The value is passed back unchanged rather than inverted, so a two-way binding writes the
        /// target's visibility to the source as it is.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            return value;
        }

        #endregion
    }
}
