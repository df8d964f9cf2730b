/*
 * Value converters that turn a news post, a timestamp or a comment count into a FormattedString
 * for label bindings. Each result is an icon span in the FontAwesome font followed by a Lato-Light
 * text span, both at size 12. The post converter first checks whether the post is scheduled for
 * later. If it is, it returns a single span with that date instead. Every converter here is
 * one-way, and ConvertBack throws.
 */
using System;
using xForms = Xamarin.Forms;
using Fentadex.Views;
using Fentadex.Model;

namespace Fentadex.Converters
{
    public class RelativeTimeStringToFormattedStringConverter : xForms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            // A null value passes this cast and is caught by the check below. Any value that is
            // not a BindableNewsPost throws InvalidCastException here.
            var postData = (BindableNewsPost)value;

            if (postData == null)
                return new xForms.FormattedString();

            // A post whose DoNotSendBefore lies in the future shows only that date. It uses the
            // standard "g" pattern (short date plus short time), with no icon and no author.
            if (postData.Post.DoNotSendBefore > DateTimeOffset.Now)
            {
                var dataFromFuture = new xForms.FormattedString();
                dataFromFuture.Spans.Add(new xForms.Span() { Text = postData.Post.DoNotSendBefore.ToString("g"), FontFamily = "Lato-Light", FontSize = 12 });
                return dataFromFuture;
            }

            // Only staff (User) posts name their author.
            var publisher = (postData.Post.PostType == Model.News.PostType.User) ? postData.Post.PublishingUser.FullName : "an Admin";
            // For non-User posts this gives text such as "<relative time> by an Admin".
            var publishDate = postData.Post.PublishedOn.ToRelativeTime() + " by " + publisher;
            var formattedString = new xForms.FormattedString();

            // The glyph is followed by two spaces, which separate it from the text span.
            formattedString.Spans.Add(new xForms.Span() { Text = "\uF017  ", FontSize = 12, FontFamily="FontAwesome" });
            formattedString.Spans.Add(new xForms.Span() { Text = publishDate, FontSize = 12, FontFamily = "Lato-Light" });

            return formattedString;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class DateTimeToFormattedStringConverter : xForms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {

            // Unlike the post converter, this one has no future-date check and always names the
            // author "Admin". The value must be a boxed DateTimeOffset, or the cast throws.
            var publishDate = ((DateTimeOffset)value).ToRelativeTime() + " by " + "Admin";
            var formattedString = new xForms.FormattedString();

            formattedString.Spans.Add(new xForms.Span() { Text = "\uF017  ", FontSize = 12, FontFamily = "FontAwesome" });
            formattedString.Spans.Add(new xForms.Span() { Text = publishDate, FontSize = 12, FontFamily = "Lato-Light" });
          
            return formattedString;
        }

        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }

    public class CommentCountToFormattedStringConverter : xForms.IValueConverter
    {
        public object Convert(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            var commentCount = (int)value;
            // OnPlatform takes the first glyph on iOS and the second on Android. On the remaining
            // platform the icon is null, so the concatenation below leaves only the two spaces.
            string commentIcon = xForms.Device.OnPlatform<string>("\uF0E5", "\uF075", null);
            var formattedString = new xForms.FormattedString();

            formattedString.Spans.Add(new xForms.Span() { Text = commentIcon + "  ", FontSize = 12, FontFamily = "FontAwesome" });
            formattedString.Spans.Add(new xForms.Span() { Text = commentCount.ToString(culture), FontSize = 12, FontFamily = "Lato-Light" });

            return formattedString;
        }
        public object ConvertBack(object value, Type targetType, object parameter, System.Globalization.CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
