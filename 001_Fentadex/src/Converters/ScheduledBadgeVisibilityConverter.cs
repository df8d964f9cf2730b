/*
 * Maps a bound news post to true while its DoNotSendBefore lies in the future, and a null value to
 * false, giving a boolean for binding.
 */
using System;
using System.Globalization;

namespace Fentadex.Converters
{
    public class ScheduledBadgeVisibilityConverter : Xamarin.Forms.IValueConverter
    {
        public ScheduledBadgeVisibilityConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            var post = (Fentadex.Model.BindableNewsPost)value;

            if (post == null)
            {
                return false;
            }

            // The comparison uses local now at each conversion, so the result only changes when
            // the binding re-evaluates; a time equal to now gives false.
            return post.Post.DoNotSendBefore > DateTimeOffset.Now;
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
