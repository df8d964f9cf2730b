/*
 * Picks the list cell template for a news item from its post type. The NewsFlash, User and
 * QuickPoll types map to the three template properties, which are set from outside, typically in
 * XAML.
 */
using Prism.Common;
using Fentadex.Model.News;
using Fentadex.ViewModels;
using Xamarin.Forms;

namespace Fentadex.Views
{
    public class NewsItemTemplateSelector : DataTemplateSelector
    {
        public DataTemplate NewsFlash
        {
            get; set;
        }

        public DataTemplate UserGenerated
        {
            get; set;
        }
        public DataTemplate QuickPoll
        {
            get;set;
        }

        protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
        {
            var viewModel = item as NewsSummaryViewModel;

            if (viewModel != null)
            {
                // Assumes Model and Post are non-null for every NewsSummaryViewModel passed in.
                var post = viewModel.Model.Post;

                if (post.PostType == PostType.NewsFlash)
                {
                    return NewsFlash;
                }

                if (post.PostType == PostType.User)
                {
                    return UserGenerated;
                }

                if (post.PostType == PostType.QuickPoll)
                {
                    return QuickPoll;
                }
            }

            // Items that are not NewsSummaryViewModel instances, and posts of any other type, get
            // no template.
            return null;
        }
    }
}
