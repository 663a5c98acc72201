/*
 * Shows an element only when an enum value equals one of the member names in the converter
 * parameter, separated by "|", and collapses it otherwise. Each name is parsed against the value's
 * type with Enum.Parse. The conversion only goes one way.
 */
using System;
using System.Globalization;
using System.Linq;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace PRILATO.Common.Wpf
{
    public class EnumVisibilityConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null) return System.Windows.DependencyProperty.UnsetValue;
            string pStr = parameter as string;
            if (pStr == null) return System.Windows.DependencyProperty.UnsetValue;

            string valStr = value.ToString();
            //如果没有定义多条件
            if (valStr.Contains('|') == false)
            {
                if (Enum.IsDefined(value.GetType(), value) == false)
                    return System.Windows.DependencyProperty.UnsetValue;
            }
            if (pStr.Contains("|"))
            {
                // Empty pieces are dropped, so "A||B" checks A and B. The first match returns
                // Visible: for example, value B with "A|B" fails on A and succeeds on B.
                string[] strs = pStr.Split(new string[] { "|" }, StringSplitOptions.RemoveEmptyEntries);
                foreach (var item in strs)
                {
                    // Each name must be a member of the value's enum, or Enum.Parse throws.
                    object tempValue = Enum.Parse(value.GetType(), item);
                    if (tempValue == null) tempValue = new object();
                    if (tempValue.Equals(value))
                        return Visibility.Visible;
                }
                return Visibility.Collapsed;
            }
            else
            {
                // A single name with no '|' is compared directly against the value.
                object parameterValue = Enum.Parse(value.GetType(), pStr);
                if (parameterValue == null) parameterValue = new object();
                if (parameterValue.Equals(value))
                    return Visibility.Visible;
                else
                    return Visibility.Collapsed;

            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new Exception();
        }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new EnumVisibilityConverter();
        }
    }
}
