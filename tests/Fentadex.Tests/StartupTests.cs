/*
 * Checks app start-up. Launching while signed out settles on the sign-in page. Each page name
 * registered with the service locator must resolve to the view class of that name, bound to its
 * matching view model, with its XAML loaded. The page checks run through MainLoop.Run.
 */
using System.Linq;
using Android.OS;
using CommonServiceLocator;
using Xamarin.Forms;
using Xunit;

namespace Fentadex.Tests
{
    [Collection("app")]
    public class StartupTests
    {
        readonly AppFixture app;

        public StartupTests(AppFixture app)
        {
            this.app = app;
        }

        [Fact]
        public void MainActivityStartsTheAppOnTheSignInPage()
        {
            // Signing out first makes the launch land on the sign-in page whatever account an
            // earlier test in the shared fixture left signed in.
            app.SignOut();
            var screen = app.Launch().Settle();

            Assert.Contains("== SignInPage ==", screen);
            Assert.Contains("entry Email or Phone Number", screen);
        }

        [Fact]
        public void EveryRegisteredPageResolvesWithItsViewModelAndXaml()
        {
            var pages = new[]
            {
                "SignInPage", "ForgotPasswordPage", "NewsPage", "NewsFlashDetailsPage", "ChatPage", "ChatContainerPage",
                "UserSelectionPage", "SuggestionBoxPage", "ComposeSuggestionPage", "ComposeNewsPostPage",
                "UserGeneratedItemDetailsPage", "SurveysPage", "TakeSurveyPage", "QuickPollDetailsPage", "VerifySmsCodePage",
                "SetPasswordPage", "ActivationFlowStep01Page", "ActivationFlowStep02Page", "ActivationFlowStep25Page", "ViewLikersPage",
            };
            // Signed in, as the signed-in pages load their data when bound.
            app.SignIn("liam@northwind.example");
            MainLoop.Run(() =>
            {
                foreach (var name in pages)
                {
                    // Pages are looked up by registration name as object and then cast, so a
                    // registration that is not a Page fails at the cast.
                    var page = (Page)ServiceLocator.Current.GetInstance<object>(name);
                    Assert.Equal("Fentadex.Views." + name, page.GetType().FullName);
                    // The ?. turns a missing BindingContext into a null name, so the assertion
                    // reports the mismatch instead of throwing.
                    Assert.Equal("Fentadex.ViewModels." + name + "ViewModel",
                        page.BindingContext?.GetType().FullName);
                    // XAML loaded: the page has its content, or the resources it swaps in as content.
                    Assert.True(page is ContentPage c && (c.Content != null || c.Resources.Count > 0), name);
                }
            });
        }
    }
}
