/*
 * Blocks startup until a user flagged as needing to agree to the terms does so, hiding any
 * progress dialog while asking.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Fentadex.Services.Users;
using Xamarin.Forms;

namespace Fentadex.Services.Application
{
    public static class AgreeToTermsOfServiceStartupTask
    {
        public static async Task RunAsync(IProgressDialog progressDialog)
        {
            if (FentadexApp.CurrentUserProvider.CurrentUser.MustAgreeToTerms)
            {
                progressDialog?.Hide();

                var userClickedOk = false;

                // The negative button opens the terms instead of declining, so the loop repeats
                // until the user agrees.
                while (!userClickedOk)
                {
                    userClickedOk = await UserDialogs.Instance.ConfirmAsync(
                        "We've updated our Terms of Service, so you'll need to agree to them to continue to use Fentadex. By tapping \"I agree\", you are agreeing to the Terms of Service.",
                        "Terms of Service",
                        "I agree",
                        "View Terms of Service",
                        null);

                    if (userClickedOk)
                    {
                        // User agrees
                        await UsersApi.AgreeToTermsOfServiceAsync(FentadexApp.CurrentUserProvider.CurrentUser.Id);
                    }
                    else
                    {
                        // Show terms of service
                        App.PreventRefreshOnResume();
                        Device.OpenUri(new Uri("https://app.example/terms-of-service"));
                    }
                }

                progressDialog?.Show();
            }
        }
    }
}
