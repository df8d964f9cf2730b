/*
 * Backs a sign-in screen with bound user name, password and busy values and three commands.
 * Sign-in is enabled only while both text values contain non-whitespace characters. Each property
 * change made through SetProperty re-checks that rule. Signing in shows a loading dialog and
 * awaits SignInManager. The outcome is a handled error, an alert for a rejected login, or a switch
 * to the authenticated root page. The other two commands each record an analytics event and
 * navigate to another page.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Fentadex.Services;
using Fentadex.Services.Accounts;

namespace Fentadex.ViewModels
{
    public class SignInPageViewModel : BindableBase
    {
        readonly INavigationService navigationService;
        readonly DelegateCommand showPasswordHelpCommand;
        readonly DelegateCommand signInCommand;
        readonly DelegateCommand activateAccountCommand;
        private string userName;
        private string password;
        private bool isBusy;

        public SignInPageViewModel(INavigationService navigationService)
        {
            if(navigationService == null)
                throw new ArgumentNullException(nameof(navigationService));

            this.navigationService = navigationService;
            this.showPasswordHelpCommand = new DelegateCommand(ExecuteShowPasswordHelp);
            // The async handler performs sign-in, and CanExecuteSignIn decides whether the command
            // is enabled; that check is re-run after each property change through the SetProperty
            // override.
            this.signInCommand = DelegateCommand.FromAsyncHandler(ExecuteSignIn, CanExecuteSignIn);
            this.activateAccountCommand = new DelegateCommand(ExecuteActivateAccount);
        }

        public DelegateCommand ShowPasswordHelpCommand
        {
            get { return this.showPasswordHelpCommand; }
        }

        public DelegateCommand SignInCommand
        {
            get { return this.signInCommand; }
        }

        public DelegateCommand ActivateAccountCommand
        {
            get { return this.activateAccountCommand; }
        }

        public string UserName
        {
            get { return this.userName; }
            set { SetProperty(ref this.userName, value); }
        }

        public string Password
        {
            get { return this.password; }
            set { SetProperty(ref this.password, value); }
        }

        public bool IsBusy
        {
            get { return this.isBusy; }
            set { SetProperty(ref this.isBusy, value); }
        }

        private void ExecuteShowPasswordHelp()
        {
            AnalyticsFacade.Track("Show password help tapped");

            this.navigationService.Navigate("ForgotPasswordPage", null, false, true);
        }

        private async Task ExecuteSignIn()
        {
            bool signInResult;

            AnalyticsFacade.Track("Sign in button tapped");

            UserDialogs.Instance.ShowLoading("Signing in...");

            try
            {
                signInResult = await SignInManager.SignInAsync(this.UserName, this.Password);
            }
            catch (Exception ex)
            {
                // The loading dialog is hidden here too, because the return skips the HideLoading
                // call below; a thrown error therefore leads to no alert and no root-page change.
                UserDialogs.Instance.HideLoading();

                Exceptions.Handle(ex);

                return;
            }

            UserDialogs.Instance.HideLoading();

            if (!signInResult)
            {
                // A false result means the credentials were rejected, and only the user name is
                // attached to the analytics event.
                AnalyticsFacade.Track("Sign in error occurred", new Dictionary<string, string> {{"UserName", this.UserName}});

                await UserDialogs.Instance.AlertAsync("The username and password combination you entered is incorrect.", "Sign in error", "Ok");

                return;
            }

            RootPageService.SetAuthenticatedRootPage();
        }

        private bool CanExecuteSignIn()
        {
            // Both values need at least one non-whitespace character: UserName "bob" with Password
            // "   " yields false, so the command stays disabled.
            return !string.IsNullOrWhiteSpace(this.UserName) &&
                   !string.IsNullOrWhiteSpace(this.password);
        }

        private void ExecuteActivateAccount()
        {
            AnalyticsFacade.Track("Execute SMS flow button tapped");

            this.navigationService.Navigate("ActivationFlowStep01Page", null, false, true);
        }

        protected override bool SetProperty<T>(ref T storage, T value, string propertyName = null)
        {
            // The base call returns false when the new value equals the stored one, so the
            // can-execute notification is raised only on real changes, for any property including
            // IsBusy.
            if (base.SetProperty(ref storage, value, propertyName))
            {
                this.signInCommand.RaiseCanExecuteChanged();

                return true;
            }

            return false;
        }
    }
}
