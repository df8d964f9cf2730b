/*
 * Formats a numeric percentage bound in Xamarin.Forms as a whole-number string such as "43%";
 * conversion works in one direction only.
 */
using System;
using System.Globalization;

using Xamarin.Forms;

namespace Fentadex.Converters
{
    public class PercentCompleteToStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (null == value)
            {
                return "0%";
            }

            // The unboxing requires a boxed double, and Math.Round rounds halves to even, so 42.6
            // gives "43%" and 2.5 gives "2%".
            double number = (double)value;
            number = Math.Round(number);

            return string.Format(culture, "{0}%", (int)number);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
