/*
 * One-way converter that yields true only for a double strictly greater than zero.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using Xamarin.Forms;

namespace Fentadex.Converters
{
  [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Instantiated dynamically.")]
  public class DoubleToBooleanConverter : IValueConverter
  {
    public DoubleToBooleanConverter()
    {
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // Zero, negatives and NaN give false, for example 0.0 gives false and 0.01 gives true; a
      // null or non-double value throws on the cast.
      double progress = (double)value;
      return progress > 0.0;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
