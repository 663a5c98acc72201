/*
 * Inverts a Visibility binding value: Collapsed and Hidden become Visible, Visible becomes
 * Collapsed, and null or non-Visibility input gives Collapsed. It works as a markup extension that
 * hands each use a fresh instance.
 */
using System;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace PRILATO.Common.Wpf
{
    public class OppositeVisibilityValueConverter : MarkupExtension, IValueConverter
    {
        public object Parameter { get; set; }
        public Type TargetType { get; set; }
        public Type FromType { get; set; }
        /// <summary>
        /// Copies the three properties onto the new instance, with both FromType and TargetType
        /// defaulting to bool.
        /// </summary>
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            OppositeVisibilityValueConverter TSource = new OppositeVisibilityValueConverter();
            TSource.FromType = this.FromType ?? typeof(bool);
            TSource.TargetType = this.TargetType ?? typeof(bool);
            TSource.Parameter = this.Parameter;
            return TSource;
        }
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            Visibility returnValue = Visibility.Collapsed;
            if (value != null && value is Visibility)
            {
                if ((Visibility)value == Visibility.Collapsed)
                {
                    returnValue = Visibility.Visible;
                }
                else if ((Visibility)value == Visibility.Visible)
                {
                    returnValue = Visibility.Collapsed;
                }
                else if ((Visibility)value == Visibility.Hidden)
                {
                    // Hidden counts as not shown, so it also turns into Visible.
                    returnValue = Visibility.Visible;
                }
                else
                {
                    // Reached only by a Visibility cast from a number outside the three named
                    // members.
                    returnValue = Visibility.Collapsed;
                }
            }
            return returnValue;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // The value is passed back unchanged, not inverted.
            return value;
        }
    }
}
