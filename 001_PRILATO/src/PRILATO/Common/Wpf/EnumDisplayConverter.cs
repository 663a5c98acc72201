/*
 * Shows an enum member as the text of its DisplayAttribute and maps that text back to the member,
 * using reflection over the enum's fields. Convert falls back to the member name when no attribute
 * is present. Both directions return UnsetValue for input they cannot resolve.
 */
using System;
using System.Windows.Data;
using System.Windows.Markup;

namespace PRILATO.Common.Wpf
{
    public class EnumDisplayConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null) return System.Windows.DependencyProperty.UnsetValue;
            var type = value.GetType();
            // Only defined members pass this check, so non-enum values and undefined numbers such
            // as flag combinations yield UnsetValue.
            if (type.IsEnum && Enum.IsDefined(type, value))
            {
                var enumValue = value as Enum;
                //获取type类型中字段名称为value的FieldInfo（反射）
                var field = type.GetField(enumValue.ToString());
                //从FieldInfo中获取DisplayAttribute属性的实例
                var arr = field.GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.DisplayAttribute), true);
                // A member without a DisplayAttribute shows its own name.
                if (arr.Length==0)
                {
                    return value.ToString();
                }
                var displayAttribute = arr[0] as System.ComponentModel.DataAnnotations.DisplayAttribute;
                // Description is shown; an attribute that sets only Name shows its Name.
                return displayAttribute.Description ?? displayAttribute.Name ?? value.ToString();
            }
            else
            {
                return System.Windows.DependencyProperty.UnsetValue;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var stringValue = value as string;
            // Null or empty text, or a target type that is not an enum, yields UnsetValue.
            if (string.IsNullOrEmpty(stringValue)==false && targetType.IsEnum)
            {
                // GetFields returns the public fields, among them one static field per enum
                // member.
                var fieldInfos = targetType.GetFields();
                foreach (var item in fieldInfos)
                {
                    var att = (System.ComponentModel.DataAnnotations.DisplayAttribute[])(object)item.GetCustomAttributes(typeof(System.ComponentModel.DataAnnotations.DisplayAttribute), false);
                    if (att.Length != 0)
                    {
                        // Matching tries the attribute's Description and Name, then the field name,
                        // case-sensitively; the first matching field wins.
                        if (att[0].Description== stringValue || att[0].Name== stringValue)
                        {
                            // For a static field GetValue ignores its argument, so this returns
                            // the boxed member value.
                            return item.GetValue(item.Name);
                        }
                    }
                    if (item.Name== stringValue)
                    {
                        // A match on the field name also counts, even when the field carries an
                        // attribute whose text differs.
                        return item.GetValue(item.Name);
                    }
                }
                // Reached when no field matched the text.
                return System.Windows.DependencyProperty.UnsetValue;
            }
            else
                return System.Windows.DependencyProperty.UnsetValue;
        }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new EnumDisplayConverter();
        }
    }
}
