/*
 * Collapses an element when its bound value is null or an empty IList or ICollection, and shows it
 * otherwise. The conversion only goes one way.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace PRILATO.Common.Wpf
{
    public class NullOrEmptyVisibilityConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A value that is neither a list nor a collection is Visible, so an empty string or
            // zero still shows the element.
            if (value == null) return Visibility.Collapsed;
            // IList extends ICollection, so checking IList first changes nothing; both branches
            // read Count.
            if (value is System.Collections.IList)
            {
                if ((value as System.Collections.IList).Count == 0) return Visibility.Collapsed;
                else return Visibility.Visible;
            }
            else if (value is System.Collections.ICollection)
            {
                if ((value as System.Collections.ICollection).Count == 0) return Visibility.Collapsed;
                else return Visibility.Visible;
            }
            else return Visibility.Visible;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new NullOrEmptyVisibilityConverter();
        }
    }
}
