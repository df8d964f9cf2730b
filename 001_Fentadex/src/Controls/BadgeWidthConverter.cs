/*
 * Widens a badge as its text grows, starting from a base width fixed at construction.
 */
using System;

using Xamarin.Forms;

namespace Fentadex.Controls
{
    public class BadgeWidthConverter : IValueConverter
    {
        const double widthRatio = 33 / 100.0;
        readonly double baseWidth;

        public BadgeWidthConverter(double baseWidth)
        {
            this.baseWidth = baseWidth;
        }

        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            string badgeValue = value as string;
            // Each character past the first adds a third of the base width: with base 20 and
            // "123", 20 * (1 + 0.33 * 2) gives 33.2, while null or one-character text keeps 20.
            return badgeValue != null && 1 < badgeValue.Length ? baseWidth * (1.0 + widthRatio * (badgeValue.Length - 1)) : baseWidth;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
