/*
 * Backs the intro screen with two commands, each of which logs an analytics event and then
 * navigates by page name, one to sign-in and one to SMS code verification.
 */
using System;
using Prism.Commands;
using Prism.Navigation;
using Prism.Mvvm;
using Fentadex.Services;

namespace Fentadex.ViewModels
{
    public class IntroPageViewModel : BindableBase
    {
        private readonly INavigationService navigationService;

        private readonly DelegateCommand signInCommand;
        private readonly DelegateCommand startSmsFlowCommand;

        /// <summary>
        /// A null navigation service is rejected at construction, so neither command can fail later
        /// for lack of one.
        /// </summary>
        public IntroPageViewModel(INavigationService navigationService)
        {
            if (navigationService == null)
            {
                throw new ArgumentNullException(nameof(navigationService));
            }

            this.navigationService = navigationService;

            // Both commands are created once and exposed through read-only properties, so bindings
            // always see the same instances.
            this.signInCommand = new DelegateCommand(this.ExecuteSignIn);
            this.startSmsFlowCommand = new DelegateCommand(this.ExecuteStartSmsFlow);
        }

        public DelegateCommand SignInCommand
        {
            get { return this.signInCommand; }
        }

        public DelegateCommand StartSmsFlowCommand
        {
            get { return this.startSmsFlowCommand; }
        }

        private void ExecuteSignIn()
        {
            AnalyticsFacade.Track("Sign in button tapped - Intro", null);
            this.navigationService.Navigate("SignInPage", null, false, true);
        }

        private void ExecuteStartSmsFlow()
        {
            AnalyticsFacade.Track("Execute SMS flow button tapped - Intro", null);
            this.navigationService.Navigate("VerifySmsCodePage", null, false, true);
        }
    }
}
