/*
 * Returns false when the bound value is null or an empty IList or ICollection, and true otherwise.
 * The conversion only goes one way.
 */
using System;
using System.Collections;
using System.Windows;
using System.Windows.Data;
using System.Windows.Markup;

namespace PRILATO.Common.Wpf
{
    public class NullOrEmptyBooleanConverter : MarkupExtension, IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Null is false. Any value that is neither a list nor a collection is true, including
            // an empty string and zero.
            if (value == null) return false;
            // IList is checked before ICollection; both branches test Count, so the order does not
            // change the outcome.
            if (value is System.Collections.IList)
            {
                if ((value as System.Collections.IList).Count == 0) return false;
                else return true;
            }
            else if (value is System.Collections.ICollection)
            {
                if ((value as System.Collections.ICollection).Count == 0) return false;
                else return true;
            }
            else return true;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
        public override object ProvideValue(IServiceProvider serviceProvider)
        {
            return new NullOrEmptyBooleanConverter();
        }
    }
}
