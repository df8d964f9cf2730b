/*
 * Sets up the app on Prism with the Unity container: it chooses the first page from the sign-in
 * status and the activation flow's opened-from-URL flag, then registers every navigable page and a
 * shared password validator. CreateMainPage returns a set-password page for a signed-out user who
 * arrived by link, and otherwise defers to RootPageService for the signed-in or signed-out root
 * page.
 */
using Acr.UserDialogs;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prism.Unity;
using Fentadex.Controls;
using Fentadex.Services.Accounts;
using Fentadex.Services.Data;
using Fentadex.Services.Users;
using Xamarin.Forms;
using Unity;
using Fentadex.Views;

namespace Fentadex
{
	public class Bootstrapper :  UnityBootstrapper
	{
		public Bootstrapper()
		{
		}

		public override void Run()
		{
			base.Run();
		}

		protected override Page CreateMainPage()
		{
			var status = SignInManager.GetAuthenticationStatus();
			// The URL check comes before the plain status check so that a signed-out user arriving
			// by link sees the set-password step rather than the normal signed-out root page.
			if (ViewModels.ActivationFlow.ActivationFlowData.Instance.OpenedFromUrl) {
				if (status == AuthenticationStatus.NotAuthenticated) {
					// The page is resolved through the container so its dependencies are injected,
					// and it is wrapped in the app's navigation page.
					return new FentadexNavigationPage (Container.Resolve<SetPasswordPage> ());
				} else {
					// A signed-in user who opened a link gets Reset called on the activation data,
					// then falls through to the authenticated root page below.
					ViewModels.ActivationFlow.ActivationFlowData.Instance.Reset ();
				}
			}
			if (status == AuthenticationStatus.NotAuthenticated) {
				return Services.RootPageService.GetUnauthenticatedPage ();
			} else {
				return Services.RootPageService.GetAuthenticatedPage ();
			}
		}

		protected override void RegisterTypes()
		{
			Container.RegisterTypeForNavigation<SignInPage>();
			Container.RegisterTypeForNavigation<ForgotPasswordPage>();
			Container.RegisterTypeForNavigation<NewsPage>();
			Container.RegisterTypeForNavigation<NewsFlashDetailsPage>();
			Container.RegisterTypeForNavigation<ChatPage>();
			Container.RegisterTypeForNavigation<ChatContainerPage>();
			Container.RegisterTypeForNavigation<UserSelectionPage>();
			Container.RegisterTypeForNavigation<SuggestionBoxPage>();
			Container.RegisterTypeForNavigation<ComposeSuggestionPage>();
			Container.RegisterTypeForNavigation<ComposeNewsPostPage>();
			Container.RegisterTypeForNavigation<UserGeneratedItemDetailsPage>();
			Container.RegisterTypeForNavigation<SurveysPage> ();
			Container.RegisterTypeForNavigation<TakeSurveyPage>();
			Container.RegisterTypeForNavigation<QuickPollDetailsPage>();
			Container.RegisterTypeForNavigation<VerifySmsCodePage>();
			Container.RegisterTypeForNavigation<SetPasswordPage>();
			Container.RegisterTypeForNavigation<ActivationFlowStep01Page>();
			Container.RegisterTypeForNavigation <ActivationFlowStep02Page>();
			Container.RegisterTypeForNavigation<ActivationFlowStep25Page>();
			Container.RegisterTypeForNavigation<ViewLikersPage>();
			// One validator instance is registered, so every resolve shares these rules: at least
			// 8 characters, with a digit, a lowercase and an uppercase letter, and no symbol
			// required.
			Container.RegisterInstance (new PasswordValidator () {
				RequiredLength = 8,
				RequireNonLetterOrDigit = false,
				RequireDigit = true,
				RequireLowercase = true,
				RequireUppercase = true,
			});
		}
	}
}
