/*
 * Drives the page where the user enters the reset code sent to their email or phone. Next sends
 * the code and the stored EmailOrPhoneNumber from ActivationFlowData to the server. A valid code
 * is saved back into that shared data before moving to SetPasswordPage. Wrong codes run a two-try
 * cycle: the first lets the user retry, and the second sends a fresh code and starts the count
 * again. Back leaves the flow without animation.
 */
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using System;
using Xamarin.Forms;
using Fentadex.ViewModels.ActivationFlow;
using Fentadex.Services.Accounts;
using System.Threading.Tasks;
using Acr.UserDialogs;
using System.Globalization;
using Fentadex.Views;

namespace Fentadex.ViewModels
{
    public class ActivationFlowStep02PageViewModel : BindableBase, INavigationAware
    {
        readonly INavigationService navigationService;
        readonly DelegateCommand backCommand;
        readonly DelegateCommand nextCommand;

        string verificationCode;
        /// <summary>
        /// This counts wrong attempts in the current cycle. It starts at 1 so the first failure
        /// shows "Attempt 1 of 2".
        /// </summary>
        int numberOfTries = 1;
        
        public ActivationFlowStep02PageViewModel(INavigationService navigationService)
        {
            if (navigationService == null)
            {
                throw new ArgumentNullException(nameof(navigationService));
            }
            this.navigationService = navigationService;

            backCommand = new DelegateCommand(ExecuteBack);
            // Next stays disabled until CanExecuteNext finds a non-blank code.
            nextCommand = DelegateCommand.FromAsyncHandler(ExecuteNext, CanExecuteNext);
        }

        public DelegateCommand BackCommand { get { return backCommand; } }
        public DelegateCommand NextCommand { get { return nextCommand; } }
        
        public string VerificationCode
        {
            get { return verificationCode; }
            set
            {
                // The command is re-evaluated only when the value actually changes, which keeps
                // the Next button's enabled state in step with the input.
                if (SetProperty(ref verificationCode, value))
                {
                    NextCommand.RaiseCanExecuteChanged();
                }
            }
        }

        public void OnNavigatedTo(NavigationParameters parameters) { }

        public void OnNavigatedFrom(NavigationParameters parameters){}

        void ExecuteBack()
        {
			navigationService.GoBack (false, true); //No animation, Reset Flow
        }

        async Task ExecuteNext()
        {
            Boolean validCode;
            String retryMessage;

            // The loading indicator is hidden on both the error and success paths before any
            // dialog, so it never covers an alert.
            UserDialogs.Instance.ShowLoading("Verifying...");
            try
            {
                var result = await AuthApi.VerifyResetPasswordCodeAsync(ActivationFlowData.Instance.EmailOrPhoneNumber, VerificationCode);
                validCode = result.IsValid;
            }
            catch (Exception ex)
            {
                UserDialogs.Instance.HideLoading();
                Fentadex.Exceptions.Handle(ex);
                return;
            }
            UserDialogs.Instance.HideLoading();

            // Here is a trace. On the first wrong code the alert says "Attempt 1 of 2" with Retry,
            // and the counter becomes 2. On the second, it says "Attempt 2 of 2" with Resend, a
            // new code is requested, and the counter goes back to 1.
            if (!validCode)
            {
                retryMessage = string.Format(CultureInfo.CurrentUICulture, "Attempt {0} of 2", numberOfTries);
                if (numberOfTries > 1)
                {
                    await UserDialogs.Instance.AlertAsync("Something isn't right! The code you entered is incorrect.", retryMessage, "Resend");
                    UserDialogs.Instance.ShowLoading("Sending verification code...");
                    try
                    {
                        await AuthApi.SendResetPasswordCodeAsync(ActivationFlowData.Instance.EmailOrPhoneNumber);
                    }
                    catch (Exception ex)
                    {
                        // If resending fails, the counter stays at 2, so the next wrong code tries
                        // to resend again.
                        UserDialogs.Instance.HideLoading();
                        Fentadex.Exceptions.Handle(ex);
                        return;
                    }
                    UserDialogs.Instance.HideLoading();
                    UserDialogs.Instance.ShowSuccess("Verification code sent!" + Environment.NewLine + "Check your email or wait for a text message.", 2000);
                    numberOfTries = 1;
                }
                else
                {
                    await UserDialogs.Instance.AlertAsync("Something isn't right! The code you entered is incorrect.", retryMessage, "Retry");
                    ++numberOfTries;
                }

                return;
            }

            // The code is copied into shared flow data before navigating so the next page can read
            // it.
            ActivationFlowData.Instance.VerificationCode = VerificationCode;
            navigationService.Navigate("SetPasswordPage", null, false, true);
        }

        bool CanExecuteNext()
        {
            return !string.IsNullOrWhiteSpace(VerificationCode);
        }
    }
}
