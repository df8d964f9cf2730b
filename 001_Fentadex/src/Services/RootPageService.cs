/*
 * Swaps the application's main page between the signed-in master page and a sign-in page inside
 * navigation; the Get methods build new pages on every call without showing them.
 */
namespace Fentadex.Services {
	using Fentadex.Controls;
	using Fentadex.Views;
	using Xamarin.Forms;

	public static class RootPageService {
		public static void SetAuthenticatedRootPage() {
			Xamarin.Forms.Application.Current.MainPage = GetAuthenticatedPage();
		}

		public static void SetUnauthenticatedRootPage() {
			Xamarin.Forms.Application.Current.MainPage = GetUnauthenticatedPage();
		}

		public static Page GetAuthenticatedPage() {
			return new MasterPage();
		}

		public static Page GetUnauthenticatedPage() {
			return new FentadexNavigationPage(new SignInPage());
		}
	}
}
