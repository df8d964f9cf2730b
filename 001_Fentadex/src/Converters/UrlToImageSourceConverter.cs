/*
 * Turns a URL string bound in Xamarin.Forms into an image source for one-way display, passing null
 * through as null.
 */
using System;
using Xamarin.Forms;

namespace Fentadex.Converters
{
    public class UrlToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A non-string value makes this cast throw, while null passes through to the else
            // branch.
            var urlString = (String)value;

            if (urlString != null)
            {
                // A relative or malformed string makes the Uri constructor throw.
                return ImageSource.FromUri(new Uri(urlString));
            }
            else
            {
                return null;
            }
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // Binding back from an image to a URL is not supported.
            throw new NotImplementedException();
        }
    }
}
