/*
 * Turns a badge text into a visibility flag for binding: any non-empty string gives true, while
 * null, empty or non-string values give false.
 */
using System;

using Xamarin.Forms;

namespace Fentadex.Controls
{
    public class BadgeVisibleValueConverter : IValueConverter
    {
        public BadgeVisibleValueConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var badgeValue = value as string;
            return (!string.IsNullOrEmpty(badgeValue));
        }

        /// <summary>
        /// Only works one way; binding back throws.
        /// </summary>
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
