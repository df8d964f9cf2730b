/*
 * Backs the forgot-password page. The user enters a user name, and Send asks the auth API to send
 * a reset code, then moves on to SMS code verification. The overridden SetProperty re-evaluates
 * Send's can-execute state after any bound property changes, so Send is enabled only while the
 * name is not blank. Cancel logs the event and navigates back.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Fentadex.ViewModels.ActivationFlow;
using Fentadex.Services;
using Fentadex.Services.Accounts;

namespace Fentadex.ViewModels
{
    public class ForgotPasswordPageViewModel : BindableBase
    {
        private readonly INavigationService navigationService;
        private readonly DelegateCommand sendCommand;
        private readonly DelegateCommand cancelCommand;
        private string userName;
        private bool isBusy;

        public ForgotPasswordPageViewModel(INavigationService navigationService)
        {
            if (navigationService == null)
            {
                throw new ArgumentNullException(nameof(navigationService));
            }

            this.navigationService = navigationService;

            // Send wraps the async handler and is gated by CanExecuteSend; Cancel has no gate.
            this.sendCommand = DelegateCommand.FromAsyncHandler(ExecuteSend, CanExecuteSend);
            this.cancelCommand = new DelegateCommand(ExecuteCancel);
        }

        public DelegateCommand SendCommand
        {
            get { return this.sendCommand; }
        }

        public DelegateCommand CancelCommand
        {
            get { return this.cancelCommand; }
        }

        public string UserName
        {
            get { return userName; }
            set { SetProperty(ref userName, value); }
        }

        public bool IsBusy
        {
            get { return this.isBusy; }
            set { this.SetProperty(ref this.isBusy, value); }
        }

        private async Task ExecuteSend()
        {
            UserDialogs.Instance.ShowLoading("Submitting...");

            try
            {
                await AuthApi.SendResetPasswordCodeAsync(userName);
            }
            catch (Exception ex)
            {
                // Loading is hidden on every failure path before any alert or shared handling
                // runs.
                UserDialogs.Instance.HideLoading();

                // An unknown account is recognised only by "404" appearing in an
                // HttpRequestException message; every other failure goes to the shared exception
                // handler.
                if (ex is HttpRequestException && ex.Message.Contains("404"))
                {
                    UserDialogs.Instance.Alert("We can't find an account that matches what you provided. Try again, and if you get stuck let us know at support@helpdesk.example.",
                        "That's wasn't right",
                        "Ok");
                }
                else
                {
                    Exceptions.Handle(ex);
                }

                // Returning here skips the analytics event, the success toast and navigation,
                // leaving the user on this page to retry.
                return;
            }

            AnalyticsFacade.Track("Password reset flow initiated", new Dictionary<string, string>
            {
                ["UserName"] = this.UserName
            });

            UserDialogs.Instance.HideLoading();
            // The success toast stays up for 2000 milliseconds.
            UserDialogs.Instance.ShowSuccess("Code sent!", 2000);

            // The name goes into the shared activation-flow data and is also passed to the verify
            // page as a navigation parameter.
            ActivationFlowData.Instance.EmailOrPhoneNumber = this.UserName;
            this.navigationService.Navigate("VerifySmsCodePage", new NavigationParameters
            {
                ["UserName"] = this.UserName
            });
        }

        private bool CanExecuteSend()
        {
            // Null, empty or whitespace-only names such as "  " keep Send disabled.
            return !String.IsNullOrWhiteSpace(this.UserName);
        }

        private void ExecuteCancel()
        {
            AnalyticsFacade.Track("Password reset flow cancelled", new Dictionary<string, string>
            {
                ["UserName"] = this.UserName
            });

            this.navigationService.GoBack();
        }

        protected override bool SetProperty<T>(ref T storage, T value, string propertyName = null)
        {
            // CanExecuteChanged is raised only when the base reports an actual change, so
            // assigning the same value again does nothing.
            if (base.SetProperty(ref storage, value, propertyName))
            {
                this.sendCommand.RaiseCanExecuteChanged();
                return true;
            }

            return false;
        }
    }
}
