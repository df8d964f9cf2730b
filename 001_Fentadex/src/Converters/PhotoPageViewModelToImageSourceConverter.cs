/*
 * Turns either an absolute URI string or a MediaFile into an ImageSource, the two kinds of value
 * that ProfilePhotoPageViewModel.PhotoSource can return.
 */
using System;
using System.Globalization;

using Plugin.Media.Abstractions;

using Xamarin.Forms;

namespace Fentadex.Converters
{
  public class PhotoPageViewModelToImageSourceConverter : IValueConverter
  {
    public PhotoPageViewModelToImageSourceConverter()
    {
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      string imageUri = value as string;
      Uri uriResult;
      // A relative or malformed string falls through, fails the MediaFile test below and yields
      // null.
      if (imageUri != null && Uri.TryCreate(imageUri, UriKind.Absolute, out uriResult))
      {
        return ImageSource.FromUri(uriResult);
      }

      var photo = value as MediaFile;
      if (photo != null)
      {
        // Passes GetStream as a factory, so the stream is opened when the image source loads, not
        // here.
        return ImageSource.FromStream(photo.GetStream);
      }

      return null;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
