/*
 * Turns a bool binding source into a Visibility and back, and works as a XAML markup extension
 * that hands each use a fresh converter. True gives Visible. False or a non-bool value gives
 * Hidden, or Collapsed when the converter parameter is the string "!".
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace PRILATO.Common.Wpf
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolVisibilityConverter : MarkupExtension, IValueConverter
    {
        public object Parameter { get; set; }
        public Type TargetType { get; set; }
        public Type FromType { get; set; }
        /// <summary>
        /// Copies the three properties onto the new instance, with FromType defaulting to bool and
        /// TargetType to Visibility when unset.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            BoolVisibilityConverter TSource  = new BoolVisibilityConverter();
            TSource.FromType = this.FromType ?? typeof(bool);
            TSource.TargetType = this.TargetType ?? typeof(Visibility);
            TSource.Parameter = this.Parameter;
            return TSource;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility result = Visibility.Hidden;
            // Example: false with parameter "!" gives Collapsed, while false with no parameter
            // gives Hidden.
            if (parameter != null && parameter is string && (parameter as string) == "!")
                result = Visibility.Collapsed;

            if (value is bool)
            {
                if ((bool)value)
                    result = Visibility.Visible;
                else if (!(bool)value)
                    return result;
            }
            return result;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Hidden and Collapsed both map to false and Visible maps to true; any input that is
            // not a Visibility also gives false.
            if (value is Visibility)
            {
                if ((Visibility)value == Visibility.Hidden || (Visibility)value == Visibility.Collapsed)
                    return false;
                else
                    return true;
            }
            else
                return false;
        }
    }
}
