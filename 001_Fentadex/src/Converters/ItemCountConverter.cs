/*
 * Formats an integer count followed by a singular or plural word; the converter is one-way.
 */
using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fentadex.Converters
{
    public class ItemCountConverter : IValueConverter
    {
        private readonly string singular;
        private readonly string plural;

        public ItemCountConverter(string singular, string plural)
        {
            this.singular = singular;
            this.plural = plural;
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // A value that is not a boxed int throws here, and a null value throws as well.
            var count = (int) value;

            // Only exactly 1 takes the singular, so with "like"/"likes" 0 gives "0 likes" and 2
            // gives "2 likes".
            var label = count == 1 ? singular : plural;

            return string.Format(culture, "{0} {1}", count, label);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
