/*
 * When the app resumes, this decides whether to rerun startup work and, if so, runs it against the
 * page currently shown in the detail navigation stack. A URL-driven activation is handled first
 * and ends the resume when it is handled; otherwise the activation state is reset. The method then
 * stops if there is no user, no authentication or no pending refresh. ExecuteStartupTasksAsync
 * calls the startup API, reloads the views registered for the page type, and runs the
 * terms-of-service task, in that order. The page's IsBusy is set for the duration and cleared on
 * both the success and the failure path.
 */
using System;
using System.Linq;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fentadex.Controls;
using Fentadex.Services;
using Fentadex.Services.Accounts;
using Fentadex.Services.Surveys;
using Fentadex.ViewModels;
using Fentadex.ViewModels.ActivationFlow;
using Fentadex.Views;
using Fentadex.Services.Application;

[assembly: XamlCompilation(XamlCompilationOptions.Compile)]

namespace Fentadex
{
    public partial class App
    {
        public static readonly Version Version = new Version(2, 10, 0);

        private static readonly object sync = new object();
        private static volatile bool shouldRefresh = true;

		protected override async void OnResume()
		{
		    base.OnResume();

		    if (ActivationFlowData.Instance.OpenedFromUrl)
		    {
		        var handled = HandleOpenedFromUrl();

		        if (handled == false)
		        {
		            ActivationFlowData.Instance.Reset();
		        }
		        else
		        {
		            return;
		        }
		    }

		    if (FentadexApp.CurrentUserProvider.CurrentUser == null)
		    {
                return;				
			}

            if (SignInManager.GetAuthenticationStatus() == AuthenticationStatus.NotAuthenticated)
            {
                return;
            }

		    // Returning here skips the startup work and leaves IsBusy untouched, since IsBusy is
		    // only set further down.
		    if (!CheckIfShouldRefreshThenReset())
		    {
		        return;
		    }

		    var masterPage = Application.Current.MainPage as MasterDetailPage;
		    var detailPage = masterPage?.Detail as FentadexNavigationPage;
		    var page = detailPage?.CurrentPage;

            if (page == null)
            {
                return;
            }

		    page.IsBusy = true;

			try
			{
			    await ExecuteStartupTasksAsync(page);
			}
			catch (Exception ex)
			{
				Exceptions.Handle(ex);
				// IsBusy must be cleared here as well, because this return skips the badge reset
				// and the IsBusy reset below.
				page.IsBusy = false;
				return;
			}

			ResetIconBadge();
			page.IsBusy = false;
		}

        private async Task ExecuteStartupTasksAsync(Page currentPage)
        {
            await CallStartupApiStartupTask.RunAsync();
            await ResumeViewsAsync(currentPage);
            await AgreeToTermsOfServiceStartupTask.RunAsync(null);
        }

        private async Task ResumeViewsAsync(Page currentPage)
        {
            // Check if this page type should be triggered.
            Type currentPageType = currentPage.GetType();
            // Page types with no registered list get no view reload, but the terms-of-service task
            // still runs afterwards.
            if (resumeAndViewLists.ContainsKey(currentPageType))
            {
                // Only the first task in the list is told it is the current page, so only that
                // task's load marks the page busy.
                var tasks = resumeAndViewLists[currentPageType]
					.Select((task, index) => task(currentPage, index == 0));

                await Task.WhenAll(tasks);
            }
		}

        private static async Task NavigateAndShowProgress(Page currentPage, Func<Page, Task> resumeAction, bool isCurrentPage)
        {
            var progressDialog = UserDialogs.Instance.Loading("Loading...");
            
            try
            {
                await resumeAction(currentPage);
            }
            catch (Exception ex)
            {
                // A failed resume action is shown as an alert rather than rethrown, so the
                // awaiting Task.WhenAll sees no fault and the focus and terms steps still run.
                UserDialogs.Instance.Alert(ex.Message);
            }

            (currentPage as ContentPageBase)?.FocusNearestInput();

            try
            {
                if (isCurrentPage)
                {
                    await AgreeToTermsOfServiceStartupTask.RunAsync(null);
                }
            }
            finally
            {
                // The finally block closes the loading dialog even when the terms-of-service task
                // throws.
                progressDialog.Hide();
            }
		}

}
}
