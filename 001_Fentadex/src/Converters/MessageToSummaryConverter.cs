using System;
using System.Globalization;
using Fentadex.Model;
using Xamarin.Forms;

namespace Fentadex.Converters
{
    /// <summary>
    /// Shows a chat's last message as its text; a chat with no message yet shows nothing.
    /// </summary>
    public class MessageToSummaryConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            return ((ChatMessageWithUser)value)?.Message?.Content ?? string.Empty;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
