/*
 * Drives the master-detail menu, the suggestion box, the profile photo upload and the app's sleep
 * and resume handling. Outcomes are checked both on the phone and on the test server over HTTP.
 * Most tests begin with StartAsJon, which reuses whatever the previous test left when it is still
 * Jon on an idle news page, so tests try to end back on News. Other accounts act through Call and
 * KiraWritesToJon, which sign in separately and talk to the server or its SignalR hub directly.
 * Until polls for results that arrive asynchronously: badges, uploads and lifecycle effects.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.OS;
using Fentadex.Controls;
using Fentadex.Launcher;
using Fentadex.Messages;
using Fentadex.Model;
using Fentadex.Services.Application;
using Fentadex.Services.Channels;
using Fentadex.Services.ChatContainers;
using Fentadex.Services.Http;
using Fentadex.Services.NewsFeed;
using Fentadex.ViewModels;
using Fentadex.Views;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Http;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xunit;

namespace Fentadex.Tests
{
    /// <summary>The menu, the suggestion box, the profile photo and the app's lifecycle.</summary>
    [Collection("app")]
    public class MenuTests
    {
        const string Jon = "jon@northwind.example", Kira = "kira@northwind.example";
        /// <summary>
        /// One client shared by all tests, both for calls made as another device would make them
        /// and for downloading the uploaded photo.
        /// </summary>
        static readonly HttpClient http = new HttpClient();
        readonly AppFixture app;

        public MenuTests(AppFixture app)
        {
            this.app = app;
        }

        Phone Phone => app.Phone;
        /// <summary>
        /// Runs f on the main loop and returns its value; Master, Menu and Shown read Forms pages
        /// and are used inside it.
        /// </summary>
        static T Ui<T>(Func<T> f) => MainLoop.Run(f);
        /// <summary>
        /// Cast to MasterPage, which holds only once signed in; on the sign-in page the cast
        /// throws.
        /// </summary>
        static MasterPage Master => (MasterPage)Xamarin.Forms.Application.Current.MainPage;
        static MenuPage Menu => (MenuPage)Master.Master;
        /// <summary>
        /// The page on top of the detail's navigation stack, i.e. the current section page.
        /// </summary>
        static Page Shown => ((NavigationPage)Master.Detail).CurrentPage;
        static MinimumUserInfo Me => FentadexApp.CurrentUserProvider.CurrentUser;
        /// <summary>
        /// Resolved from DependencyService on each access; the lifecycle test sets Number and waits
        /// for the app to reset it.
        /// </summary>
        static IIconBadge IconBadge => DependencyService.Get<IIconBadge>();

        /// <summary>
        /// Checks before looking at the clock, so a condition true at once returns immediately.
        /// Then it polls every 10 ms and throws TimeoutException after timeoutMs, 10 s by default.
        /// </summary>
        static void Until(Func<bool> condition, int timeoutMs = 10000)
        {
            var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.UtcNow > end) throw new TimeoutException("the condition never held");
                Thread.Sleep(10);
            }
        }

        // Jon on the news page, subscribed: kept from the last test when it left him so, else signed in afresh.
        void StartAsJon()
        {
            // Reuse needs all of these: chat-u10 subscribed, Jon as current user, the menu closed,
            // the news page alone on the stack, and no dialog or busy indicator. Any miss signs in
            // afresh.
            if (ChannelManager.IsSubscribed("chat-u10") && Ui(() => Me?.Email == Jon && Xamarin.Forms.Application.Current.MainPage is MasterPage m && !m.IsPresented && Shown is NewsPage
                && m.Detail.Navigation.NavigationStack.Count == 1) && DialogHost.Current == null && DialogHost.Busy == null)
                return;
            // A fresh sign-in gets back to that state the slow way.
            app.SignIn(Jon);
        }

        void OpenMenuAndTap(string item)
        {
            // Opens the menu only when it is closed, because tapping "menu" toggles it.
            if (!Ui(() => Master.IsPresented)) Phone.Tap("menu");
            Phone.Tap(item);
            // Settle waits for the tap's effects to show before the caller reads the screen.
            Phone.Settle();
        }

        // The count on a menu item's badge as the screen shows it (0: no badge).
        int Badge(string title)
        {
            // Matches a screen line ending in the title, a space and a number: "[7] Chats 3" gives
            // 3. Multiline with \r? accepts either line ending.
            var m = Regex.Match(Phone.Describe(), @"\] " + title + @" (\d+)\r?$", RegexOptions.Multiline);
            // A title with no trailing number means no badge and gives 0.
            return m.Success ? int.Parse(m.Groups[1].Value) : 0;
        }

        /// <summary>
        /// Reads the bracketed target number before kind, e.g. "[4] switch" gives "4"; with no
        /// match the group is empty and "" is returned.
        /// </summary>
        string TargetOf(string kind) => Regex.Match(Phone.Describe(), @"\[(\d+)\] " + kind).Groups[1].Value;

        // A call to the stand-in server as the user would make it from another device.
        string Call(string user, HttpMethod method, string path, Dictionary<string, string> form = null)
        {
            // The address is the server URL plus path; a null form sends no body, otherwise the
            // form is URL-encoded.
            var request = new HttpRequestMessage(method, app.Server.Url + path) { Content = form == null ? null : new FormUrlEncodedContent(form) };
            // A null user sends no Authorization header, which is how Token calls sign-in.
            if (user != null) request.Headers.Authorization = new AuthenticationHeaderValue("Bearer", Token(user));
            // Blocks on the response; EnsureSuccessStatusCode throws on a non-success status, so a
            // failed call fails the test.
            using (var response = http.SendAsync(request).Result)
                return response.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result;
        }

        /// <summary>
        /// Signs in with the fixture's shared password and reads Token from the JSON answer; each
        /// call fetches a new token.
        /// </summary>
        string Token(string user) => (string)JObject.Parse(Call(null, HttpMethod.Post, "/api/auth/sign-in",
            new Dictionary<string, string> { ["UserName"] = user, ["Password"] = AppFixture.Password }))["Token"];

        /// <summary>
        /// The PictureUrl the server keeps for u10, read with Jon's own token.
        /// </summary>
        string ServerPhotoOfJon() => (string)JObject.Parse(Call(Jon, HttpMethod.Get, "/api/users/profile?userId=u10"))["PictureUrl"];

        // Kira starts a chat with Jon from her own phone: her own hub connection, the events the app's sender sends.
        void KiraWritesToJon(string text)
        {
            // Runs on a pool task and waits, so the test thread blocks until both messages are
            // sent and the connection is disposed.
            Task.Run(async () =>
            {
                using (var hub = new HubConnection(app.Server.Url, useDefaultUrl: true))
                {
                    // Authenticated with Kira's token, so the hub sees the messages as hers.
                    hub.Headers.Add("Authorization", "Bearer " + Token(Kira));
                    var proxy = hub.CreateHubProxy("ChannelsHub");
                    await hub.Start(new DefaultHttpClient());
                    // A new container listing u11 and u10 as participants, on the channel
                    // chat-u11.
                    var container = new ChatContainerCreated { UserId = "u11", ParticipatingUserIds = new[] { "u11", "u10" }, Timestamp = DateTimeOffset.UtcNow, ChannelId = "chat-u11" };
                    // The message points at the container through its Id, which is also the
                    // CorrelationId of both channel messages.
                    var message = new ChatMessageSent { ContainerId = container.Id, Content = text, Timestamp = DateTimeOffset.UtcNow, UserId = "u11" };
                    // Sent in order, the container's creation before the message. Each is
                    // serialised into a ChannelMessage whose Discriminator names the event.
                    foreach (var (kind, content) in new (string, object)[] { ("chat-container-created", container), ("chat-message-sent", message) })
                        await proxy.Invoke("AddMessage", new ChannelMessage { CorrelationId = container.Id, Discriminator = kind, Content = Serialization.Serialize(content), ChannelId = "chat-u11" });
                }
            }).Wait();
        }

        // The usage events the app reports (AnalyticsFacade writes them to the debug output).
        sealed class Tracked : TraceListener
        {
            /// <summary>
            /// Locked because trace output can be written from any thread.
            /// </summary>
            public readonly List<string> Events = new List<string>();
            /// <summary>
            /// Output without a line end is ignored, so each event counts only as a whole
            /// WriteLine.
            /// </summary>
            public override void Write(string message) { }
            public override void WriteLine(string message) { lock (Events) Events.Add(message); }
        }

        /// <summary>
        /// Writes the given number of random bytes to a new temp file with a .jpg name and returns
        /// its path; the caller deletes it.
        /// </summary>
        static string NewImage(int bytes)
        {
            var path = Path.Combine(Path.GetTempPath(), "fentadex-photo-" + Guid.NewGuid() + ".jpg");
            var data = new byte[bytes];
            new Random().NextBytes(data);
            File.WriteAllBytes(path, data);
            return path;
        }

        // Menu > photo > "Choose an existing photo" > the file > Accept.
        ProgressDialog ChooseAndAccept(string path)
        {
            OpenMenuAndTap("UserPhotoImage");
            // The source dialog must offer exactly these three answers, in this order.
            Assert.Contains("-- dialog: Choose a photo source -- answer Take a photo | Choose an existing photo | Cancel", Phone.WaitFor("Choose a photo source"));
            Phone.Answer("Choose an existing photo");
            // Waits for the app to ask the phone for a gallery pick before one is supplied.
            Until(() => Phone.PhotoRequest == "pick");
            // The gallery covers the app meanwhile, as on the device.
            Phone.Sleep();
            // The file is handed back while the app sleeps, and Resume then returns to it.
            Phone.Photo(path);
            Phone.Resume();
            // Accept is tapped only once the page's view model allows changing the photo.
            Until(() => Ui(() => ((ProfilePhotoPageViewModel)Shown.BindingContext).CanModifyPhoto));
            Phone.Tap("Accept");
            // Waits for the upload's busy dialog and returns it, so the caller can watch its
            // percentage or cancel it.
            Until(() => DialogHost.BusyTitle == "Uploading photo...");
            return DialogHost.Busy;
        }

        [Fact]
        public void MenuShowsTheUserSwitchesSectionsAndItsBadgesFollowUnreadItems()
        {
            StartAsJon();
            Phone.Tap("menu");
            var screen = Phone.Settle();
            Assert.Contains("Jon Jones", screen);
            Assert.Contains("Northwind", screen);
            // The menu's photo must show the current user's PictureUrl; a source that is not a
            // UriImageSource gives null and fails.
            Assert.Equal(Ui(() => Me.PictureUrl), Ui(() => (Menu.FindByName<ImageCircle>("UserPhotoImage").Source as UriImageSource)?.Uri.ToString()));

            // Every selectable menu item; after each switch exactly one of them may be selected.
            var items = new[] { "NewsMenuPageItem", "MessagesMenuPageItem", "SuggestionBoxMenuPageItem", "SurveysMenuPageItem", "SignOutMenuPageItem" };
            // Each tuple is the title tapped, the page type expected on top and the only item that
            // may be selected. News comes last, so the test ends on it.
            foreach (var (title, page, item) in new[] { ("Chats", "ChatPage", "MessagesMenuPageItem"), ("Suggestion Box", "SuggestionBoxPage", "SuggestionBoxMenuPageItem"),
                ("Surveys", "SurveysPage", "SurveysMenuPageItem"), ("News", "NewsPage", "NewsMenuPageItem") })
            {
                OpenMenuAndTap(title);
                Assert.Equal(page, Ui(() => Shown.GetType().Name));
                // Choosing a section closes the menu.
                Assert.False(Ui(() => Master.IsPresented));
                Assert.Equal(new[] { item }, Ui(() => items.Where(i => Menu.FindByName<MenuPageItem>(i).IsSelected).ToArray()));
            }

            // Tapping the item already selected keeps its page (and the menu open).
            var shown = Ui(() => Shown);
            OpenMenuAndTap("News");
            // Same object: tapping the selected item neither pushes nor creates a page.
            Assert.Same(shown, Ui(() => Shown));

            // s1 is open to everyone; a chat Kira starts arrives unread.
            Until(() => Badge("Surveys") == 1);
            // The Chats badge before the new message; the Guid in the text makes it a new chat
            // each run.
            var unread = Badge("Chats");
            KiraWritesToJon("Lunch at noon? " + Guid.NewGuid());
            // One more unread chat than before, whatever count was there.
            Until(() => Badge("Chats") == unread + 1);
            // With unread items, the menu icon is slideout_active.png.
            Assert.Equal("slideout_active.png", Ui(() => ((FileImageSource)Menu.IconImageSource).File));
            // Closes the menu again for the next test.
            Phone.Tap("menu");
        }

        [Fact]
        public void SuggestionBoxSendsASignedSuggestionTheServerKeepsAndNoEmptyOne()
        {
            StartAsJon();
            OpenMenuAndTap("Suggestion Box");
            Phone.Tap("START");
            Phone.WaitFor("Submit anonymously");
            // Counts the user's chat containers whose Type is not 0; the suggestion sent below
            // must add one.
            int Suggestions() => JArray.Parse(Call(Jon, HttpMethod.Get, "/api/chat-containers")).Count(c => (int)c["Container"]["Type"] != 0);
            var before = Suggestions();

            // Posting with no text keeps the compose page and creates nothing on the server.
            Phone.Tap("Post");
            Assert.Contains("toolbar Post", Phone.Settle());
            Assert.Equal(before, Suggestions());

            var text = "Please add a bike rack. " + Guid.NewGuid();
            // Tapping the switch turns off anonymous submission, after which the page offers to
            // submit under the user's name.
            Phone.Tap(TargetOf("switch"));
            Phone.Type(TargetOf("editor"), text);
            Assert.Contains("Submit as Jon Jones", Phone.Settle());
            // Trace is listened to only around the second Post, where the events for a sent
            // suggestion appear; the listener is removed in finally.
            var tracked = new Tracked();
            Trace.Listeners.Add(tracked);
            try
            {
                Phone.Tap("Post");
                // After the toast, the suggestion box shows its START button again.
                Assert.Contains("[2] button START", Phone.WaitFor("toast: Suggestion sent!"));
            }
            finally { Trace.Listeners.Remove(tracked); }
            // Sent, so leaving the page is no cancelled draft.
            Assert.Contains(tracked.Events, e => e.StartsWith("Track: Compose suggestion sent"));
            // Leaving after sending must not also report a cancelled draft.
            Assert.DoesNotContain(tracked.Events, e => e.Contains("cancelled without sending"));

            // Found on the server by its unique text; Single fails on none and on duplicates.
            var kept = JArray.Parse(Call(Jon, HttpMethod.Get, "/api/chat-containers")).Single(c => (string)c["LastMessage"]?["Message"]["Content"] == text);
            // Stored as a Suggestion container and signed with the user's full name, not
            // anonymously.
            Assert.Equal((int)ChatContainerType.Suggestion, (int)kept["Container"]["Type"]);
            Assert.Equal("Jon Jones", (string)kept["LastMessage"]["User"]["FullName"]);
        }

        [Fact]
        public void ProfilePhotoIsUploadedCompressedWithProgressAndTheMenuShowsItsAddress()
        {
            StartAsJon();
            // 300,000 random bytes; the file downloaded below must equal them byte for byte.
            var path = NewImage(300000);
            var old = Ui(() => Me.PictureUrl);

            var progress = ChooseAndAccept(path);
            // While the photo page is open, no section is selected in the menu.
            Assert.False(Ui(() => Menu.FindByName<MenuPageItem>("NewsMenuPageItem").IsSelected));
            // The current user gets a new PictureUrl once the upload is done, and the dialog
            // reaches 100 percent.
            Until(() => Ui(() => Me.PictureUrl) != old);
            Until(() => progress.PercentComplete == 100);

            var kept = ServerPhotoOfJon();
            // The file the server now serves is the chosen file.
            Assert.Equal(File.ReadAllBytes(path), http.GetByteArrayAsync(kept).Result);
            File.Delete(path);
            Phone.Tap("menu");
            var shown = Ui(() => (Menu.FindByName<ImageCircle>("UserPhotoImage").Source as UriImageSource)?.Uri);
            // Only path and query are compared between the menu image's URI and the server's
            // PictureUrl.
            Assert.Equal(new Uri(kept).PathAndQuery, shown.PathAndQuery);
            Phone.Tap("News");
            Assert.Equal("NewsPage", Ui(() => Shown.GetType().Name));
            // Tapping News selects its item again after the photo page.
            Assert.True(Ui(() => Menu.FindByName<MenuPageItem>("NewsMenuPageItem").IsSelected));
        }

        [Fact]
        public void LifecycleStartSleepResumeAndSkippedResume()
        {
            StartAsJon();
            // Clears any pending PreventRefreshOnResume, so the resume below does refresh.
            App.CheckIfShouldRefreshThenReset();
            // Borrows NewsTests.FirstPageShown: at least 10 posts and an idle news page.
            Until(() => Ui(NewsTests.FirstPageShown));
            Phone.Tap("Load more posts");
            // More than 10 posts, so the trim on sleep can be seen.
            Until(() => Ui(() => AmbientNewsFeedModel.AmbientModel.Count) > 10);

            // Sleep: the feed is trimmed to 10, the subscriptions and the hub connection are dropped.
            Phone.Sleep();
            // Cut back to the first 10, with more still available.
            Assert.Equal(10, Ui(() => AmbientNewsFeedModel.AmbientModel.Count));
            Assert.True(AmbientNewsFeedModel.NewsFeedState.AreMoreAvailable);
            Assert.False(ChannelManager.IsSubscribed("chat-u10"));
            // Reads HubConnectionFactory's private static isInitialized by reflection; false shows
            // the hub connection was dropped.
            Assert.False((bool)typeof(HubConnectionFactory).GetField("isInitialized", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static).GetValue(null));

            // Resume: the visible news page shows loading, chats are reloaded, channels subscribed again, the badge reset.
            var text = "While you were away " + Guid.NewGuid();
            // Written while the app sleeps, so it can reach the app only through the reload on
            // resume.
            KiraWritesToJon(text);
            var news = Ui(() => Shown);
            var busy = false;
            // Remembers whether IsBusy turned true on the news page at any point during the
            // resume.
            news.PropertyChanged += (s, e) => busy |= e.PropertyName == "IsBusy" && news.IsBusy;
            // Set to 5 so that the reset to 0 can be seen.
            IconBadge.Number = 5;
            Phone.Resume();
            // Allows up to 15 s for the resume's work to reset the badge.
            Until(() => IconBadge.Number == 0, 15000);
            Assert.True(busy);
            // The chat written during sleep is in the reloaded chat list.
            Assert.Contains(Ui(() => AmbientChatModel.AmbientModel.ToList()), c => c.LastMessage?.Message.Content == text);
            text = "Now live " + Guid.NewGuid();
            // A second message after resume must arrive live, showing the channel is subscribed
            // again.
            KiraWritesToJon(text);
            Until(() => Ui(() => AmbientChatModel.AmbientModel.Any(c => c.LastMessage?.Message.Content == text)));

            // Once after PreventRefreshOnResume the resume does nothing; the next one refreshes again.
            App.PreventRefreshOnResume(TargetPlatform.Android);
            // This resume follows the prevent, so it is skipped and the badge keeps 5.
            Phone.Sleep();
            IconBadge.Number = 5;
            Phone.Resume();
            Phone.Settle();
            Assert.Equal(5, IconBadge.Number);
            // The following sleep and resume refreshes again and clears the badge.
            Phone.Sleep();
            Phone.Resume();
            Until(() => IconBadge.Number == 0, 15000);

            // Signed out, a resume does nothing; a start resets the icon badge.
            app.SignOut();
            IconBadge.Number = 5;
            Phone.Sleep();
            Phone.Resume();
            // Signed out, the resume stays on the sign-in page and leaves the badge at 5.
            Assert.Contains("== SignInPage ==", Phone.Settle());
            Assert.Equal(5, IconBadge.Number);
            // A fresh launch resets the badge even when signed out.
            app.Launch().Settle();
            Assert.Equal(0, IconBadge.Number);
        }

        [Fact]
        public void CancellingTheUploadKeepsTheOldPhoto()
        {
            StartAsJon();
            var old = Ui(() => Me.PictureUrl);
            var onServer = ServerPhotoOfJon();

            // 6,000,000 random bytes, twenty times the size of the upload that is let finish.
            var path = NewImage(6000000);
            var progress = ChooseAndAccept(path);
            // The busy dialog offers cancelling under this label.
            Assert.Equal("Cancel Upload", progress.CancelText);
            // Calls Cancel until it reports true.
            Until(() => progress.Cancel());
            // The busy dialog closes once the cancel has taken effect.
            Until(() => DialogHost.Busy == null);

            Assert.Equal(old, Ui(() => Me.PictureUrl));
            // Both the app's current user and the server keep the old photo.
            Assert.Equal(onServer, ServerPhotoOfJon());
            File.Delete(path);
            // Back to News, so the next test can reuse the session.
            OpenMenuAndTap("News");
        }

        [Fact]
        public void AcceptWithoutAPhotoUploadsNothing()
        {
            StartAsJon();
            var onServer = ServerPhotoOfJon();
            OpenMenuAndTap("UserPhotoImage");
            Phone.WaitFor("Choose a photo source");
            // Cancelling the source dialog leaves no photo chosen, so Accept has nothing to send.
            Phone.Answer("Cancel");
            Phone.Tap("Accept");
            // No loading indicator appears, and the server keeps the same photo.
            Assert.DoesNotContain("-- loading", Phone.Settle());
            Assert.Equal(onServer, ServerPhotoOfJon());
            OpenMenuAndTap("News");
        }

        [Fact]
        public void RefreshIsPreventedOnlyOnTheNamedPlatformsAndOnlyOnce()
        {
            // Clears any pending prevent, so the checks start from an unset flag.
            App.CheckIfShouldRefreshThenReset();
            App.PreventRefreshOnResume(TargetPlatform.iOS);
            // A prevent for iOS does not apply on Android, so the refresh is still allowed.
            Assert.True(App.CheckIfShouldRefreshThenReset());
            App.PreventRefreshOnResume();
            // Without platform arguments the prevent applies here; the check returns false once
            // and resets the flag.
            Assert.False(App.CheckIfShouldRefreshThenReset());
            // Reset by the previous check, so the refresh is allowed again.
            Assert.True(App.CheckIfShouldRefreshThenReset());
        }
    }
}
