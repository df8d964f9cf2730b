/*
 * One-way converter that shifts a DateTimeOffset to the device's local time zone and formats it
 * with the short time pattern of the binding's culture.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using Xamarin.Forms;

namespace Fentadex.Converters
{
  public class DateTimeOffsetToShortTimeConverter : IValueConverter
  {
    public DateTimeOffsetToShortTimeConverter()
    {
    }

    [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.String.Format(System.IFormatProvider,System.String,System.Object)", Justification = "We pass in a culture to the converter.")]
    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Shifting first means a value stored with offset +00:00 is shown as local wall-clock time,
      // not as the time in its stored offset.
      var localTime = ((DateTimeOffset) value).ToLocalTime();
      return String.Format(culture, "{0:t}", localTime);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
