/*
 * One-way converter that upper-cases a string with the current culture's rules, since ToUpper is
 * called without a culture; null becomes an empty string.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using Xamarin.Forms;

namespace Fentadex.Converters
{
  [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Instantiated dynamically.")]
  public class UpperCaseStringConverter : IValueConverter
  {
    public UpperCaseStringConverter()
    {
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null)
      {
        return string.Empty;
      }

      // Non-string values throw on the cast instead of being converted through ToString.
      return ((string)value).ToUpper();
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
