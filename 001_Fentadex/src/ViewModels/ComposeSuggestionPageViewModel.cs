/*
 * Backs a page where the user writes a suggestion and sends it, either anonymously or under their
 * name. The send command is enabled only while the page is not busy and the message has
 * non-whitespace text, and the Message and IsBusy setters re-check that condition. Sending posts
 * the suggestion, reloads the ambient chat model, records analytics, clears Message and navigates
 * back. Leaving the page while Message is non-null records a cancellation.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Fentadex.Services;
using Fentadex.Services.Application;
using Fentadex.Services.ChatContainers;

namespace Fentadex.ViewModels
{
    public class ComposeSuggestionPageViewModel : BindableBase, INavigationAware
    {
        private readonly INavigationService navigationService;
        private readonly DelegateCommand sendCommand;
        private string submitAnonymousText;
        private bool submitAnonymously;
        private string message;
        private bool isBusy;

        public ComposeSuggestionPageViewModel(INavigationService navigationService)
        {
            if (navigationService == null) throw new ArgumentNullException(nameof(navigationService));
            this.navigationService = navigationService;
            // This goes through the property rather than the field so that SubmitAnonymousText is
            // filled, because the setter updates the label only when the value changes from its
            // default of false.
            SubmitAnonymously = true;
            // The command is created last. The Message and IsBusy setters dereference it, so
            // neither can be set before this line.
            sendCommand = DelegateCommand.FromAsyncHandler(ExecuteSendCommand, CanExecuteSend);
        }

        public DelegateCommand SendCommand
        {
            get { return sendCommand; }
        }

        public string SubmitAnonymousText
        {
            get { return submitAnonymousText; }
            set { SetProperty(ref submitAnonymousText, value); }
        }

        public bool SubmitAnonymously
        {
            get { return submitAnonymously; }
            set
            {
                if (SetProperty(ref submitAnonymously, value))
                {
                    if (value)
                    {
                        SubmitAnonymousText = "Submit anonymously";
                    }
                    else
                    {
                        // The user's name is read when anonymity is switched off, so the current
                        // user must be available at that point.
                        SubmitAnonymousText = "Submit as " + FentadexApp.CurrentUserProvider.CurrentUser.FullName;
                    }
                }
            }
        }

        public string Message
        {
            get { return message; }
            set
            {
                if (SetProperty(ref message, value))
                {
                    SendCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public bool IsBusy
        {
            get { return isBusy; }
            set
            {
                if (SetProperty(ref isBusy, value))
                {
                    SendCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
            // Null means nothing was ever typed, or it was sent. A draft that was typed and then
            // cleared to empty or whitespace still counts as cancelled.
            if (Message != null)
            {
                AnalyticsFacade.Track("Compose suggestion cancelled without sending", new Dictionary<string, string>
                {
                    {"Was anonymous", SubmitAnonymously ? bool.TrueString : bool.FalseString}
                });
            }
        }

        private async Task ExecuteSendCommand()
        {
            // IsBusy is set first so the command disables at once, which blocks a second send
            // while the request is pending.
            IsBusy = true;
            UserDialogs.Instance.ShowLoading("Completing suggestion...");

            try
            {
                await ChatContainersApi.PostSuggestionBoxAsync(Message, SubmitAnonymously);
                // The reload runs only after the post succeeds, and a failure in either step goes
                // to the catch below.
                await AmbientChatModel.ReloadAsync();
            }
            catch (Exception exc)
            {
                // On failure the loading indicator is hidden and IsBusy is cleared so the command
                // can run again. Message is kept and the page stays open for a retry.
                UserDialogs.Instance.HideLoading();
                IsBusy = false;
                Exceptions.Handle(exc);
                return;
            }

            AnalyticsFacade.Track("Compose suggestion sent", new Dictionary<string, string>
                {
                    {"Was anonymous", SubmitAnonymously ? bool.TrueString : bool.FalseString}
                });

            UserDialogs.Instance.HideLoading();
            UserDialogs.Instance.ShowSuccess("Suggestion sent!", 2000);

            // Sent, so leaving the page is no cancelled draft.
            Message = null;
            navigationService.GoBack(false, true);
        }

        private bool CanExecuteSend()
        {
            // For example, a Message of "  " gives false, "Hi" with IsBusy false gives true, and
            // any text while busy gives false.
            return !IsBusy && !string.IsNullOrWhiteSpace(Message);
        }
    }
}
