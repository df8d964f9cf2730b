using System;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Navigation;
using Fentadex.Model;
using Fentadex.Model.News;
using Fentadex.Services.Application;
using Fentadex.Services.NewsFeed;

namespace Fentadex.ViewModels
{
    /// <summary>
    /// Backs the quick poll details page: the user picks one choice and submits it, after which
    /// the poll shows its results; likes, comments and likers work as on a news flash.
    /// </summary>
    public class QuickPollDetailsPageViewModel : NewsFlashDetailsPageViewModel
    {
        private readonly DelegateCommand<QuickPollChoice> toggleSelectedItemCommand;
        private readonly DelegateCommand submitQuickPollCommand;

        public QuickPollDetailsPageViewModel(INavigationService navigationService) : base(navigationService)
        {
            this.toggleSelectedItemCommand = new DelegateCommand<QuickPollChoice>(this.ExecuteToggleSelectedItem);
            this.submitQuickPollCommand = DelegateCommand.FromAsyncHandler(this.ExecuteSubmitQuickPoll, this.CanExecuteSubmitQuickPoll);
            // A new post (from navigation) decides anew whether a vote can be submitted.
            this.PropertyChanged += (sender, e) =>
            {
                if (e.PropertyName == nameof(this.Model))
                {
                    this.SubmitQuickPollCommand.RaiseCanExecuteChanged();
                }
            };
        }

        public DelegateCommand<QuickPollChoice> ToggleSelectedItemCommand => this.toggleSelectedItemCommand;

        public DelegateCommand SubmitQuickPollCommand => this.submitQuickPollCommand;

        QuickPollContext QuickPoll => this.Model.Post.QuickPoll;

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
