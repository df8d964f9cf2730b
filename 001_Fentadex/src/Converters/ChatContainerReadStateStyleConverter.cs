/*
 * Binding converter that turns an unread flag into a ContentView style whose only setter is the
 * background colour: one colour for unread, another for read. A new Style object is built on every
 * call, and converting back throws NotImplementedException.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;

using Xamarin.Forms;

namespace Fentadex.Converters
{
  [SuppressMessage("Microsoft.Performance", "CA1812:AvoidUninstantiatedInternalClasses", Justification = "Instantiated dynamically.")]
  public class ChatContainerReadStateStyleConverter : IValueConverter
  {
    public ChatContainerReadStateStyleConverter()
    {
    }

    public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
    {
      // The value must be a boxed bool; null or any other type throws from the unboxing cast.
      bool isUnread = (bool)value;

      if (isUnread)
      {
        Style unreadStyle = new Style(typeof(ContentView));

        unreadStyle.Setters.Add(new Setter
        {
          Property = VisualElement.BackgroundColorProperty,
          Value = Views.Colors.Color_EDF065
        });

        return unreadStyle;
      }

      Style readStyle = new Style(typeof(ContentView));

      readStyle.Setters.Add(new Setter
      {
        Property = VisualElement.BackgroundColorProperty,
        Value = Views.Colors.Color_FAFAFA
      });

      return readStyle;
    }

    public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
    {
      throw new NotImplementedException();
    }
  }
}
