/*
 * Markup extension and value converter that turns a boolean into a Visibility. True gives Visible,
 * while false or a non-boolean gives Hidden, or Collapsed when the converter parameter is the
 * string "Collapsed". Converting back maps Visible to true and every other value to false.
 */
using System;
using System.Windows;

namespace GarteLix
{
    [System.Windows.Data.ValueConversion(typeof(Boolean), typeof(Visibility))]
    public class BoolVisibilityConverter : System.Windows.Markup.MarkupExtension, System.Windows.Data.IValueConverter
    {
        private object _Parameter = null;
        private Type _TargetType = null;
        private Type _FromType = null;

        /// <summary>
        /// Each use in markup gets a new converter, with FromType and TargetType falling back to
        /// bool and Visibility when they are not set.
        /// </summary>
        public override object ProvideValue(System.IServiceProvider serviceProvider)
        {
            BoolVisibilityConverter converter = new BoolVisibilityConverter();
            converter.FromType = FromType ?? typeof(Boolean);
            converter.TargetType = TargetType ?? typeof(Visibility);
            converter.Parameter = Parameter;
            return converter;
        }

        public object Parameter { set { _Parameter = value; } get { return _Parameter; } }
        public Type TargetType { set { _TargetType = value; } get { return _TargetType; } }
        public Type FromType { set { _FromType = value; } get { return _FromType; } }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility visibility = Visibility.Hidden;    //初始隐藏
            // The parameter only chooses which hidden state to use; it never overrides a true
            // value.
            if (parameter != null && parameter is string && (parameter as string) == "Collapsed")
                visibility = Visibility.Collapsed;

            if (value is bool)
            {
                if ((bool)value == true)
                    visibility = Visibility.Visible;
                else if ((bool)value == false)
                    return visibility;
            }
            return visibility;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Input that is not a Visibility also gives false.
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
