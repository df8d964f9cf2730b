/*
 * View model for the news feed page that exposes the shared feed collection and state from
 * AmbientNewsFeedModel. It also offers commands to compose a post, open or comment on a post, and
 * load more posts. On arrival it runs the feed's and the app's one-time startup together, with
 * IsInitializing set around the work. Before opening another page it clears shouldRefresh, so the
 * next arrival back skips startup once. The load-more command's enabled state follows
 * AreMoreAvailable and is re-checked when the feed state changes and after each load.
 */
using System;
using System.Collections.ObjectModel;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Events;
using Prism.Mvvm;
using Prism.Navigation;
using Fentadex.Model;
using Fentadex.Services.Application;
using Fentadex.Services.NewsFeed;

namespace Fentadex.ViewModels
{
    public class NewsPageViewModel : BindableBase, INavigationAware
    {
        private readonly INavigationService navigationService;
        private readonly DelegateCommand composeNewsPostCommand;
        private readonly DelegateCommand<NewsSummaryViewModel> viewPostDetailsCommand;
        private readonly DelegateCommand<NewsSummaryViewModel> commentOnPostCommand;
        private readonly DelegateCommand loadMorePostsCommand;
        private bool isBusy;
        private BindableNewsPost selectedPost;
        /// <summary>
        /// Cleared just before navigating to a compose or detail page; the next OnNavigatedTo
        /// resets it to true and returns early.
        /// </summary>
        private bool shouldRefresh = true;
        /// <summary>
        /// Starts true and is set false only after a startup or load attempt finishes, whether or
        /// not it succeeded.
        /// </summary>
        private bool isInitializing = true;

        public NewsPageViewModel(INavigationService navigationService, IEventAggregator eventAggregator)
        {
            if (navigationService == null)
            {
                throw new ArgumentNullException(nameof(navigationService));
            }
            if (eventAggregator == null)
            {
                throw new ArgumentNullException(nameof(eventAggregator));
            }

            this.navigationService = navigationService;

            this.composeNewsPostCommand = new DelegateCommand(this.ExecuteComposeNewsPost);
            this.viewPostDetailsCommand = new DelegateCommand<NewsSummaryViewModel>(this.ExecuteViewPostDetails);
            this.commentOnPostCommand = new DelegateCommand<NewsSummaryViewModel>(this.ExecuteCommentOnPost);
            // The async handler runs only while CanLoadMorePosts returns true.
            this.loadMorePostsCommand = DelegateCommand.FromAsyncHandler(this.ExecuteLoadMorePosts, this.CanLoadMorePosts);
            // Any property change on the shared feed state makes the command re-query
            // CanLoadMorePosts.
            AmbientNewsFeedModel.NewsFeedState.PropertyChanged += (sender, e) => this.loadMorePostsCommand.RaiseCanExecuteChanged();
        }

        public BindableNewsPost SelectedPost
        {
            get
            {
                return this.selectedPost;
            }
            set
            {
                this.SetProperty(ref this.selectedPost, value);
            }
        }

        /// <summary>
        /// Returns the shared static collection, so every instance of this view model shows the
        /// same posts.
        /// </summary>
        public ObservableCollection<NewsSummaryViewModel> Contexts
        {
            get
            {
                return AmbientNewsFeedModel.AmbientModel;
            }
        }

        public Services.NewsFeed.NewsFeedStateProvider NewsFeedState
        {
            get
            {
                return AmbientNewsFeedModel.NewsFeedState;
            }
        }

        public DelegateCommand ComposeNewsPostCommand
        {
            get
            {
                return this.composeNewsPostCommand;
            }
        }

        public DelegateCommand<NewsSummaryViewModel> ViewPostDetailsCommand
        {
            get
            {
                return this.viewPostDetailsCommand;
            }
        }

        public DelegateCommand<NewsSummaryViewModel> CommentOnPostCommand
        {
            get
            {
                return this.commentOnPostCommand;
            }
        }

        public DelegateCommand LoadMorePostsCommand
        {
            get
            {
                return this.loadMorePostsCommand;
            }
        }

        public bool IsInitializing
        {
            get
            {
                return this.isInitializing;
            }
            set
            {
                this.SetProperty(ref this.isInitializing, value);
            }
        }

        public bool IsBusy
        {
            get
            {
                return this.isBusy;
            }
            set
            {
                this.SetProperty(ref this.isBusy, value);
            }
        }

        /// <summary>
        /// async void is used for a navigation callback, so all startup exceptions are caught
        /// inside rather than reaching the caller.
        /// </summary>
        public async void OnNavigatedTo(NavigationParameters parameters)
        {
            // Returning from a page this view model opened consumes the flag and skips startup;
            // after Compose and back, the flag is reset and no startup runs.
            if (!this.shouldRefresh)
            {
                this.shouldRefresh = true;
                return;
            }
            this.IsInitializing = true;
            try
            {
                // Both startups run concurrently, and a failure in either goes to
                // Exceptions.Handle, after which IsInitializing is still cleared.
                await Task.WhenAll(
                    AmbientNewsFeedModel.InitializeOnceAsync(),
                    FentadexApp.StartUpOnceAsync()
                    );
            }
            catch (Exception ex)
            {
                Exceptions.Handle(ex);
            }
            this.IsInitializing = false;
            // Startup can change whether more posts are available, so the command's enabled state
            // is re-checked.
            this.LoadMorePostsCommand.RaiseCanExecuteChanged();
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        private void ExecuteComposeNewsPost()
        {
            // Set before navigating so the return visit does not run startup again.
            this.shouldRefresh = false;
            global::Fentadex.Services.AnalyticsFacade.Track("Compose news post button tapped", null);
            this.navigationService.Navigate("ComposeNewsPostPage");
        }

        private void ExecuteViewPost(NewsSummaryViewModel viewModel, bool focusOnComment)
        {
            var bindablePost = viewModel.Model;
            this.shouldRefresh = false;
            // Clearing SelectedPost on every open means a later selection of the same post is a
            // change that SetProperty reports.
            this.SelectedPost = null;
            string pageToken;
            // Chooses the detail page from the post type; any other type throws ArgumentException.
            switch (bindablePost.Post.PostType)
            {
                case Model.News.PostType.NewsFlash:
                    pageToken = "NewsFlashDetailsPage";
                    break;
                case Model.News.PostType.User:
                    pageToken = "UserGeneratedItemDetailsPage";
                    break;
                case Model.News.PostType.QuickPoll:
                    pageToken = "QuickPollDetailsPage";
                    break;
                default:
                    throw new ArgumentException("The news post type is not supported.", nameof(bindablePost));
            }
            // The detail page receives the BindableNewsPost as Context and FocusOnComment as true
            // when opened through the comment command.
            var parameters = new NavigationParameters();
            parameters["Context"] = bindablePost;
            parameters["FocusOnComment"] = focusOnComment;
            this.navigationService.Navigate(pageToken, parameters);
        }

        private void ExecuteViewPostDetails(NewsSummaryViewModel viewModel)
        {
            this.ExecuteViewPost(viewModel, false);
        }

        private void ExecuteCommentOnPost(NewsSummaryViewModel viewModel)
        {
            this.ExecuteViewPost(viewModel, true);
        }

        /// <summary>
        /// Reuses IsInitializing as the busy flag during paging; errors are handled, and the
        /// command is re-checked afterwards.
        /// </summary>
        private async Task ExecuteLoadMorePosts()
        {
            this.IsInitializing = true;
            try
            {
                await AmbientNewsFeedModel.LoadMorePostsAsync();
            }
            catch (Exception ex)
            {
                Exceptions.Handle(ex);
            }
            this.IsInitializing = false;
            this.LoadMorePostsCommand.RaiseCanExecuteChanged();
        }

        private bool CanLoadMorePosts()
        {
            // Mirrors the shared feed state, so paging stops once it reports nothing more
            // available.
            return this.NewsFeedState.AreMoreAvailable;
        }
    }
}
