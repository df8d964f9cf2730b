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
            // Items other than NewsSummaryViewModel, and unknown post types, get no template
            // (null).
            var vm = item as NewsSummaryViewModel;

            if (vm != null)
            {
                var model = vm.Model.Post;

                if (model.PostType == PostType.NewsFlash)
                {
                    return NewsFlash;
                }

                if (model.PostType == PostType.User)
                {
                    return UserGenerated;
                }

                if (model.PostType == PostType.QuickPoll)
                {
                    return QuickPoll;
                }
            }

            return null;
        }
    }
}
