/*
 * Drives the password step of the SMS activation flow. The user types a password twice, and Next
 * stays disabled until both entries are non-blank, match exactly and have at least six characters.
 * Next sends the contact and verification code from the shared ActivationFlowData, along with both
 * passwords, to the server. On success it records completion in settings, signs in with the same
 * credentials and switches to the authenticated root page. Earlier pages fill that singleton, and
 * it is cleared only after a successful sign-in.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Fentadex.ViewModels.ActivationFlow;
using Fentadex.Model;
using Fentadex.Services;
using Fentadex.Services.Accounts;

namespace Fentadex.ViewModels
{
    public class SetPasswordPageViewModel : BindableBase, INavigationAware
    {
        private readonly INavigationService navigationService;
        private readonly DelegateCommand backCommand;
        private readonly DelegateCommand nextCommand;
        private string password;
        private string confirmPassword;
        private bool isPasswordLongEnough;
        private bool doPasswordsMatch;

        public SetPasswordPageViewModel(INavigationService navigationService)
        {
            if (navigationService == null) throw new ArgumentNullException(nameof(navigationService));
            this.navigationService = navigationService;
            backCommand = new DelegateCommand(ExecuteBack);
            nextCommand = DelegateCommand.FromAsyncHandler(ExecuteNext, CanExecuteNext);
            // Read once at construction, so a later change to OpenedFromUrl does not affect this
            // page.
            CanGoBack = !ActivationFlowData.Instance.OpenedFromUrl;
        }

        public DelegateCommand BackCommand
        {
            get { return backCommand; }
        }

        public DelegateCommand NextCommand
        {
            get { return nextCommand; }
        }

        public bool CanGoBack { get; private set; }

        public string Password
        {
            get { return password; }
            set
            {
                // Each real change re-checks Next and refreshes the hint flags shown to the user.
                if (SetProperty(ref password, value))
                {
                    NextCommand.RaiseCanExecuteChanged();
                    SetPasswordValidityState();
                }
            }
        }

        public string ConfirmPassword
        {
            get { return confirmPassword; }
            set
            {
                if (SetProperty(ref confirmPassword, value))
                {
                    NextCommand.RaiseCanExecuteChanged();
                    SetPasswordValidityState();
                }
            }
        }

        public bool DoPasswordsMatch
        {
            get { return doPasswordsMatch; }
            set { SetProperty(ref doPasswordsMatch, value); }
        }

        public bool IsPasswordLongEnough
        {
            get { return isPasswordLongEnough; }
            set { SetProperty(ref isPasswordLongEnough, value); }
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }


        private void ExecuteBack()
        {
            this.navigationService.GoBack();
        }

        public async Task ExecuteNext()
        {
            // Stored in the shared flow data before the request, so it is kept even if the call
            // fails.
            ActivationFlowData.Instance.Password = Password;

            UserDialogs.Instance.ShowLoading("Setting your password...");

            CompleteSmsActivationFlowResult result;
            try
            {
                result = await AuthApi.CompleteSmsActivationFlowAsync(
                    ActivationFlowData.Instance.EmailOrPhoneNumber,
                    ActivationFlowData.Instance.VerificationCode,
                    this.Password,
                    this.ConfirmPassword);
            }
            catch (Exception e)
            {
                // The early return skips the HideLoading below, so the loading dialog has to be
                // hidden here too.
                UserDialogs.Instance.HideLoading();
                Exceptions.Handle(e);
                return;
            }

            UserDialogs.Instance.HideLoading();

            if (result.Succeeded)
            {
                // Persisted before the automatic sign-in, so the completed activation stays
                // recorded even if sign-in then fails.
                SettingsStore.SerializeToSettings(SettingsStoreKeys.ActivationFlowCompleted, true);
                UserDialogs.Instance.ShowSuccess("Password set!" + Environment.NewLine + "We'll sign you in.",
                    2000);

                // Waits past the two-second success toast before the sign-in loading dialog takes
                // over.
                await Task.Delay(4000);
                await this.SignInAsync();
            }
            else
            {
                await UserDialogs.Instance.AlertAsync(
                    "Something was wrong with what you provided us. Please contact Fentadex support or try again in a little while.",
                    "Something went wrong", "Ok");
            }
        }

        public bool CanExecuteNext()
        {
            if (string.IsNullOrWhiteSpace(Password)) return false;
            if (string.IsNullOrWhiteSpace(ConfirmPassword)) return false;

            // Ordinal comparison, so any difference in case or culture counts as a mismatch.
            if (!string.Equals(Password, ConfirmPassword, StringComparison.Ordinal))
                return false;

            // Example: "abc12" typed twice matches but has only five characters, so Next stays
            // disabled; "abc123" enables it.
            if (Password.Length < 6) return false;
            return true;
        }

        private void SetPasswordValidityState()
        {
            // These are display flags only. Unlike CanExecuteNext they accept whitespace, and two
            // null passwords count as matching.
            IsPasswordLongEnough = this.Password != null && this.Password.Length >= 6;
            DoPasswordsMatch = string.Equals(this.Password, this.ConfirmPassword,
                StringComparison.Ordinal);

            this.NextCommand.RaiseCanExecuteChanged();
        }

        private async Task SignInAsync()
        {
            AnalyticsFacade.Track("Automatic sign in", new Dictionary<string, string> { ["UserName"] = ActivationFlowData.Instance.EmailOrPhoneNumber });

            UserDialogs.Instance.ShowLoading("Signing in...");

            bool succeeded;
            try
            {
                // Signs in with the password just set, so the user is asked for nothing more.
                succeeded = await SignInManager.SignInAsync(ActivationFlowData.Instance.EmailOrPhoneNumber, this.Password);
            }
            catch (Exception e)
            {
                UserDialogs.Instance.HideLoading();
                Exceptions.Handle(e);
                return;
            }

            UserDialogs.Instance.HideLoading();

            if (succeeded)
            {
                // Cleared only on success, because the failure branch below still reads
                // EmailOrPhoneNumber for analytics.
                ActivationFlowData.Instance.Reset();
                RootPageService.SetAuthenticatedRootPage();
            }
            else
            {
                AnalyticsFacade.Track("Sign in error occurred", new Dictionary<string, string> { ["UserName"] = ActivationFlowData.Instance.EmailOrPhoneNumber });

                await UserDialogs.Instance.AlertAsync(
                    "The username and password combination you entered is incorrect.", "Sign in error", "Ok");
            }
        }
    }
}
