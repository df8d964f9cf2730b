/*
 * Turns a bound news post into the value of its likes' HasUserLiked check for the current user's
 * id, which is read from the app-wide current user provider on each conversion.
 */
using System;
using System.Globalization;
using Fentadex.Model;
using Fentadex.Model.News;

namespace Fentadex.Converters
{
    public class HasUserLikedConverter : Xamarin.Forms.IValueConverter
    {
        public HasUserLikedConverter()
        {
        }

        public object Convert(object value, Type targetType, object parameter, CultureInfo culture)
        {
            // The cast throws unless the bound value is a BindableNewsPost.
            var post = (BindableNewsPost)value;
            return post.Post.Likes.HasUserLiked(Fentadex.Services.Application.FentadexApp.CurrentUserProvider.CurrentUser.Id);
        }

        public object ConvertBack(object value, Type targetType, object parameter, CultureInfo culture)
        {
            throw new NotImplementedException();
        }
    }
}
