/*
 * Builds a single caption for a bound news post from the publish time, shown as relative text, and
 * the publisher's full name, formatted with the binding's culture. A null value gives an empty
 * string, and converting back is not supported.
 */
using System;
using System.Globalization;

using Fentadex.Model;
using Fentadex.Views;

using Xamarin.Forms;

namespace Fentadex.Converters
{
    public class PostToRelativeTimeAndAuthorConverter : IValueConverter
    {
        #region IValueConverter implementation

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            if (value == null)
            {
                return string.Empty;
            }

            // Any non-null value that is not a BindableNewsPost makes this cast throw
            // InvalidCastException.
            var post = (BindableNewsPost)value;
            return string.Format(culture, "{0} by {1}", post.Post.PublishedOn.ToRelativeTime(), post.Post.PublishingUser.FullName);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }

        #endregion
    }
}
