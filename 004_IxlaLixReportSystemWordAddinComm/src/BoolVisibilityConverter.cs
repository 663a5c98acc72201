/*
 * Converts a bool to a WPF Visibility for bindings and back again, and also works as a XAML markup
 * extension so it can be written inline. True becomes Visible. False, or any value that is not a
 * bool, becomes Hidden, or Collapsed when the converter parameter is the string "Collapsed".
 * Converting back gives true only for Visible.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;
using System.Globalization;

namespace IxlaLix.ReportSystem.WordAddinCommon
{
    [ValueConversion(typeof(bool), typeof(Visibility))]
    public class BoolVisibilityConverter : MarkupExtension, IValueConverter
    {
        public object Parameter { get; set; }
        public Type TargetType { get; set; }
        public Type FromType { get; set; }

        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            // Each markup use yields a fresh converter, with FromType and TargetType defaulting to
            // bool and Visibility when they are left unset in XAML.
            return new BoolVisibilityConverter()
            {
                FromType = this.FromType ?? typeof(bool),
                TargetType = this.TargetType ?? typeof(Visibility),
                Parameter = this.Parameter
            };
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // Hidden is the fallback unless the parameter equals Visibility.Collapsed.ToString(),
            // the exact text "Collapsed". Example: false with parameter "Collapsed" gives
            // Collapsed, false with no parameter gives Hidden, and a null value also gets the
            // fallback.
            Visibility retVal = Visibility.Hidden;
            if (parameter != null && parameter is string && (parameter as string) == Visibility.Collapsed.ToString())
            {
                retVal = Visibility.Collapsed;
            }

            if (value is bool)
            {
                if ((bool)value)
                {
                    retVal = Visibility.Visible;
                }
                else if ((bool)value == false)
                {
                    return retVal;
                }
            }

            return retVal;
        }
        [System.Runtime.CompilerServices.MethodImpl(System.Runtime.CompilerServices.MethodImplOptions.NoInlining)]
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Hidden and Collapsed map to false and Visible maps to true; a value that is not a
            // Visibility also yields false.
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
    }
}
