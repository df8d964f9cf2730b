/*
 * Scales a percentage to a width, using the width from the IScreenMeasurer that the service
 * locator resolves on each call; a null value maps to zero width.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using CommonServiceLocator;

using Fentadex.Services.Application;

using Xamarin.Forms;

namespace Fentadex.Converters
{
  public class PercentCompleteToWidthConverter : IValueConverter
  {
    public PercentCompleteToWidthConverter()
    {
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      if (value == null)
      {
        return 0.0;
      }
      double percentComplete = (double)value;
      IScreenMeasurer screenMeasurer = ServiceLocator.Current.GetInstance<IScreenMeasurer>();
      Size screenSize = screenMeasurer.GetNonNativeSize();
      // For example, 25 on a 400-wide screen gives 400 × (25 / 100) = 100; values above 100 give
      // more than the screen width.
      return screenSize.Width * (percentComplete / 100.0);
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
