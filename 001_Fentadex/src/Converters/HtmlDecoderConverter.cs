using System;
using System.Globalization;
using System.Net;
using Xamarin.Forms;

namespace Fentadex.Converters
{
    /// <summary>
    /// Decodes HTML entities, such as "&amp;amp;", in a string.
    /// </summary>
    public class HtmlDecoderConverter : IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var text = WebUtility.HtmlDecode((string)value);
            // A label's FormattedText takes the decoded text as one plain span.
            return targetType == typeof(FormattedString) ? (object)(FormattedString)text : text;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
