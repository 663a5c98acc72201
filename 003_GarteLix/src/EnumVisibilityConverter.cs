/*
 * Converter that shows an element only for chosen enum values. The parameter names one member or a
 * comma-separated list of members, and Convert returns Visible when the bound value equals any of
 * them and Collapsed otherwise. A missing parameter or an undefined value gives UnsetValue, and
 * converting back throws.
 */
using System;
using System.Windows;

namespace GarteLix
{
    public class EnumVisibilityConverter : System.Windows.Markup.MarkupExtension, System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            string check = parameter as string;
            if (check == null)
            {
                return DependencyProperty.UnsetValue;
            }

            if (!Enum.IsDefined(value.GetType(), value))
                return DependencyProperty.UnsetValue;

            if (check.Contains(","))
            {
                // Empty entries from doubled or trailing commas are dropped. For example, "A,,B"
                // checked against value B returns Visible at the second name.
                var array = check.Split(new string[] { "," }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var t in array)
                {
                    Object parameterValue =
                        Enum.Parse(value.GetType(), t) ?? new Object();
                    if (parameterValue.Equals(value))
                    {
                        return Visibility.Visible;
                    }
                }
                return Visibility.Collapsed;
            }
            else
            {
                Object parameterValue =
                    Enum.Parse(value.GetType(), check) ?? new Object();

                if (parameterValue.Equals(value))
                {
                    return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            throw (new Exception());
        }

        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            return new EnumVisibilityConverter();
        }
    }
}
