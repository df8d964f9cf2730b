using System;
using System.Globalization;
using Fentadex.Views;
using Xamarin.Forms;

namespace Fentadex.Converters
{
    /// <summary>
    /// Turns post markup (with "@[Name](type:id)" mentions) into formatted text; null stays null.
    /// </summary>
    public class MarkupToFormattedStringConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return value == null ? null : ViewHelpers.MarkupToFormattedText((string)value);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
