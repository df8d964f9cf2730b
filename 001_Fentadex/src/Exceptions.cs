/*
 * Central handler for unexpected exceptions. It reports each exception to analytics, then either
 * signs the user out when an HTTP request failed or shows a generic alert on the main thread. A
 * lock-guarded flag keeps alerts from stacking.
 */
using System;
using System.Net.Http;
using Acr.UserDialogs;
using Xamarin.Forms;
using Fentadex.Services;

namespace Fentadex
{
	public static class Exceptions 
	{
		static readonly object sync = new object();

		static bool alertShown;

		public static void Handle (Exception exception)
		{
			// Execution pauses here only when a debugger is attached, so normal runs are
			// unaffected.
			if (System.Diagnostics.Debugger.IsAttached)
				System.Diagnostics.Debugger.Break ();

			AnalyticsFacade.ReportException(exception);

			// If we can't get to the server, log you out and show message telling the user
			// to try logging into their account again.
			if (exception is HttpRequestException)
			{
				SignOutUserAndShowMessage();
				return;
			}

			// If an alert is already open, later errors are still reported above but shown to no
			// one.
			lock (sync)
			{
				if (alertShown) 
					return;

				alertShown = true;
			}
			
			var message = "Something went wrong. We received your error report so we might reach out to you if we need to. You might want to try again in a little while.";
			Device.BeginInvokeOnMainThread(async () => 
			{
				await UserDialogs.Instance.AlertAsync (message, "Oops! Something's wrong", "Ok");
				// The flag is cleared only after the user dismisses the alert, so the next error
				// can show one again.
				lock (sync) {
					alertShown = false;
				}
			});
		}

		static void SignOutUserAndShowMessage()
		{
			Device.BeginInvokeOnMainThread (async () =>
			{
				await Fentadex.Services.Accounts.SignInManager.SignOutAsync();
			});
			// The sign-out is queued on the main thread while this alert shows at once, so the two
			// may finish in either order. Pressing OK switches to the unauthenticated root page.
			UserDialogs.Instance.Alert(new AlertConfig { Message = "We're having difficulties verifying your Fentadex account so we've logged you out. Try logging in again, or contact support for assistance.",
				Title = "Uh oh! Problems logging in",
				OnOk = RootPageService.SetUnauthenticatedRootPage
			});
		}
	}
}
