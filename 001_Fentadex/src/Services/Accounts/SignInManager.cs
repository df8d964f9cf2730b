/*
 * Tracks and changes the signed-in state: the stored auth token decides the status, a successful
 * sign-in saves the token into SettingsStore, and sign-out unregisters the device, tells each
 * service to drop its state, stops the hub connection and clears the database and settings.
 * Sign-in failures become a false result rather than exceptions.
 */
using Acr.UserDialogs;
using Fentadex.Services.Channels;
using Fentadex.Services.ChatContainers;
using Fentadex.Services.NewsFeed;
using Fentadex.Services.Surveys;
using Fentadex.Services.Users;
using Fentadex.Services.Application;
using Fentadex.Services.Data;
using Fentadex.Services.Http;
using System;
using System.Threading.Tasks;

namespace Fentadex.Services.Accounts
{
	public static class SignInManager
	{
		public static AuthenticationStatus GetAuthenticationStatus()
		{
			var authToken = SettingsStore.DeserializeFromSettings<AuthToken>(SettingsStoreKeys.AuthToken);

			if (authToken != null)
			{
				// A token within an hour of its Expires time still allows renewal rather than
				// requiring a full sign-in.
				return authToken.IsExpired ? AuthenticationStatus.CanRenewAuthToken : AuthenticationStatus.Authenticated;
			}
			else
			{
				return AuthenticationStatus.NotAuthenticated;
			}
		}

		public static async Task<bool> SignInAsync(string userName, string password)
		{
			if (password == null) throw new ArgumentNullException(nameof(password));
			if (userName == null) throw new ArgumentNullException(nameof(userName));

			try
			{
				var result = await AuthApi.SignInAsync(userName, password);

				// A null response means no token was issued, so nothing is stored.
				if (result == null)
				{
					return false;
				}

				SettingsStore.SerializeToSettings(SettingsStoreKeys.AuthToken, result);

				return true;
			}
			catch (Exception ex)
			{
				AnalyticsFacade.ReportException(ex);

				return false;
			}
		}

		public static async Task SignOutAsync()
		{
			UserDialogs.Instance.ShowLoading("Signing out...");

			try
			{
				// The device is unregistered first, while the auth token still exists. A failure
				// (server unreachable, token refused) is reported and the local sign-out goes on,
				// so the error sink's sign-out does not fail back into itself.
				try { await AuthApi.UnregisterDeviceAsync("Ignored"); } catch (Exception ex) { AnalyticsFacade.ReportException(ex); }

				ChannelManager.NotifySignOut();
				AmbientChatModel.NotifySignOut();
				AmbientNewsFeedModel.NotifySignOut();
				AmbientSurveyModel.NotifySignOut();
				UsersManager.NotifySignOut();

				FentadexApp.NotifySignOut();

				HubConnectionFactory.Teardown();

				FentadexApp.CurrentUserProvider.CurrentUser = null;

				// Settings are cleared last; if any earlier step throws, the remaining steps are
				// skipped and the catch below hides the dialog and passes the error to
				// Exceptions.Handle without rethrowing.
				await FentadexDatabase.DeleteAllDataAsync();

				SettingsStore.NotifySignOut();
			}
			catch (Exception ex)
			{
				UserDialogs.Instance.HideLoading();

				Exceptions.Handle(ex);

				return;
			}

			UserDialogs.Instance.HideLoading();
		}
	}
}
