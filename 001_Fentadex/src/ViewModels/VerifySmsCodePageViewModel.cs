/*
 * Checks an SMS code for a user name and, if the server accepts it, passes the code on to the
 * password page. The user name comes from navigation, or from a field the page shows when
 * navigation brings none. The verify command is enabled only while both user name and code are
 * non-blank, and the SetProperty override re-evaluates it after every property change. An accepted
 * code is saved in the shared ActivationFlowData, and SetPasswordPageViewModel reads it from
 * there.
 */
using System;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Fentadex.ViewModels.ActivationFlow;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Fentadex.Model;
using Fentadex.Services;
using Fentadex.Services.Accounts;

namespace Fentadex.ViewModels
{
    public class VerifySmsCodePageViewModel : BindableBase, INavigationAware
    {
        private readonly DelegateCommand verifySmsCodeCommand;
        private readonly DelegateCommand goBackCommand;
        private readonly INavigationService navigationService;
        private bool showUserName;
        private string userName;
        private string code;


        public VerifySmsCodePageViewModel(INavigationService navigationService)
        {
            if (navigationService == null)
            {
                throw new ArgumentNullException(nameof(navigationService));
            }

            this.navigationService = navigationService;
            verifySmsCodeCommand = DelegateCommand.FromAsyncHandler(ExecuteVerifySmsCode, CanExecuteVerifySmsCode);
            goBackCommand = new DelegateCommand(ExecuteGoBack);
        }


        public DelegateCommand VerifySmsCodeCommand
        {
            get { return verifySmsCodeCommand; }
        }

        public DelegateCommand GoBackCommand
        {
            get { return goBackCommand; }
        }

        /// <summary>
        /// True means no user name came with navigation, so the page must collect it.
        /// </summary>
        public bool ShowUserName
        {
            get { return showUserName; }
            set { SetProperty(ref showUserName, value); }
        }

        public string UserName
        {
            get { return userName; }
            set { SetProperty(ref userName, value); }
        }

        public string Code
        {
            get { return code; }
            set { SetProperty(ref code, value); }
        }


        public void OnNavigatedTo(NavigationParameters parameters)
        {
            object value;
            // Runs on every arrival, so when a later navigation brings no user name, the old one
            // is cleared and the field is shown again.
            if (parameters.TryGetValue("UserName", out value))
            {
                UserName = (string)value;
                ShowUserName = false;
            }
            else
            {
                UserName = null;
                ShowUserName = true;
            }
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }


        private async Task ExecuteVerifySmsCode()
        {
            UserDialogs.Instance.ShowLoading("Verifying code...");

            VerifySmsCodeResult verifyResult;
            try
            {
                verifyResult = await AuthApi.VerifyResetPasswordCodeAsync(this.UserName, this.Code);
            }
            catch (Exception e)
            {
                // Any exception hides the loading dialog and goes to the shared handler, and then
                // the command simply ends.
                UserDialogs.Instance.HideLoading();
                Exceptions.Handle(e);
                return;
            }
            UserDialogs.Instance.HideLoading();
            if (verifyResult.IsValid)
            {
                AnalyticsFacade.Track("SMS Code verified", null);
                // Saved before navigating because the password page reads the code from the flow
                // data; that page's OnNavigatedTo ignores the parameters below.
                ActivationFlowData.Instance.VerificationCode = Code;
                this.navigationService.Navigate("SetPasswordPage", new NavigationParameters {
                    { "UserName", UserName },
                    { "Code", Code }
                });
            }
            else
            {
                AnalyticsFacade.Track("SMS Code invalid", null);
                // On a rejected code the user stays on this page with the entered values kept for
                // another try.
                await UserDialogs.Instance.AlertAsync("The phone number or code you entered was incorrect or may have expired.\n\nGive it another try or reach out to an admin if you need help.", "Something's not right", "Ok");
            }
        }

        private bool CanExecuteVerifySmsCode()
        {
            // Values that contain only whitespace count as empty.
            return !string.IsNullOrWhiteSpace(UserName) && !string.IsNullOrWhiteSpace(Code);
        }

        private void ExecuteGoBack()
        {
            navigationService.GoBack();
        }

        protected override bool SetProperty<T>(ref T storage, T value, string propertyName = null)
        {
            // Every property setter passes through here, so any real change to UserName, Code or
            // ShowUserName re-checks the verify command; setting a property to the same value does
            // nothing.
            if (base.SetProperty<T>(ref storage, value, propertyName))
            {
                VerifySmsCodeCommand.RaiseCanExecuteChanged();
                return true;
            }

            return false;
        }
    }
}
