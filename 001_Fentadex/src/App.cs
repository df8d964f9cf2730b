using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Acr.UserDialogs;
using CommonServiceLocator;
using Fentadex.Controls;
using Fentadex.Views;
using Fentadex.Services;
using Fentadex.Services.Accounts;
using Fentadex.Services.Channels;
using Fentadex.Services.ChatContainers;
using Fentadex.Services.Http;
using Fentadex.Services.NewsFeed;
using Fentadex.Services.Surveys;
using Fentadex.Services.Application;
using Fentadex.ViewModels;

namespace Fentadex
{
	public partial class App : Application
	{
		readonly IDictionary<Type, Func<Page, bool, Task>[]> resumeAndViewLists;

		public App()
		{
			InitializeComponent();
			// The dialogs instance is fetched before the bootstrapper runs and kept alive below.
			IUserDialogs userDialogs = UserDialogs.Instance;
			var bootstrapper = new Bootstrapper();
			bootstrapper.Run(this);

			resumeAndViewLists = new Dictionary<Type, Func<Page, bool, Task>[]>
				{
					{
						typeof(NewsPage), new Func<Page, bool, Task>[]
							{ ResumeNewsAndViewAsync, ResumeSurveysAndViewAsync, ResumeChatsAndViewAsync }
					},
					{
						typeof(SurveysPage), new Func<Page, bool, Task>[]
							{ ResumeSurveysAndViewAsync, ResumeNewsAndViewAsync, ResumeChatsAndViewAsync }
					},
					{
						typeof(ChatPage), new Func<Page, bool, Task>[]
							{ ResumeChatsAndViewAsync, ResumeNewsAndViewAsync, ResumeSurveysAndViewAsync }
					},
			};

			// Prevent C# from believing userDialogs is unused.
			GC.KeepAlive(userDialogs);
		}

		protected override void OnSleep()
		{
			base.OnSleep();
			AmbientNewsFeedModel.NotifySleep();
			ChannelManager.NotifySignOut();
			// Connections are closed on every sleep, after the news feed and channels have been
			// notified.
			HubConnectionFactory.Teardown();
		}

		protected override void OnStart()
		{
			base.OnStart();
			ResetIconBadge(); 
		}

		Task ResumeNewsAndViewAsync(Page page, bool isCurrentPage)
		{
			return ShowLoadingIfNeeded(isCurrentPage, page, (p) => AmbientNewsFeedModel.LoadNewPostsAsync());
		}

		Task ResumeSurveysAndViewAsync(Page page, bool isCurrentPage)
		{
			return ShowLoadingIfNeeded(isCurrentPage, page, (p) => AmbientSurveyModel.RefreshAsync());
		}

		Task ResumeChatsAndViewAsync(Page page, bool isCurrentPage)
		{
			return ShowLoadingIfNeeded(isCurrentPage, page, (p) => AmbientChatModel.ReloadAsync());
		}

		async Task ShowLoadingIfNeeded(bool isCurrentPage, Page currentPage, Func<Page, Task> resumeAction)
		{
			if (isCurrentPage)
			{
				currentPage.IsBusy = true;
			}

			try
			{
				await resumeAction(currentPage);
			}
			finally
			{
				// IsBusy is cleared in finally, so a failing reload never leaves the page
				// spinning.
				currentPage.IsBusy = false;
			}
		}

		bool HandleOpenedFromUrl()
		{
			var authenticationStatus = SignInManager.GetAuthenticationStatus();

			// When signed out, the set password page replaces the whole main page, and returning true stops
			// OnResume from refreshing sections behind it.
			if (authenticationStatus == AuthenticationStatus.NotAuthenticated)
			{
				var setPasswordPage = ServiceLocator.Current.GetInstance<SetPasswordPage>();

				// The set password page is special in that we want to bypass everything (including the slide menu) and display the page straight up. Security > UX.
				var wrapper = new FentadexNavigationPage(setPasswordPage);
				Application.Current.MainPage = wrapper;

				return true;
			}

			return false;
		}

		/// <summary>
		/// In case the resume function takes too long to execute, specify platforms to skip resuming refresh for.
		/// Must be set in OnStart() or OnResume() because that's when resume should be prevented.
		/// </summary>
		/// <param name="platforms"></param>
		public static void PreventRefreshOnResume(params TargetPlatform[] platforms)
		{
			// A null or empty array (no platform named) applies to every platform. Otherwise the flag
			// is cleared only when Device.OS is in the list.
			if (platforms != null && platforms.Length > 0 && Array.Exists(platforms, x => x == Device.OS) == false)
			{
				return;
			}

			lock (sync)
			{
				shouldRefresh = false;
			}
		}

		public static bool CheckIfShouldRefreshThenReset()
		{
			lock (sync)
			{
				// Returns the flag as it was, then re-arms it to true, so one
				// PreventRefreshOnResume call suppresses only the next check.
				bool wasRefreshAllowed = shouldRefresh; //if we are still loading the app don't refresh the data
				shouldRefresh = true;
				return wasRefreshAllowed;
			}
		}

		void ResetIconBadge()
		{
			try
			{
				// A badge failure is only reported, so it never stops start-up.
				var iconBadge = ServiceLocator.Current.GetInstance<IIconBadge>();
				iconBadge.Number = 0;
			}
			catch (Exception e)
			{
				AnalyticsFacade.ReportException(e);
			}

		}
	}
}
