/*
 * Turns a MediaFile into an ImageSource for image bindings; null yields null, and converting back
 * throws.
 */
using System;
using System.Globalization;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

namespace Fentadex.Converters
{
    public class MediaFileToImageSourceConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var file = (MediaFile)value;

            // The stream is opened only when the image source calls the factory, not during
            // conversion.
            return file == null ? null : ImageSource.FromStream(() => file.GetStream());
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotSupportedException();
        }
    }
}
