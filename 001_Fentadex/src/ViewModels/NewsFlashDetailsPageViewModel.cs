/*
 * Backs a page that shows one news post, where the user can like or unlike it, write and send a
 * comment, open the list of likers, and open attachments or links outside the app. The post
 * arrives through navigation parameters in OnNavigatedTo, which must run before any command,
 * because every handler reads Model. Likes and comments go through the shared
 * AmbientNewsFeedModel, and their failures are passed to Exceptions.Handle. Moving focus to the
 * comment box is left to View, which must be assigned from outside before a focus is requested.
 */
using System;
using System.Threading.Tasks;

using Acr.UserDialogs;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Fentadex.Model;
using Fentadex.Model.News;
using Fentadex.Services.Application;
using Fentadex.Services.NewsFeed;
using Fentadex.Views;

using Xamarin.Forms;

namespace Fentadex.ViewModels
{
    public class NewsFlashDetailsPageViewModel : BindableBase, INavigationAware
    {
        /// <summary>
        /// The only navigation this view model performs is opening the likers page.
        /// </summary>
        private readonly INavigationService navigationService;

        private readonly DelegateCommand toggleLikeCommand;
        private readonly DelegateCommand focusCommentCommand;
        private readonly DelegateCommand addCommentCommand;
        private readonly DelegateCommand viewLikesCommand;
        private readonly DelegateCommand<PostAttachment> fileTappedCommand;
        private readonly DelegateCommand<PostLink> linkTappedCommand;

        /// <summary>
        /// Null until OnNavigatedTo sets it.
        /// </summary>
        private BindableNewsPost model;
        private string commentText;

        public NewsFlashDetailsPageViewModel(INavigationService navigationService)
        {
            if (navigationService == null)
            {
                throw new ArgumentNullException("navigationService");
            }

            this.navigationService = navigationService;

            this.toggleLikeCommand = DelegateCommand.FromAsyncHandler(this.ExecuteToggleLike);
            this.focusCommentCommand = DelegateCommand.FromAsyncHandler(this.ExecuteFocusComment);
            // This is the only command with a can-execute check, so sending stays disabled while
            // CommentText is null, empty or whitespace.
            this.addCommentCommand = DelegateCommand.FromAsyncHandler(this.ExecuteAddComment, this.CanExecuteAddComment);
            this.viewLikesCommand = new DelegateCommand(this.ExecuteViewLikes);
            this.fileTappedCommand = DelegateCommand<PostAttachment>.FromAsyncHandler(this.ExecuteFileTappedCommand);
            this.linkTappedCommand = DelegateCommand<PostLink>.FromAsyncHandler(this.ExecuteLinkTappedCommand);
        }

        /// <summary>
        /// Must be set before FocusCommentCommand runs or FocusOnComment is true, or
        /// ExecuteFocusComment throws NullReferenceException.
        /// </summary>
        public ICommentAndLikeView View { get; set; }

        public DelegateCommand ToggleLikeCommand
        {
            get
            {
                return this.toggleLikeCommand;
            }
        }

        public DelegateCommand FocusCommentCommand
        {
            get
            {
                return this.focusCommentCommand;
            }
        }

        public DelegateCommand AddCommentCommand
        {
            get
            {
                return this.addCommentCommand;
            }
        }

        public DelegateCommand ViewLikesCommand
        {
            get
            {
                return this.viewLikesCommand;
            }
        }

        public DelegateCommand<PostAttachment> FileTappedCommand
        {
            get
            {
                return this.fileTappedCommand;
            }
        }

        public DelegateCommand<PostLink> LinkTappedCommand
        {
            get
            {
                return this.linkTappedCommand;
            }
        }

        public BindableNewsPost Model
        {
            get
            {
                return this.model;
            }

            set
            {
                this.SetProperty(ref this.model, value);
            }
        }

        public string CommentText
        {
            get
            {
                return this.commentText;
            }

            set
            {
                // SetProperty returns true only when the value actually changes, so the enabled
                // state is re-checked only on real edits.
                if (this.SetProperty(ref this.commentText, value))
                {
                    // Update whether the AddComment button is currently executable
                    this.AddCommentCommand.RaiseCanExecuteChanged();
                }
            }
        }

        /// <summary>
        /// Expects a BindableNewsPost under "Context" and a bool under "FocusOnComment". Model is
        /// set first so that the post is in place when focus moves.
        /// </summary>
        public async void OnNavigatedTo(NavigationParameters parameters)
        {
            this.Model = (BindableNewsPost)parameters["Context"];

            if ((bool)parameters["FocusOnComment"])
            {
                await this.ExecuteFocusComment();
            }
        }

        /// <summary>
        /// Nothing is held that needs releasing when leaving the page.
        /// </summary>
        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        private async Task ExecuteFocusComment()
        {
            await this.View.InitiateCommentAsync();
        }

        private async Task ExecuteToggleLike()
        {
            try
            {
                // Whether the current user's id is among the likes decides the direction, so
                // repeated taps alternate between removing and adding.
                if (this.Model.Post.Likes.HasUserLiked(FentadexApp.CurrentUserProvider.CurrentUser.Id))
                {
                    // Remove our like
                    await AmbientNewsFeedModel.RemoveLikeAsync(this.Model);
                    return;
                }

                // Add a like
                await AmbientNewsFeedModel.AddLikeAsync(this.Model);
            }
            catch (Exception ex)
            {
                Exceptions.Handle(ex);
            }
        }

        private async Task ExecuteAddComment()
        {
            // The text is captured before it is cleared, because clearing it also disables the
            // command through RaiseCanExecuteChanged.
            string commentText = this.CommentText;

            // Clear our saved value immediately so the user doesn't
            // see it fade, then pop back in if we report failure
            this.CommentText = null;

            try
            {
                await AmbientNewsFeedModel.AddCommentAsync(this.Model, commentText);
            }
            catch (Exception ex)
            {
                // The text pops back in, so a failed send loses nothing the user typed.
                this.CommentText = commentText;
                Exceptions.Handle(ex);
            }
        }

        private bool CanExecuteAddComment()
        {
            return !string.IsNullOrWhiteSpace(this.CommentText);
        }

        private void ExecuteViewLikes()
        {
            // Below 10 likes the tap does nothing. For example, 9 likes stays on this page, while
            // 10 opens ViewLikersPage with the post under "Post".
            if (this.Model.Post.NumberOfLikes >= 10)
            {
                this.navigationService.Navigate("ViewLikersPage", new NavigationParameters { { "Post", this.Model } });
            }
        }

        /// <summary>
        /// Nothing runs unless the user confirms. No try/catch is present, so a null or malformed
        /// BlobUrl makes the Uri constructor throw here.
        /// </summary>
        private async Task ExecuteFileTappedCommand(PostAttachment attachment)
        {
            // Confirm the user wants to leave the app
            if (await UserDialogs.Instance.ConfirmAsync("You're about to leave the Fentadex app. Are you sure?", "Open attachment"))
            {
                // Skip the refresh when the app resumes
                App.PreventRefreshOnResume(TargetPlatform.iOS, TargetPlatform.Android);

                // Open the link in whichever way is best for the body given
                Device.OpenUri(new Uri(attachment.BlobUrl));
            }
        }

        /// <summary>
        /// Follows the same confirm, suppress-refresh and open sequence as attachments, but uses
        /// link.Url and its own dialog title.
        /// </summary>
        private async Task ExecuteLinkTappedCommand(PostLink link)
        {
            // Confirm the user wants to leave the app
            if (await UserDialogs.Instance.ConfirmAsync("You're about to leave the Fentadex app. Are you sure?", "Open external link"))
            {
                // Skip the refresh when the app resumes
                App.PreventRefreshOnResume(TargetPlatform.iOS, TargetPlatform.Android);

                // Open the link in whichever way is best for the body given
                Device.OpenUri(new Uri(link.Url));
            }
        }
    }
}
