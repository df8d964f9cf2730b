using System;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Fentadex.Model;
using Fentadex.Model.News;
using Fentadex.Services.Application;
using Fentadex.Services.NewsFeed;
using Fentadex.Views;

namespace Fentadex.ViewModels
{
    /// <summary>
    /// Backs the quick poll details page: the user picks one choice and submits it, after which
    /// the poll shows its results; likes and comments work as on a news flash.
    /// </summary>
    public class QuickPollDetailsPageViewModel : BindableBase, INavigationAware
    {
        private readonly INavigationService navigationService;

        private readonly DelegateCommand toggleLikeCommand;
        private readonly DelegateCommand focusCommentCommand;
        private readonly DelegateCommand addCommentCommand;
        private readonly DelegateCommand viewLikesCommand;
        private readonly DelegateCommand<QuickPollChoice> toggleSelectedItemCommand;
        private readonly DelegateCommand submitQuickPollCommand;

        private BindableNewsPost model;
        private string commentText;

        public QuickPollDetailsPageViewModel(INavigationService navigationService)
        {
            if (navigationService == null)
            {
                throw new ArgumentNullException(nameof(navigationService));
            }

            this.navigationService = navigationService;

            this.toggleLikeCommand = DelegateCommand.FromAsyncHandler(this.ExecuteToggleLike);
            this.focusCommentCommand = DelegateCommand.FromAsyncHandler(this.ExecuteFocusComment);
            this.addCommentCommand = DelegateCommand.FromAsyncHandler(this.ExecuteAddComment, this.CanExecuteAddComment);
            this.viewLikesCommand = new DelegateCommand(this.ExecuteViewLikes);
            this.toggleSelectedItemCommand = new DelegateCommand<QuickPollChoice>(this.ExecuteToggleSelectedItem);
            this.submitQuickPollCommand = DelegateCommand.FromAsyncHandler(this.ExecuteSubmitQuickPoll, this.CanExecuteSubmitQuickPoll);
        }

        public ICommentAndLikeView View { get; set; }

        public DelegateCommand ToggleLikeCommand => this.toggleLikeCommand;

        public DelegateCommand FocusCommentCommand => this.focusCommentCommand;

        public DelegateCommand AddCommentCommand => this.addCommentCommand;

        public DelegateCommand ViewLikesCommand => this.viewLikesCommand;

        public DelegateCommand<QuickPollChoice> ToggleSelectedItemCommand => this.toggleSelectedItemCommand;

        public DelegateCommand SubmitQuickPollCommand => this.submitQuickPollCommand;

        public BindableNewsPost Model
        {
            get { return this.model; }
            set { this.SetProperty(ref this.model, value); }
        }

        public string CommentText
        {
            get { return this.commentText; }
            set
            {
                if (this.SetProperty(ref this.commentText, value))
                {
                    this.AddCommentCommand.RaiseCanExecuteChanged();
                }
            }
        }

        QuickPollContext QuickPoll => this.Model.Post.QuickPoll;

        public async void OnNavigatedTo(NavigationParameters parameters)
        {
            // Both "Context" and "FocusOnComment" are sent by the news page.
            this.Model = (BindableNewsPost)parameters["Context"];
            this.SubmitQuickPollCommand.RaiseCanExecuteChanged();

            if ((bool)parameters["FocusOnComment"])
            {
                await this.ExecuteFocusComment();
            }
        }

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
                if (this.Model.HasUserLiked)
                {
                    await AmbientNewsFeedModel.RemoveLikeAsync(this.Model);
                    return;
                }

                await AmbientNewsFeedModel.AddLikeAsync(this.Model);
            }
            catch (Exception ex)
            {
                Exceptions.Handle(ex);
            }
        }

        private async Task ExecuteAddComment()
        {
            string commentText = this.CommentText;
            this.CommentText = null;

            try
            {
                await AmbientNewsFeedModel.AddCommentAsync(this.Model, commentText);
            }
            catch (Exception ex)
            {
                Exceptions.Handle(ex);
            }
        }

        private bool CanExecuteAddComment()
        {
            return !string.IsNullOrWhiteSpace(this.CommentText);
        }

        private void ExecuteViewLikes()
        {
            // As on a news flash, the likers page opens only at 10 likes or more.
            if (this.Model.Post.NumberOfLikes >= 10)
            {
                this.navigationService.Navigate("ViewLikersPage", new NavigationParameters { { "Post", this.Model } });
            }
        }

        /// <summary>
        /// One choice at a time: the tapped choice becomes the only selected one.
        /// </summary>
        private void ExecuteToggleSelectedItem(QuickPollChoice choice)
        {
            foreach (var item in this.QuickPoll.Definition.Choices)
            {
                item.IsSelected = item == choice;
            }

            this.SubmitQuickPollCommand.RaiseCanExecuteChanged();
        }

        private bool CanExecuteSubmitQuickPoll()
        {
            return this.Model != null && !this.QuickPoll.HasUserResponded && this.QuickPoll.Definition.Choices.Any(x => x.IsSelected);
        }

        /// <summary>
        /// Sends the selected choice; the returned results replace the poll's results, and the
        /// page then shows them instead of the choices.
        /// </summary>
        private async Task ExecuteSubmitQuickPoll()
        {
            try
            {
                var result = await NewsFeedApi.AddQuickPollSelectionAsync(new AddQuickPollSelectionCommand
                {
                    NewsFeedId = this.Model.Post.NewsFeedId,
                    PostKey = this.Model.Post.PostKey,
                    ChoiceId = this.QuickPoll.Definition.Choices.First(x => x.IsSelected).Id,
                    RequestingUserId = FentadexApp.CurrentUserProvider.CurrentUser.Id
                });

                this.QuickPoll.Results = result.Results;
                this.QuickPoll.HasUserResponded = true;
            }
            catch (Exception ex)
            {
                Exceptions.Handle(ex);
            }

            this.SubmitQuickPollCommand.RaiseCanExecuteChanged();
        }
    }
}
