/*
 * Backs the first activation page, where the user enters an email or phone number and the Next
 * command looks it up with EmployeeHelper.CheckIfEmployeeExists while a loading dialog shows. If
 * no employee matches, the text is stored in ActivationFlowData and the user goes to step 02. An
 * employee with no account status goes to step 25, with the employee and contacts passed as
 * parameters. An employee with an account status only sets accountFound. Lookup failures show an
 * alert instead of navigating.
 */
using System;
using System.Data;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Fentadex.ViewModels.ActivationFlow;

namespace Fentadex.ViewModels
{
    public class ActivationFlowStep01PageViewModel : BindableBase
    {
        readonly INavigationService navigationService;

        readonly DelegateCommand nextCommand;

        readonly DelegateCommand goBackCommand;

        string emailOrPhoneNumber;

        /// <summary>
        /// Once set, ExecuteNext skips the lookup entirely; it is cleared only when
        /// EmailOrPhoneNumber changes to a different value.
        /// </summary>
        bool accountFound;

        public ActivationFlowStep01PageViewModel(INavigationService navigationService)
        {
            if (navigationService == null)
                throw new ArgumentNullException(nameof(navigationService));

            this.navigationService = navigationService;

            this.nextCommand = DelegateCommand.FromAsyncHandler(ExecuteNext, CanExecuteNext);
            this.goBackCommand = new DelegateCommand(ExecuteGoBack);
        }

        public DelegateCommand NextCommand => nextCommand;

        public DelegateCommand GoBackCommand => goBackCommand;

        public string EmailOrPhoneNumber
        {
            get { return this.emailOrPhoneNumber; }
            set
            {
                // SetProperty returns false when the new value equals the old one, so re-assigning
                // the same text keeps accountFound and raises nothing.
                if (base.SetProperty(ref this.emailOrPhoneNumber, value))
                {
                    this.accountFound = false;
                    // Re-checks CanExecuteNext so the button disables as soon as the text becomes
                    // blank or whitespace.
                    this.NextCommand.RaiseCanExecuteChanged();
                }
            }
        }

        async Task ExecuteNext()
        {
            var parameters = new NavigationParameters();

            if (!accountFound)
            {
                // The loading dialog is disposed when this block exits, whether the lookup
                // navigated, returned normally or threw.
                using (Acr.UserDialogs.UserDialogs.Instance.Loading(Resources.PageTitles.Working))
                {
                    try
                    {
                        var result = await Helpers.EmployeeHelper.CheckIfEmployeeExists(emailOrPhoneNumber);
                        // A null employee in Item1 means nothing matched the entered text.
                        switch (result.Item1)
                        {
                            case null:
                                ActivationFlowData.Instance.EmailOrPhoneNumber = emailOrPhoneNumber;
                                await navigationService.Navigate("ActivationFlowStep02Page");
                                break;

                            default:
                                parameters.Add("employee", result.Item1);
                                parameters.Add("employeecontacts", result.Item2);
                                switch (result.Item1.AccountStatus)
                                {
                                    case null:
                                        await navigationService.Navigate("ActivationFlowStep25Page", parameters);
                                        break;
                                    default:
                                        parameters.Add("email", emailOrPhoneNumber);
                                        // From here on, pressing Next does nothing until the user
                                        // edits the text.
                                        accountFound = true;
                                        this.NextCommand.RaiseCanExecuteChanged();
                                        break;
                                }
                                break;
                        }
                    }
                    catch (DuplicateNameException)
                    {
                        // This handler must come before the general Exception handler, which would
                        // otherwise catch it first.
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(Resources.Messages.DuplicateNameExceptionMessage, Resources.MessageTitles.Oops, Resources.Buttons.OK);
                    }
                    catch (Exception)
                    {
                        await Acr.UserDialogs.UserDialogs.Instance.AlertAsync(Resources.Messages.ExceptionMessage, Resources.MessageTitles.Oops, Resources.Buttons.OK);
                    }
                }
            }
        }

        bool CanExecuteNext()
        {
            // Null, empty or whitespace-only input keeps Next disabled.
            return !String.IsNullOrWhiteSpace(this.EmailOrPhoneNumber);
        }

        void ExecuteGoBack()
        {
            this.navigationService.GoBack(false, true);
        }
    }
}
