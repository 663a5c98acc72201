/*
 * Converter for binding an enum property to a boolean. Convert returns true when the value equals
 * the enum member named by the converter parameter, and ConvertBack turns true back into that
 * member. A missing parameter, or a null or undefined enum value, gives UnsetValue.
 */
using System;
using System.Windows;

namespace GarteLix
{
    public class EnumBoolConverter : System.Windows.Markup.MarkupExtension, System.Windows.Data.IValueConverter
    {
        private object _Parameter = null;
        private Type _TargetType = null;
        private Type _FromType = null;

        /// <summary>
        /// Each use in markup gets a new converter, with FromType and TargetType falling back to
        /// Enum and bool when they are not set.
        /// </summary>
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            EnumBoolConverter converter = new EnumBoolConverter();
            converter.FromType = FromType ?? typeof(Enum);
            converter.TargetType = TargetType ?? typeof(Boolean);
            converter.Parameter = Parameter;
            return converter;
        }
        public object Parameter { set { _Parameter = value; } get { return _Parameter; } }
        public Type TargetType { set { _TargetType = value; } get { return _TargetType; } }
        public Type FromType { set { _FromType = value; } get { return _FromType; } }


        public object Convert(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            string check = parameter as string;
            if (check == null)
            {
                return DependencyProperty.UnsetValue;
            }

            if (value == null || !Enum.IsDefined(value.GetType(), value))
                return DependencyProperty.UnsetValue;

            // The parameter is parsed as a member name of the value's own enum type, so Enum.Parse
            // throws if that type has no such name.
            Object parameterValue =
                Enum.Parse(value.GetType(), check) ?? new Object();

            return (parameterValue.Equals(value));

        }

        public object ConvertBack(object value, Type targetType,
            object parameter, System.Globalization.CultureInfo culture)
        {
            string check = parameter as string; ;
            if (check == null)
            {
                return DependencyProperty.UnsetValue;
            }

            // A false value leaves the source untouched through Binding.DoNothing, so only a true
            // value writes the named member back. That member is parsed against the binding's
            // target type.
            if (value is bool && !(bool)value)
                return System.Windows.Data.Binding.DoNothing;

            return Enum.Parse(targetType, check);
        }
    }
}
