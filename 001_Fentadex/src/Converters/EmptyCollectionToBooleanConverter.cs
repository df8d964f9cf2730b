/*
 * Converts a bound collection to true when it holds no items and to false otherwise, for one-way
 * bindings only.
 */
using System;
using System.Collections;
using System.Globalization;
using Xamarin.Forms;

namespace Fentadex.Converters
{
    public class EmptyCollectionToBooleanConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The value must implement ICollection; null or any other type throws here.
            var collection = (ICollection)value;
            return 0 == collection.Count;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
