/*
 * Runs the app's startup sequence at most once per sign-in and lets any number of callers await
 * the same outcome. A lock on the shared sync object guards the started flag and the completion
 * source; the current-user provider is built with that same object. Startup first checks the
 * server's latest version. If an update is required or accepted, the store opens and the startup
 * tasks are skipped; otherwise the startup tasks run, and their success or failure completes the
 * shared task. Signing out clears the flag so the next caller starts again.
 */
using System;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Fentadex.Model;
using Fentadex.Services.Accounts;
using Xamarin.Forms;

namespace Fentadex.Services.Application
{
    public static class FentadexApp
    {
        private static readonly object sync = new object();
        /// <summary>
        /// The provider is handed the same lock object that guards the startup flag and completion
        /// source below.
        /// </summary>
        private static readonly CurrentUserProvider currentUserProvider = new CurrentUserProvider(sync);
        private static bool isStarted;
        /// <summary>
        /// Null until the first start and again after sign-out; StartUpOnceAsync and NotifySignOut
        /// touch it only under the lock.
        /// </summary>
        private static TaskCompletionSource<object> taskCompletionSource;

        public static CurrentUserProvider CurrentUserProvider => currentUserProvider;

        public static async Task StartUpOnceAsync()
        {
            var mustStart = false;
            TaskCompletionSource<object> completion;

            // Only the first caller under the lock creates the completion source and runs startup;
            // the rest skip straight to awaiting it. Each keeps the one it found, which a sign-out
            // meanwhile does not take away.
            lock (sync)
            {
                if (!isStarted)
                {
                    taskCompletionSource = new TaskCompletionSource<object>();
                    isStarted = true;
                    mustStart = true;
                }
                completion = taskCompletionSource;
            }

            if (mustStart)
            {
                // One cancel-enabled dialog is shared by the version check and the startup tasks,
                // and either may hide it.
                var progress = UserDialogs.Instance.Progress("Loading...", null, "Cancel", true);

                // CheckAppVersion returns false only when the user should be sent to the store;
                // true means continue with startup.
                var appIsOutOfDate = !await CheckAppVersion(progress);

                if (appIsOutOfDate == false)
                {
                    try
                    {
                        await ExecuteStartupTasksAsync(progress);
                        completion.TrySetResult(null);
                    }
                    catch (Exception ex)
                    {
                        // Faulting the shared task makes every awaiter, including this caller at
                        // the final await, see the exception. isStarted stays true, so later
                        // callers get the same faulted task until sign-out.
                        completion.TrySetException(ex);

                        Exceptions.Handle(ex);
                    }
                    finally
                    {
                        progress.Hide();
                    }
                }
                else
                {
                    OpenAppStore();
                    // Completed successfully even though no startup task ran, so awaiters proceed;
                    // isStarted also stays true.
                    completion.TrySetResult(null);
                }
            }

            // Rethrows a startup exception to each waiting caller.
            await completion.Task;
        }

        public static void NotifySignOut()
        {
            lock (sync)
            {
                isStarted = false;
                // Callers already awaiting the old source keep their reference; the next
                // StartUpOnceAsync call creates a fresh one.
                taskCompletionSource = null;
            }
        }

        /// <summary>
        /// A failed fetch or a null version counts as up to date, so the version endpoint alone
        /// never stops startup.
        /// </summary>
        private static async Task<bool> CheckAppVersion(IProgressDialog progress)
        {
            AppVersion latestVersion = null;

            try
            {
                latestVersion = await AuthApi.GetLatestVersionAsync();
            }
            catch (Exception exception)
            {
                latestVersion = null;
                AnalyticsFacade.ReportException(exception);
            }

            if (latestVersion == null)
            {
                return true;
            }

            // Example: a server version of 2.1 against an installed 2.0 prompts the user; 2.0
            // against 2.0, or 1.9 against 2.0, goes straight to returning true.
            var version = latestVersion.ToVersion();

            if (version > App.Version)
            {
                progress.Hide();

                // A required update offers only an acknowledgement, so the user is always sent to
                // the store.
                if (latestVersion.IsRequired)
                {
                    await UserDialogs.Instance.AlertAsync(
                        "We have a new version of Fentadex for you! Tap Ok to go to the app store and download a new version of Fentadex.",
                        "Update available");

                    return false;
                }
                else
                {
                    var update = await UserDialogs.Instance.ConfirmAsync(
                        "We have a new version of Fentadex for you! Woudl you like go to the app store and download it?",
                        "Update available",
                        "Yes",
                        "No");

                    // Answering No falls through to return true, and startup continues on the
                    // older version.
                    if (update == true)
                    {
                        return false;
                    }
                }
            }

            return true;
        }

        /// <summary>
        /// Order matters: the startup API call comes first, then terms of service; chat and survey
        /// models load, and this device registers for push, in parallel after the progress dialog is hidden.
        /// </summary>
        private static async Task ExecuteStartupTasksAsync(IProgressDialog progress)
        {
            await CallStartupApiStartupTask.RunAsync();
            // Marks a third of the work done after the startup API call.
            progress.PercentComplete = 33;

            await AgreeToTermsOfServiceStartupTask.RunAsync(progress);
            progress.Hide();

            await Task.WhenAll(
                InitializeAmbientChatModelStartupTask.RunAsync(),
                InitializeAmbientSurveyModelStartupTask.RunAsync(),
                DeviceRegistrationStartupTask.RunAsync());
        }

        private static void OpenAppStore()
        {
            Device.OpenUri(new Uri("https://appdownloads.example/app-store"));
        }
    }
}
