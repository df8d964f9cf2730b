/*
 * Shows who liked a post: each navigation reads the post passed as "Post" and lists its likers.
 */
using System.Collections.Generic;
using System.Linq;
using Prism.Mvvm;
using Prism.Navigation;
using Fentadex.Model;

namespace Fentadex.ViewModels
{
    /// <summary>
    /// Lists the users who liked the post given as "Post".
    /// </summary>
    public class ViewLikersPageViewModel : BindableBase, INavigationAware
    {
        private IEnumerable<MinimumUserInfo> likers;

        public IEnumerable<MinimumUserInfo> Likers
        {
            get { return this.likers; }
            set { this.SetProperty(ref this.likers, value); }
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
            // ToList copies the likers as they are at navigation time, so likes added later show
            // only once the page is opened again.
            this.Likers = ((BindableNewsPost)parameters["Post"]).Post.Likes.Select(x => x.Liker).ToList();
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }
    }
}
