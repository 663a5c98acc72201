/*
 * Converter that shows enum values by their DisplayAttribute text and maps that text back to the
 * value. Convert uses the attribute's Description first, then its Name, then the member name, and
 * ConvertBack accepts any of those three strings. Null, non-enum or undefined values and unmatched
 * strings give UnsetValue.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Reflection;
using System.Windows;


namespace GarteLix
{
    public class EnumDisplayConverter : System.Windows.Markup.MarkupExtension, System.Windows.Data.IValueConverter
    {
        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
            {
                return DependencyProperty.UnsetValue;
            }

            Type compareType = value.GetType();
            // Enum.IsDefined rejects values that match no single member, such as combined flags,
            // so the GetField lookup below is made only for a defined value's member name.
            if (compareType.IsEnum && Enum.IsDefined(compareType, value))
            {
                Enum item = value as Enum;
                // Get the specific enum-value-field 
                FieldInfo field = compareType.GetField(item.ToString());
                // Get the Display attribute from this enum-value 
                object[] attribs = field.GetCustomAttributes(
                    typeof(DisplayAttribute), true);

                if (attribs.Length == 0)
                {
                    return value.ToString();
                }
                DisplayAttribute desc = attribs[0] as DisplayAttribute;
                return desc.Description ?? desc.Name ?? value.ToString();
            }

            return DependencyProperty.UnsetValue;
        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            string valuenames = value as string;
            if (!string.IsNullOrEmpty(valuenames) && targetType.IsEnum)
            {
                // Fields are checked in the order reflection returns them, and the first one whose
                // attribute text or name matches is the one returned.
                FieldInfo[] fields = targetType.GetFields();
                foreach (FieldInfo fieldinfo in fields)
                {
                    DisplayAttribute[] attribs = (DisplayAttribute[])fieldinfo.GetCustomAttributes(typeof(DisplayAttribute), false);
                    if (attribs.Length > 0 && (attribs[0].Description == valuenames || attribs[0].Name == valuenames))
                    {
                        // Enum members are static fields, so the argument passed to GetValue is
                        // ignored and the member's value is returned.
                        return fieldinfo.GetValue(fieldinfo.Name);
                    }

                    if (fieldinfo.Name == valuenames)
                    {
                        return fieldinfo.GetValue(fieldinfo.Name);
                    }
                }
                return DependencyProperty.UnsetValue;
            }
            else
                return DependencyProperty.UnsetValue;
        }

        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            return new EnumDisplayConverter();
        }
    }
}
