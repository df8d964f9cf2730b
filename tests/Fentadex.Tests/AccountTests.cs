/*
 * Tests the account flows (sign-in, sign-out, forgot password, activation by code and by link, and
 * start-up with update and terms prompts) by driving the shared phone from AppFixture. The phone
 * is driven by typing, tapping, answering dialogs and waiting for screen text. Each test then
 * checks what the app keeps in statics and settings: the stored token, the current user, users
 * cached in the local database and channel subscriptions. It also checks what the test server
 * recorded. Every test works the same running app, so each one first signs out or signs in, and
 * the update tests put back the published version in a finally block.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Json;
using System.Text.RegularExpressions;
using System.Threading;
using Acr.UserDialogs;
using Android.OS;
using Fentadex.Model;
using Fentadex.Services;
using Fentadex.Services.Accounts;
using Fentadex.Services.Application;
using Fentadex.Services.Channels;
using Fentadex.Services.ChatContainers;
using Fentadex.Services.Data;
using Fentadex.Services.Surveys;
using Fentadex.Services.Users;
using Fentadex.ViewModels;
using Fentadex.ViewModels.ActivationFlow;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;

namespace Fentadex.Tests
{
    /// <summary>Sign in, sign out, forgot password, activation, activation link, start-up.</summary>
    [Collection("app")]
    public class AccountTests
    {
        /// <summary>
        /// Sign-in names of the server's seeded accounts, each used by the tests that need a user
        /// in that state.
        /// </summary>
        const string Carla = "carla@northwind.example", Dan = "dan@northwind.example", Farid = "farid@northwind.example",
            Hugo = "hugo@northwind.example", Eva = "eva@northwind.example";
        readonly AppFixture app;

        /// <summary>
        /// xUnit passes in the collection's single fixture, so every test in the class works the
        /// same server and phone.
        /// </summary>
        public AccountTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Runs the function on the app's main loop and hands back its result, because the app's
        /// pages and statics are read there.
        /// </summary>
        static T Ui<T>(Func<T> f) => MainLoop.Run(f);
        static T Shown<T>() where T : Page => Ui(() => Platform.ShownPages.OfType<T>().Last());
        /// <summary>
        /// The binding context of the most recently shown page whose context is a T, which lets a
        /// test check command state that the screen text does not show.
        /// </summary>
        static T Vm<T>() where T : class => Ui(() => Platform.ShownPages.Select(p => p.BindingContext).OfType<T>().Last());
        /// <summary>
        /// The token stored under this settings key. The tests expect null after a failed sign-in
        /// or a sign-out, and a stored value otherwise.
        /// </summary>
        static AuthToken Token => SettingsStore.DeserializeFromSettings<AuthToken>("Fentadex.AuthToken");
        static MinimumUserInfo Me => FentadexApp.CurrentUserProvider.CurrentUser;

        /// <summary>
        /// Polls every 50 ms and throws TimeoutException once the deadline (15 s by default) has
        /// passed with the condition still false. The condition always runs at least once.
        /// </summary>
        static void Until(Func<bool> condition, int timeoutMs = 15000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.UtcNow > end) throw new TimeoutException("the condition never held");
                Thread.Sleep(50);
            }
        }

        // The next dialog, which must have this title.
        static PendingDialog Dialog(string title)
        {
            // Blocks up to 15 s for the next dialog, then fails the test unless its title matches
            // exactly.
            var dialog = DialogHost.NextAsync(15000).Result;
            Assert.Equal(title, dialog.Title);
            return dialog;
        }

        /// <summary>
        /// Asks the test server whether it printed this text, which is how device registration and
        /// unregistration are observed.
        /// </summary>
        bool ServerSaid(string text)
        {
            return app.Server.Printed(text);
        }

        /// <summary>
        /// Counts the cached user rows inside a database transaction and blocks until it ends, so
        /// the count is read after the transaction completes.
        /// </summary>
        static int CachedUsers()
        {
            var count = 0;
            FentadexDatabase.RunInTransactionAsync(c => count = c.Table<MinimumUserInfo>().Count()).Wait();
            return count;
        }

        /// <summary>
        /// A six-digit code that differs from the real one: "123456" gives "123457", and "999999"
        /// wraps to 1000000 % 1000000 = 0, which formats as "000000". The code must parse as an
        /// int.
        /// </summary>
        static string WrongCode(string code) => ((int.Parse(code) + 1) % 1000000).ToString("D6");

        /// <summary>
        /// Fills both password fields, which together decide whether NEXT is enabled.
        /// </summary>
        void SetPasswords(string password, string confirm)
        {
            app.Phone.Type("Enter New Password", password);
            app.Phone.Type("Confirm Password", confirm);
        }

        // Sets the new password on the set-password page (Next stays disabled for a short or unmatched one) and waits until signed in.
        void SetPasswordAndSignIn(string password)
        {
            // Captured before typing, so every CanExecute check below reads the same page's view
            // model.
            var vm = Vm<SetPasswordPageViewModel>();
            // Three characters is too short, even when both fields match.
            SetPasswords("abc", "abc");
            Assert.False(vm.NextCommand.CanExecute());
            // A confirmation with one extra character does not match.
            SetPasswords(password, password + "x");
            Assert.False(vm.NextCommand.CanExecute());
            SetPasswords(password, password);
            Assert.True(vm.NextCommand.CanExecute());
            app.Phone.Tap("SET PASSWORD");
            // Setting the password signs in, which can take up to 30 s to reach the news page; the
            // flag shows the activation flow was recorded as completed.
            app.Phone.WaitFor("== NEWS ==", 30000);
            Assert.True(SettingsStore.DeserializeFromSettings<bool>(SettingsStoreKeys.ActivationFlowCompleted));
        }

        // The stand-in server's latest app version, as a release would publish it.
        void PublishVersion(int minor, bool required) =>
            new HttpClient().PutAsJsonAsync(app.Server.Url + "/api/auth/latest-version", new AppVersion { Major = 2, Minor = minor, IsRequired = required })
                .Result.EnsureSuccessStatusCode();

        [Fact]
        public void SignInNeedsBothFieldsRejectsAWrongPasswordAndStoresTheToken()
        {
            // Starts from the sign-in page whatever the previous test left.
            app.SignOut();
            app.Phone.Type("Email or Phone Number", Hugo);
            app.Phone.Tap("SIGN IN");
            // With only the user name filled in, the command stays disabled, so the tap shows no
            // dialog.
            Assert.False(Vm<SignInPageViewModel>().SignInCommand.CanExecute());
            Assert.Null(DialogHost.Current);

            app.Phone.Type("Password", "wrong");
            app.Phone.Tap("SIGN IN");
            Dialog("Sign in error");
            app.Phone.Answer("Ok");
            // After a wrong password the app stays on the sign-in page and stores no token.
            Assert.Contains("== SignInPage ==", app.Phone.Settle());
            Assert.Null(Token);

            app.Phone.Type("Password", AppFixture.Password);
            app.Phone.Tap("SIGN IN");
            app.Phone.WaitFor("== NEWS ==", 30000);
            // A successful sign-in stores a token that is not yet expired.
            Assert.False(Token.IsExpired);

            // The stored token keeps the user signed in when the app starts again.
            app.Phone.Sleep();
            // Stops the app and starts it again without signing in; reaching the news page shows
            // the token was read back.
            app.Launch().WaitFor("== NEWS ==");
        }

        [Fact]
        public void SignOutAsksUnregistersTheDeviceClearsLocalDataAndSignInStartsUpAgain()
        {
            app.SignIn(Hugo);
            // Simulates the push registration intent, which the app reports to the server for the
            // signed-in user.
            app.Phone.Broadcast("com.google.android.c2dm.intent.REGISTRATION", new Dictionary<string, string> { ["registration_id"] = "hugo-phone" });
            Until(() => ServerSaid("registered gcm device hugo-phone of Hugo Hill"));
            // Waits until the current user is set and users are cached, so the later checks that
            // they are cleared mean something.
            Until(() => Me != null && CachedUsers() > 0);
            // Sets this flag so the test can check it is the one setting that survives sign-out.
            SettingsStore.SerializeToSettings(SettingsStoreKeys.ActivationFlowCompleted, true);
            // Signing out while start-up still runs would fail behind the next sign-in, so the
            // test waits for start-up to end first.
            app.WaitForStartUp();

            app.Phone.Tap("menu");
            app.Phone.Tap("Log out");
            Dialog("Sign out");
            // Answering No keeps the session: the user's name is still on the screen.
            app.Phone.Answer("No");
            Assert.Contains("Hugo Hill", app.Phone.Settle());
            app.Phone.Tap("Log out");
            app.Phone.Answer("Yes");
            app.Phone.WaitFor("== SignInPage ==", 30000);

            // The sign-out unregistered the device, dropped the token and current user, emptied
            // the user cache and left the user's notification channel.
            Assert.True(ServerSaid("unregistered gcm device hugo-phone of Hugo Hill"));
            Assert.Null(Token);
            Assert.Null(Me);
            Assert.Equal(0, CachedUsers());
            Assert.False(ChannelManager.IsSubscribed("notifications-user-u8"));
            // Only the activation flag remains in the app's properties, and it still holds true.
            Assert.Equal(new[] { SettingsStoreKeys.ActivationFlowCompleted }, Ui(() => Xamarin.Forms.Application.Current.Properties.Keys.ToArray()));
            Assert.True(SettingsStore.DeserializeFromSettings<bool>(SettingsStoreKeys.ActivationFlowCompleted));

            // Signing in again after a sign-out must run start-up again: the same user, channel
            // subscription and cached users come back.
            app.SignIn(Hugo);
            Until(() => Me?.Id == "u8" && ChannelManager.IsSubscribed("notifications-user-u8") && CachedUsers() > 0);
        }

        [Fact]
        public void ForgotPasswordSendsAVerifiesTheCodeSetsANewPasswordAndSignsIn()
        {
            app.SignOut();
            app.Phone.Tap("Forgot Password?");
            app.Phone.WaitFor("== ForgotPasswordPage ==");
            app.Phone.Type("Email or Phone Number", Farid);
            app.Phone.Tap("NEXT");
            app.Phone.WaitFor("== VerifySmsCodePage ==");
            // The code the server sent for this account's reset, read back from the server.
            var code = app.Server.LastCodeFor("Farid Fox");

            // The off-by-one code is refused with a dialog, and the page stays open for a second
            // try.
            app.Phone.Type("Verification Code", WrongCode(code));
            app.Phone.Tap("NEXT");
            Dialog("Something's not right");
            app.Phone.Answer("Ok");
            app.Phone.Type("Verification Code", code);
            app.Phone.Tap("NEXT");
            app.Phone.WaitFor("== SetPasswordPage ==");
            SetPasswordAndSignIn("Farid-2024");
            // The new password now signs in directly through the sign-in service.
            Assert.True(SignInManager.SignInAsync(Farid, "Farid-2024").Result);
        }

        [Fact]
        public void ActivationTakesStep1sValueResendsACodeAfterTwoMissesAndSignsIn()
        {
            app.SignOut();
            app.Phone.Tap("Activate Account");
            app.Phone.WaitFor("== ActivationFlowStep01Page ==");
            // A phone number instead of an email; step 2 must carry over exactly what step 1 was
            // given.
            app.Phone.Type("Email or Phone Number", "+15550100007");
            app.Phone.Tap("NEXT");
            app.Phone.WaitFor("== ActivationFlowStep02Page ==");
            Assert.Equal("+15550100007", ActivationFlowData.Instance.EmailOrPhoneNumber);

            // The verification code is refused twice. The dialog counts the attempts, offers Retry
            // after the first miss and Resend after the second.
            app.Phone.Type("Verification Code", "000000");
            app.Phone.Tap("VERIFY");
            Dialog("Attempt 1 of 2");
            app.Phone.Answer("Retry");
            app.Phone.Tap("VERIFY");
            Dialog("Attempt 2 of 2");
            app.Phone.Answer("Resend");
            // Resend makes the server issue a code, which is read back and must exist.
            var code = app.Server.LastCodeFor("Grace Green");
            Assert.NotNull(code);

            app.Phone.Type("Verification Code", code);
            app.Phone.Tap("VERIFY");
            app.Phone.WaitFor("== SetPasswordPage ==");
            SetPasswordAndSignIn("Grace-2024");
            // Polls because the current user is set after the news page appears.
            Until(() => Me?.FullName == "Grace Green");
        }

        [Fact]
        public void AnActivationLinkOpensSetPasswordWithNoWayBackAndSignsIn()
        {
            // The user leaves the app and opens the link from the SMS.
            app.SignOut();
            app.Phone.Sleep();
            // A link with only the user name leaves the app on the sign-in page.
            Assert.Contains("== SignInPage ==", app.Launch("fentadex://activate?userName=" + Dan).Settle());

            var code = app.Server.LastCodeFor("Dan Diaz");
            app.Phone.Sleep();
            // With the account's code added, the link opens the set-password page directly.
            app.Launch("fentadex://activate?userName=" + Dan + "&code=" + code).WaitFor("== SetPasswordPage ==");
            // Opened from a link, the page offers no way back. Tapping the toolbar item leaves a
            // single page on the navigation stack and the same page shown.
            Assert.False(Vm<SetPasswordPageViewModel>().CanGoBack);
            app.Phone.Tap("{f060}");
            Assert.Single(Ui(() => ((NavigationPage)Xamarin.Forms.Application.Current.MainPage).Navigation.NavigationStack));
            Assert.Contains("== SetPasswordPage ==", app.Phone.Settle());

            SetPasswordAndSignIn("Dan-2024");
            // Finishing the flow clears the opened-from-link state, so a later activation starts
            // normally.
            Assert.False(ActivationFlowData.Instance.OpenedFromUrl);
            Until(() => Me?.FullName == "Dan Diaz");
        }

        [Fact]
        public void StartUpAsksAboutAnOptionalUpdateAsksForTermsThenLoadsItsData()
        {
            try
            {
                // Publishes version 2.11 as optional, so the next start-up offers an update.
                PublishVersion(11, false);
                app.SignIn(Carla);
                Dialog("Update available");
                // Declining the optional update lets start-up go on to the terms prompt.
                app.Phone.Answer("No");

                Dialog("Terms of Service");
                // Viewing the terms opens the terms page in the browser and then shows the same
                // prompt again.
                app.Phone.Answer("View Terms of Service");
                Until(() => HeadlessPlatform.LastOpenedUri?.ToString() == "https://app.example/terms-of-service");
                Dialog("Terms of Service");
                app.Phone.Answer("I agree");
                // Agreeing is sent to the server, whose profile then no longer asks for it.
                Until(() => !UsersApi.ProfileAsync(null).Result.MustAgreeToTerms);

                // Start-up then loads chats and surveys, caches every user in the user map and
                // subscribes to the user's chat channel.
                Until(() => AmbientChatModel.AmbientModel.Count > 0 && AmbientSurveyModel.AmbientModel.Count > 0);
                Assert.Equal("u3", Me.Id);
                Assert.Equal(UsersManager.UserMap.Count, CachedUsers());
                Assert.True(ChannelManager.IsSubscribed("chat-u3"));
                // The first tap opens the menu to check the user's name, and the second closes it
                // again.
                app.Phone.Tap("menu");
                Assert.Contains("Carla Chen", app.Phone.Settle());
                app.Phone.Tap("menu");
            }
            finally
            {
                // Puts back version 2.10, not required, even when an assertion failed, because the
                // server and app are shared by every later test.
                PublishVersion(10, false);
            }
        }

        [Fact]
        public void ARequiredUpdateStopsStartUpAndOpensTheStore()
        {
            try
            {
                // A required update: answering its dialog opens the store page.
                PublishVersion(11, true);
                app.SignIn(Hugo);
                Dialog("Update available");
                app.Phone.Answer("Ok");
                Until(() => HeadlessPlatform.LastOpenedUri?.ToString() == "https://appdownloads.example/app-store");
                // Gives start-up time to go on, if it were going to, before checking that no user
                // was ever set.
                Thread.Sleep(500);
                Assert.Null(Me);
            }
            finally
            {
                PublishVersion(10, false);
            }
        }

        [Fact]
        public void AResumeAsksForTheUsersChangedSinceTheLastSyncInTheSameWordsOnAPhoneOfAnyLanguage()
        {
            app.SignIn(Eva);
            app.WaitForStartUp();
            App.CheckIfShouldRefreshThenReset();
            app.Phone.Sleep();
            // The last user sync time saved by start-up; it must be set for the resume request to
            // carry it.
            var lastSync = SettingsStore.DeserializeFromSettings<DateTimeOffset>("Fentadex.LastUserSyncTimestamp");
            Assert.NotEqual(DateTimeOffset.MinValue, lastSync);
            // New threads now format with German conventions, so the query must not depend on the
            // phone's culture.
            CultureInfo.DefaultThreadCurrentCulture = new CultureInfo("de-DE");
            try
            {
                using (var sent = new DroidTests.SentRequests())
                {
                    app.Phone.Resume();
                    // Takes the raw lastUserSyncTimestamp value from the start-up request sent on
                    // resume, up to the first whitespace.
                    var query = Regex.Match(sent.WaitFor("/api/mobile/start-up"), @"lastUserSyncTimestamp=(\S*)").Groups[1].Value;
                    // Unescaped and parsed with the invariant culture, the value must give back
                    // the stored time exactly.
                    Assert.Equal(lastSync, DateTimeOffset.Parse(Uri.UnescapeDataString(query), CultureInfo.InvariantCulture));
                }
                // Waits until nothing on the screen is still loading.
                Until(() => !app.Phone.Describe().Contains("(loading)"));
            }
            finally
            {
                // Clears the culture even on failure, so later tests format as before.
                CultureInfo.DefaultThreadCurrentCulture = null;
            }
        }

        [Fact]
        public void AnUnknownAccountIsToldSoByForgotPasswordAndActivation()
        {
            app.SignOut();
            app.Phone.Tap("Forgot Password?");
            app.Phone.WaitFor("== ForgotPasswordPage ==");
            app.Phone.Type("Email or Phone Number", "nobody@northwind.example");
            app.Phone.Tap("NEXT");
            // Forgot password with an unknown account shows this dialog and stays on the page
            // until the user goes back.
            Dialog("That's wasn't right");
            app.Phone.Answer("Ok");
            app.Phone.Back();
            app.Phone.WaitFor("== SignInPage ==");

            app.Phone.Tap("Activate Account");
            app.Phone.WaitFor("== ActivationFlowStep01Page ==");
            app.Phone.Type("Email or Phone Number", "nobody@northwind.example");
            app.Phone.Tap("NEXT");
            // The activation step shows its own dialog, matched here through the app's resource
            // strings rather than literal text.
            Assert.Equal(Resources.MessageTitles.Oops, DialogHost.NextAsync(15000).Result.Title);
            app.Phone.Answer(Resources.Buttons.OK);
            app.Phone.Back();
            app.Phone.WaitFor("== SignInPage ==");
        }
    }
}
