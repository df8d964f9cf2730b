/*
 * One-way converter that hands a DateTimeOffset to the ToShortRelativeTime extension and returns
 * its result; although the class name says DateTime, the value must be a boxed DateTimeOffset.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using Fentadex.Views;

using Xamarin.Forms;

namespace Fentadex.Converters
{
  [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Instantiated dynamically.")]
  public class DateTimeToShortRelativeTimeConverter : IValueConverter
  {
    public DateTimeToShortRelativeTimeConverter()
    {
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // A null value or any other type makes this unboxing cast throw.
      return ((DateTimeOffset)value).ToShortRelativeTime();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
