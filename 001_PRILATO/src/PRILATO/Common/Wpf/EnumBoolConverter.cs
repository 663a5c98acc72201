/*
 * Binds an enum value to a bool, one member per control. Convert is true when the value equals the
 * member named by the converter parameter, and ConvertBack writes that member back. Both
 * directions return UnsetValue when the parameter is not a string.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace PRILATO.Common.Wpf
{
    public class EnumBoolConverter : MarkupExtension, IValueConverter
    {
        public object Parameter { get; set; }
        public Type TargetType { get; set; }
        public Type FromType { get; set; }
        /// <summary>
        /// Copies the three properties onto the new instance, with FromType defaulting to Enum and
        /// TargetType to bool.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            EnumBoolConverter TSource = new EnumBoolConverter();
            TSource.FromType = this.FromType ?? typeof(Enum);
            TSource.TargetType = this.TargetType ?? typeof(bool);
            TSource.Parameter = this.Parameter;
            return TSource;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string parameterString = parameter as string;
            if (parameterString == null)
                return DependencyProperty.UnsetValue;

            // Enum.IsDefined throws for a value whose type is not an enum. An undefined numeric
            // value, such as a flags combination, yields UnsetValue.
            if (value == null || Enum.IsDefined(value.GetType(), value) == false)
                return DependencyProperty.UnsetValue;

            // The parameter is parsed against the value's own type, so it must name one of that
            // enum's members or Enum.Parse throws.
            object parameterValue = Enum.Parse(value.GetType(), parameterString);

            return parameterValue.Equals(value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string parameterString = parameter as string;
            if (parameterString == null)
                return DependencyProperty.UnsetValue;

            // An unchecked button leaves the source alone; a checked one parses the member named by
            // the parameter against targetType.
            if (value is bool && (bool)value == false)
                return Binding.DoNothing;

            // targetType must be the enum type of the source property for this parse to succeed.
            return Enum.Parse(targetType, parameterString);
        }
    }
}
