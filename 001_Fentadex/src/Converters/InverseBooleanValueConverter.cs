using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fentadex.Converters
{
    /// <summary>
    /// True becomes false and false becomes true, both ways.
    /// </summary>
    public class InverseBooleanValueConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !(bool)value;
        }
    }
}
