using System;
using System.Globalization;
using Xamarin.Forms;

namespace Fentadex.Converters
{
    /// <summary>
    /// A link's image is shown only when it has an address: any non-empty string gives true.
    /// </summary>
    public class NewsPostLinkSourceToVisibilityConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return !string.IsNullOrEmpty(value as string);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
