/*
 * Drives a chat page's state. On each navigation to the page it takes a chat container passed as
 * "Context", or keeps an earlier one, or creates a new unattached one. It then sets the title,
 * loads the messages, marks the last one read, tells the page the data is loaded and starts
 * listening for added messages. Sending a message persists a new container first and then sends.
 * Adding a participant opens a user selection page and hands it a callback that does the add.
 * Leaving the page undoes the subscription made on arrival.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Mvvm;
using Fentadex.Model;
using Fentadex.Services.ChatContainers;
using Prism.Navigation;
using Acr.UserDialogs;
using Fentadex.Services;

namespace Fentadex.ViewModels
{
    public class ChatContainerPageViewModel : BindableBase, INavigationAware
    {
        private readonly INavigationService navigationService;
        private readonly DelegateCommand addMessageCommand;
        private readonly DelegateCommand addParticipatingUserCommand;
        /// <summary>
        /// Stays null until OnNavigatedTo assigns it; the commands and OnNavigatedFrom use it
        /// without a null check.
        /// </summary>
        private BindableChatContainer model;
        private string newMessageText;
        private string pageTitle;

        public ChatContainerPageViewModel(INavigationService navigationService)
        {
            if (navigationService == null)
            {
                throw new ArgumentNullException(nameof(navigationService));
            }

            this.navigationService = navigationService;

            // The command is enabled only while CanAddMessage is true; the NewMessageText setter
            // re-raises CanExecuteChanged so the send button follows the typed text.
            this.addMessageCommand = DelegateCommand.FromAsyncHandler(this.ExecuteAddMessage, this.CanAddMessage);
            this.addParticipatingUserCommand = new DelegateCommand(this.ExecuteAddParticipatingUser);
        }

        /// <summary>
        /// Must be assigned before OnNavigatedTo finishes loading, because it is called without a
        /// null check there, after a send, and whenever a message is added.
        /// </summary>
        public IChatContainerPage ChatContainerPage
        {
            get;
            set;
        }

        public DelegateCommand AddMessageCommand =>
            this.addMessageCommand;
        public DelegateCommand AddParticipatingUserCommand =>
            this.addParticipatingUserCommand;

        public BindableChatContainer Model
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

        public string NewMessageText
        {
            get
            {
                return this.newMessageText;
            }
            set
            {
                // SetProperty returns true only when the value actually changed, so the command's
                // enabled state is re-evaluated only then.
                if (SetProperty(ref this.newMessageText, value))
                {
                    this.addMessageCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public string PageTitle
        {
            get
            {
                return this.pageTitle;
            }
            set
            {
                this.SetProperty(ref this.pageTitle, value);
            }
        }

        public async void OnNavigatedTo(NavigationParameters parameters)
        {
            object context;
            // A non-null "Context" always replaces the current Model; without one, a Model from an
            // earlier navigation is kept.
            if (parameters.TryGetValue("Context", out context) && context != null)
            {
                this.Model = (BindableChatContainer)context;
            }
            // Only when there is still no Model is a fresh container created, and only that case
            // is tracked as started.
            if (this.Model == null)
            {
                this.Model = AmbientChatModel.CreateUnattachedContainer();

                AnalyticsFacade.Track(
                    "New chat container started",
                    new Dictionary<string, string>
                    {
                        ["Chat container ID"] = this.Model.Container.Id
                    });
            }

            // A new container has no participants to name yet, so it gets a fixed title.
            if (this.Model.IsNew)
            {
                this.PageTitle = "NEW MESSAGE";
            }
            else
            {
                this.SetTitleBasedOnParticipatingUsers();
            }

            try
            {
                await AmbientChatModel.LoadChatMessagesAsync(this.Model);
                await AmbientChatModel.MarkLastMessageAsRead(this.Model);
            }
            catch (Exception e)
            {
                // The loading indicator is hidden only for existing containers, on both the
                // failure and the success path.
                if (!this.Model.IsNew)
                {
                    UserDialogs.Instance.HideLoading();
                }

                Exceptions.Handle(e);
                // Returning here skips the subscription below, so messages added later will not
                // refresh the page.
                return;
            }

            if (!this.Model.IsNew)
            {
                UserDialogs.Instance.HideLoading();
            }
            await this.ChatContainerPage.NotifyDataLoadedAsync();
            // Subscribing after the initial load keeps messages added by that load from each
            // firing a page notification; OnNavigatedFrom removes the handler, so repeated visits
            // don't stack handlers.
            this.Model.Messages.CollectionChanged += this.OnMessagesCollectionChanged;
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
            // A container still new when the page is left never had a message sent, so it is
            // tracked as abandoned.
            if (this.Model.IsNew)
            {
                AnalyticsFacade.Track(
                    "New chat container abandoned",
                    new Dictionary<string, string>
                    {
                        ["Participant count"] = this.Model.ParticipatingUsers.Count.ToString(),
                        ["Chat container ID"] = this.Model.Container.Id
                    });
            }
            this.Model.Messages.CollectionChanged -= this.OnMessagesCollectionChanged;
        }

        private async Task ExecuteAddMessage()
        {
            // An inter-user chat with a single participant has no one else to receive the message.
            if (this.Model.Container.Type == ChatContainerType.InterUser &&
                this.Model.ParticipatingUsers.Count == 1)
            {
                await UserDialogs.Instance.AlertAsync(
                    "You'll need to add at least one other person to send a message.",
                    "No other users",
                    "Ok");
                return;
            }

            // The text is captured and then cleared before any await. Clearing it also disables
            // the command, and the text is not restored if a later step fails.
            var message = this.NewMessageText;
            this.NewMessageText = null;

            if (this.Model.IsNew)
            {
                try
                {
                    // A new container is persisted before its first message; if that fails,
                    // nothing is sent.
                    await AmbientChatModel.AddChatContainer(this.Model);
                }
                catch (Exception e)
                {
                    Exceptions.Handle(e);
                    return;
                }
                // Once the container exists, the fixed "NEW MESSAGE" title gives way to the
                // participant names.
                this.SetTitleBasedOnParticipatingUsers();

                AnalyticsFacade.Track(
                    "New chat container completed",
                    new Dictionary<string, string>
                    {
                        ["Participant count"] = this.Model.ParticipatingUsers.Count.ToString(),
                        ["Chat container ID"] = this.Model.Container.Id
                    });
            }

            try
            {
                await AmbientChatModel.SendChatMessageAsync(this.Model, message);
            }
            catch (Exception e)
            {
                Exceptions.Handle(e);
                return;
            }
            // Tells the page its data changed after a successful send.
            await this.ChatContainerPage.NotifyDataLoadedAsync();

            AnalyticsFacade.Track(
                "Chat message sent",
                new Dictionary<string, string>
                {
                    ["Participant count"] = this.Model.ParticipatingUsers.Count.ToString(),
                    ["Chat container ID"] = this.Model.Container.Id
                });
        }

        private bool CanAddMessage()
        {
            // Null, empty or whitespace-only text cannot be sent.
            return !string.IsNullOrWhiteSpace(this.NewMessageText);
        }

        private void ExecuteAddParticipatingUser()
        {
            // Current participant IDs are passed as "Exclude" so they can't be picked again; the
            // selection page calls CompleteAddParticipatingUser with the chosen user.
            this.navigationService.Navigate(
                "UserSelectionPage",
                new NavigationParameters
                {
                    { "SetSelectedUser", new Func<MinimumUserInfo, Task<bool>>(this.CompleteAddParticipatingUser) },
                    { "Exclude", this.Model.ParticipatingUsers.Select(x => x.Id).ToArray() }
                },
                false,
                true);
        }

        private void SetTitleBasedOnParticipatingUsers()
        {
            this.PageTitle = this.Model.ParticipantNames.ToUpper();
        }

        private async Task<bool> CompleteAddParticipatingUser(MinimumUserInfo user)
        {
            // Confirmation is asked only when history exists, since the new person will see all of
            // it; with zero messages the user is added directly.
            if (this.Model.Messages.Count > 0)
            {
                var confirmation = await UserDialogs.Instance
                    .ConfirmAsync(
                        "Are you sure you want to add this participant? " +
                        "This person will be able to see the entire message history of this chat.",
                        "Add chat participant",
                        "Yes",
                        "No");
                if (!confirmation)
                {
                    // Returning false tells the selection page the user was not added, both on
                    // refusal and on failure below.
                    return false;
                }
            }

            try
            {
                await AmbientChatModel.AddParticipant(this.Model, user);
            }
            catch (Exception e)
            {
                Exceptions.Handle(e);
                return false;
            }

            AnalyticsFacade.Track(
                "Chat participant added",
                new Dictionary<string, string>
                {
                    ["Participant count"] = this.Model.ParticipatingUsers.Count.ToString(),
                    ["Chat container ID"] = this.Model.Container.Id,
                    ["Participant added"] = user.FullName
                });

            return true;
        }

        private async void OnMessagesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            // Only additions refresh the page; removals, moves, replacements and resets are
            // ignored.
            if (e.Action == NotifyCollectionChangedAction.Add)
            {
                await this.ChatContainerPage.NotifyDataLoadedAsync();
            }
        }
    }
}
