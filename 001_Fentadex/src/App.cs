using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;
using Acr.UserDialogs;
using Microsoft.Practices.ServiceLocation;
using Fentadex.Controls;
using Fentadex.Models;
using Fentadex.Services.Account;
using Fentadex.Views;
using Fentadex.Repositories;
using Fentadex.Schema;
using Fentadex.Services;
using Fentadex.Models.Cache;
using Fentadex.Services.Notifications;
using Fentadex.Services.AppSettings;
using Fentadex.Services.Conversations;
using Fentadex.Services.Repositories;
using Fentadex.Services.Accounts;
using Fentadex.Services.Api;
using Fentadex.Services.Channels;
using Fentadex.Services.ChatContainers;
using Fentadex.Services.GroupNavigation;
using Fentadex.Services.Http;
using Fentadex.Services.NavigationMenu;
using Fentadex.Services.NewsFeed;
using Fentadex.Services.Surveys;
using Fentadex.Services.Application;
using Fentadex.ViewModels;
using Fentadex.ViewModels.Channels;
using Fentadex.ViewModels.GroupNavigation;

namespace Fentadex
{
	public partial class App : Application
	{
		readonly IDictionary<Type, Func<Page, bool, Task>[]> resumeAndViewLists;
		static Func<Page, Task> push = (x) => ServiceLocator.Current.GetInstance<IPushViewShortcutModel>().PushAsync(x);
		static Func<Page, Task> pop = (x) => ServiceLocator.Current.GetInstance<IPushViewShortcutModel>().PopAsync(x);

		public App()
		{
			InitializeComponent();
			// The dialogs instance is fetched before the bootstrapper runs and kept alive below.
			IUserDialogs ud = UserDialogs.Instance;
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

			// Prevent C# from believing ud is unused.
			GC.KeepAlive(ud);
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

		protected override async void OnResume()
		{
			// Single throws unless the tree holds exactly one NavigationPage. It is read before
			// any branch below may replace MainPage.
			Page currentPage = MainPage.GetFlattenedDescendants().OfType<NavigationPage>().Single().CurrentPage;

			// A true flag runs the full startup path instead of the ordinary per-section resume.
			if (CheckIfShouldRefreshThenReset())
			{
				await ExecuteStartupTasksAsync(MainPage);
				return;
			}

			if (HandleOpenedFromUrl())
			{
				return;
			}

			await ResumeViewsAsync(currentPage);
		}

		async Task ExecuteStartupTasksAsync(Page currentPage)
		{
			var signInManager = ServiceLocator.Current.GetInstance<ISignInManager>();
			var amIOldEnough = await signInManager.AmIOldEnough();

			// A sign-in below the age check signs out and skips every refresh.
			if (amIOldEnough == false)
			{
				signInManager.SignOut();
				return;
			}

			// With posts already cached, only the news section is reloaded here.
			if (currentPage is NextGenNewsPage && AmbientNewsFeedModel.HasCachedPosts)
			{
				ResumeNewsAndViewAsync(currentPage, true);
				return;
			}

			if (currentPage is SurveysPage)
			{
				ResumeSurveysAndViewAsync(currentPage, true);
				return;
			}

			if (currentPage is ChatPage)
			{
				// This typically executes when a push notification is received.
				ResumeChatsAndViewAsync(currentPage, true);
				return;
			}

			if (currentPage is NextGenNewsPage)
			{
				ResumeNewsAndViewAsync(currentPage, true);
				ResumeSurveysAndViewAsync(currentPage, false);
				ResumeChatsAndViewAsync(currentPage, false);
				return;
			}

			// For any other page the feed reloads and the main page is rebuilt around a fresh news
			// page.
			AmbientNewsFeedModel.ReloadNewsFeed();
			var newsPage = ServiceLocator.Current.GetInstance<NextGenNewsPage>();

			MainPage = new FentadexMainPage(newsPage);
		}

		async Task ResumeViewsAsync(Page currentPage)
		{
			Func<Page, bool, Task>[] resumeFunctions;

			// The lookup uses the exact runtime type, so a subclass of a listed page falls through
			// to the default order.
			if (resumeAndViewLists.TryGetValue(currentPage.GetType(), out resumeFunctions))
			{
				// The first entry is the visible section, the only one shown as busy. The others
				// follow in sequence, each awaited before the next starts.
				await resumeFunctions[0](currentPage, true);
				await resumeFunctions[1](currentPage, false);
				await resumeFunctions[2](currentPage, false);
			}
			else
			{
				// An unlisted page refreshes news first, then surveys, then chats.
				await ResumeNewsAndViewAsync(currentPage, true);
				await ResumeSurveysAndViewAsync(currentPage, false);
				await ResumeChatsAndViewAsync(currentPage, false);
			}
		    
		}

		Task ResumeNewsAndViewAsync(Page page, bool isCurrentPage)
		{
			return ShowLoadingIfNeeded(isCurrentPage, page, (p) => AmbientNewsFeedModel.LoadNewPostsAsync());
		}

		Task ResumeSurveysAndViewAsync(Page page, bool isCurrentPage)
		{
			return ShowLoadingIfNeeded(isCurrentPage, page, (p) =>
			{
				var surveysLeft = ServiceLocator.Current.GetInstance<ISurveysLeft>();
				return surveysLeft.UpdateAsync();
			});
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

			// An insufficient sign-in replaces the whole main page, and returning true stops
			// OnResume from refreshing sections behind it.
			if (authenticationStatus == AuthenticationStatus.IsInsufficient)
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
			// A null array applies to every platform. Otherwise the flag is cleared only when
			// Device.OS is in the list.
			if (platforms != null && Array.Exists(platforms, x => x == Device.OS) == false)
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
				bool shouldReset = shouldRefresh; //if we are still loading the app don't refresh the data
				shouldRefresh = true;
				return shouldReset;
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
