/*
 * Formats a badge count as culture-aware text for display, and returns null when the count is zero
 * so no badge text shows.
 */
using System;

using Xamarin.Forms;

namespace Fentadex.Converters
{
    public class BadgeCountToStringConverter : IValueConverter
    {
        public BadgeCountToStringConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            if (value == null)
                return null;
            // A non-null value that is not a boxed int throws InvalidCastException here.
            int badgeCount = ((int)value);
            return badgeCount != 0 ? badgeCount.ToString(culture) : null;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
