/*
 * Loads a test's detail when the page is built and keeps the current user's pass entry from it. On
 * a tap it sends that entry to be completed, then marks the user as passed and goes home. Both
 * service calls show a spinner and resume on the UI thread through one shared helper.
 */
using System.Threading.Tasks;
using Acr.UserDialogs;
using Prism.Services;
using Fentadex.Helpers;
using Fentadex.Models;
using Fentadex.Services;
using Xamarin.Forms;

namespace Fentadex.Views
{
    public partial class TestViewPage : ContentPageBase
    {
        readonly IServiceRepository _serviceManager;
        readonly IUserDialogs _userDialog;
        readonly IPageDialogService _alertService;

        /// <summary>
        /// Set only when the fetched test has an entry for userID.
        /// </summary>
        Test userPassTest;
        int userID;

        public TestViewPage ()
        {
            InitializeComponent ();
            _serviceManager = ServiceRepository.Instance;
            _userDialog = UserDialogs.Instance;
            _alertService = DependencyService.Get<IPageDialogService>();

            userID = SettingsImplementation.UserID;
            _userDialog.ShowLoading ("Loading");
            // The helper captures the synchronization context that is current here, in the
            // constructor, so OnTestRetrieved runs back on that context.
            ContinueOnUiThread (_serviceManager.GetTestDetail(), OnTestRetrieved);
        }

        // The result goes to onResult on the UI thread; a failed or cancelled call hides the
        // spinner and is reported.
        private void ContinueOnUiThread<T> (Task<T> call, System.Action<T> onResult)
        {
            call.ContinueWith (task => {
                if (task.Status == TaskStatus.RanToCompletion) {
                    onResult (task.Result);
                } else {
                    _userDialog.HideLoading ();
                    // A faulted task reports its first inner exception; a cancelled one has no
                    // exception, so a TaskCanceledException wrapping the task is reported instead.
                    Exceptions.Handle (task.Exception?.InnerException ?? new TaskCanceledException (task));
                }
            }, TaskScheduler.FromCurrentSynchronizationContext ());
        }

        private void OnTestRetrieved (Test test)
        {
            _userDialog.HideLoading ();
            var passTest = test.GetUserPassTest (userID);

            if (passTest != null)
                userPassTest = passTest;
            else
                _alertService.DisplayAlertAsync ("Error", "User testPass entry not found", "ok");
        }

        void Handle_CompleteTest_Tapped (object sender, System.EventArgs e)
        {
            _userDialog.ShowLoading ("Please wait");
            ContinueOnUiThread (_serviceManager.CompleteUserTest (userPassTest), OnCompleteUserTest);
        }

        void OnCompleteUserTest (User user)
        {
            _userDialog.HideLoading ();

            if (user == null) {
                DisplayAlert ("Error", "User not found", "ok");
                return;
            }

            Helpers.ProfileHelper.TestPassed (user);

            // DisplayAlert is not awaited, so Gohome runs while the alert is still showing.
            DisplayAlert ("Alert", "Continue to answer other user surveys", "ok");

            Gohome ();
        }
    }
}
