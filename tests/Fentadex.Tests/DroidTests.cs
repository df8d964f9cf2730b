/*
 * Exercises the Android side of the shared app on the test device. It checks the typefaces and
 * ContentDescriptions that renderers give shown views, the custom entry and editor renderers, and
 * the GCM registration and message broadcasts. It also covers the boot wake lock and
 * MainActivity's startup work. Views come from walking the shown pages on the main loop and are
 * mapped to native views through Platform. SentRequests captures the requests the app sends from
 * HttpClient's DiagnosticListener events. The tests share one app through the "app" collection, so
 * state carries between them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Threading;
using Android.App;
using Android.Content;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Widget;
using Fentadex.Controls;
using Fentadex.Droid;
using Fentadex.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using AColor = Android.Graphics.Color;
using Application = Android.App.Application;
using ListView = Xamarin.Forms.ListView;
using Button = Xamarin.Forms.Button;

namespace Fentadex.Tests
{
    /// <summary>The Android head's jobs on the stand-in device: fonts, StyleIds, renderers, push, MainActivity.</summary>
    [Collection("app")]
    public class DroidTests
    {
        /// <summary>
        /// The account each signed-in test here uses; it is signed in again at the start of each
        /// such test, since other tests in this class sign out.
        /// </summary>
        const string User = "liam@northwind.example";
        /// <summary>
        /// Broadcasts with these actions drive the push receiver in the tests below: Registration
        /// carries registration_id, Receive carries message.
        /// </summary>
        const string Registration = "com.google.android.c2dm.intent.REGISTRATION", Receive = "com.google.android.c2dm.intent.RECEIVE";
        /// <summary>
        /// Fixture injected by xUnit for the "app" collection; it owns the phone, sign-in and
        /// launch, so what one test leaves behind is what the next one finds.
        /// </summary>
        readonly AppFixture app;

        public DroidTests(AppFixture app)
        {
            this.app = app;
        }

        /// <summary>
        /// Read through the application context on each access, so both reflect what the app has
        /// posted or acquired up to that moment.
        /// </summary>
        static NotificationManager Notifications => (NotificationManager)Application.Context.GetSystemService(Context.NotificationService);
        static PowerManager Power => (PowerManager)Application.Context.GetSystemService(Context.PowerService);

        // Every element of the shown pages, list cells' views included.
        static List<VisualElement> Shown() => MainLoop.Run(() => Platform.ShownPages.SelectMany(Tree).OfType<VisualElement>().Distinct().ToList());

        /// <summary>
        /// Depth-first walk that yields the element itself and then its logical children. A
        /// ListView's cells are not logical children, so its templated ViewCells are added and
        /// their View subtrees walked too. Cells of any other kind are skipped.
        /// </summary>
        static IEnumerable<Element> Tree(Element e) => new[] { e }
            .Concat(((IElementController)e).LogicalChildren.SelectMany(Tree))
            .Concat(e is ListView l ? ((ITemplatedItemsView<Cell>)l).TemplatedItems.OfType<ViewCell>().SelectMany(c => Tree(c.View)) : new Element[0]);

        /// <summary>
        /// Casts with as, so a native view of another type gives null rather than throwing.
        /// </summary>
        static T Native<T>(VisualElement e) where T : class => MainLoop.Run(() => Platform.GetNativeView(e) as T);

        // The native view ViewInitialized hands on: a renderer's control, else the stand-in view.
        static Android.Views.View NativeOf(VisualElement e) => MainLoop.Run(() => Platform.GetNativeView(e) is var v && v is IVisualElementRenderer r ? r.Control ?? v : v);

        /// <summary>
        /// Converts a Forms hex colour to the Android colour the renderers set, so the asserts
        /// compare values of one type; "#FFFFFF" becomes opaque white.
        /// </summary>
        static AColor Hex(string hex) => Color.FromHex(hex).ToAndroid();

        [Fact]
        public void ShownViewsGetTheirTypefacesAndStyleIdsAsContentDescriptions()
        {
            app.SignIn(User);
            app.Phone.WaitFor("NEWS FLASH");
            // Font names the app ships: the files at the asset root with their extension dropped,
            // e.g. "Lato-Light.ttf" gives "Lato-Light".
            var fonts = Application.Context.Assets.List("").Select(Path.GetFileNameWithoutExtension).ToList();
            var checkedText = 0;

            foreach (var view in Shown())
            {
                // Every shown element must map to a native view; an element without one fails
                // here, before the StyleId or typeface checks.
                var native = NativeOf(view);
                Assert.NotNull(native);
                // Only elements with a StyleId are checked, and their ContentDescription must
                // equal it exactly.
                if (view.StyleId != null)
                    Assert.Equal(view.StyleId, native.ContentDescription);
                // Typefaces are checked only for Label, Button and Entry; every other element
                // stops after the StyleId check.
                if (!(view is Label || view is Button || view is Entry)) continue;
                // Entries are expected in Lato-Light whatever their FontFamily; labels and buttons
                // use their own FontFamily.
                var family = view is Entry ? "Lato-Light" : view is Label l ? l.FontFamily : ((Button)view).FontFamily;
                // A family with no matching asset, null included, must fall back to Lato-Regular:
                // FontFamily "Arial" with no Arial file expects "Lato-Regular.ttf". The native
                // view must be a TextView, and a view without a typeface gives null and fails the
                // compare.
                Assert.Equal((fonts.Contains(family) ? family : "Lato-Regular") + ".ttf", Assert.IsAssignableFrom<TextView>(native).Typeface?.Source);
                checkedText++;
            }
            // Requires more than 50 checked text views, so a walk that reached too few views
            // fails; the message reports how many were checked.
            Assert.True(checkedText > 50, checkedText + " text views");
        }

        [Fact]
        public void SignInAndActivationEntriesGetWhiteTextAndUnderlineAGreyHintAndCentredText()
        {
            // Signed out first, so the shown page is the sign-in page with its entries.
            app.SignOut();
            AssertSignInEntries("SignInPage");
            app.Phone.Tap("Activate Account");
            app.Phone.WaitFor("== ActivationFlowStep01Page ==");
            AssertSignInEntries("ActivationFlowStep01Page");
            app.Phone.Back();
            app.Phone.WaitFor("== SignInPage ==");
        }

        void AssertSignInEntries(string page)
        {
            var entries = Shown().OfType<SignInPageExtendedEntry>().ToList();
            // Assert.Contains(sub, text) checks that the page argument contains the type name of
            // the last shown page, so the entries found belong to the page meant.
            Assert.Contains(MainLoop.Run(() => Platform.ShownPages.Last().GetType().Name), page);
            Assert.NotEmpty(entries);
            foreach (var entry in entries)
            {
                // Native must give the custom renderer; its Control is the native text field whose
                // colours, filter, gravity and typeface are checked below.
                var text = Native<SignInPageExtendedEntryRenderer>(entry).Control;
                Assert.Equal(Hex("#FFFFFF"), text.TextColor);
                // The background is tinted white with PorterDuff SrcIn, which recolours the
                // underline while keeping its shape.
                Assert.Equal(Hex("#FFFFFF"), text.Background.ColorFilter);
                Assert.Equal(Android.Graphics.PorterDuff.Mode.SrcIn, text.Background.FilterMode);
                Assert.Equal(Hex("#AFAFAF"), text.HintTextColor);
                // GravityFlags.Center centres the text both horizontally and vertically.
                Assert.Equal(Android.Views.GravityFlags.Center, text.Gravity);
                Assert.Equal("Lato-Light.ttf", text.Typeface?.Source);
            }
        }

        [Fact]
        public void AnExtendedEditorGetsItsBorderAndScrollingAlsoWhenTheyChange()
        {
            app.SignIn(User);
            app.Phone.Tap("New");
            app.Phone.WaitFor("== COMPOSE POST ==");
            // Single: the compose page must hold exactly one ExtendedEditor.
            var editor = Shown().OfType<ExtendedEditor>().Single();
            var renderer = Native<ExtendedEditorRenderer>(editor);
            // The editor's first look: a white fill with a #EAE7E7 stroke of 2 and a corner radius
            // of 6 on the native drawable.
            AssertBorder(renderer, Hex("#EAE7E7"), 2, 6);
            Assert.False(renderer.Control.VerticalScrollBarEnabled);

            // Changed on the main loop after the first render. Checking the same renderer object
            // afterwards shows it follows the changes, not only its initial values.
            MainLoop.Run(() => { editor.BorderColor = Color.Red; editor.BorderThickness = 3; editor.CornerRadius = 4.5; editor.IsScrollEnabled = true; });
            // The expected native values are twice the Forms ones: thickness 3 gives a stroke of
            // 6, and radius 4.5 gives 9.
            AssertBorder(renderer, Hex("#FF0000"), 6, 9);
            Assert.True(renderer.Control.VerticalScrollBarEnabled);
            app.Phone.Back();
            app.Phone.WaitFor("== NEWS ==");
        }

        static void AssertBorder(ExtendedEditorRenderer renderer, AColor color, int stroke, float radius)
        {
            // IsType demands exactly a GradientDrawable as the editor's background, not a
            // subclass.
            var border = Assert.IsType<GradientDrawable>(renderer.Control.Background);
            // The fill stays white whatever BorderColor is set to.
            Assert.Equal(Hex("#FFFFFF"), border.Color);
            Assert.Equal(color, border.StrokeColor);
            Assert.Equal(stroke, border.StrokeWidth);
            Assert.Equal(radius, border.CornerRadius);
        }

        [Fact]
        public void BootTakesAPartialWakeLockThatMyIntentServiceReleases()
        {
            // BOOT_COMPLETED goes to the receiver, which takes the wake lock and hands the work to
            // MyIntentService.
            app.Phone.Broadcast(Intent.ActionBootCompleted);

            // Assert.Single fails if no lock or more than one lock carries this tag, counting
            // locks from earlier boot broadcasts in the shared app.
            var wakeLock = Assert.Single(Power.WakeLocks, l => l.Tag == "My WakeLock Tag");
            Assert.Equal(WakeLockFlags.Partial, wakeLock.Flags);
            // By the time Broadcast returns, the lock must already be released again.
            Assert.False(wakeLock.IsHeld);
            // A Release without its Acquire would have failed the service.
            Assert.True(IntentService.Work.IsCompletedSuccessfully);
        }

        [Fact]
        public void ARegistrationIntentRegistersTheDeviceAndAnEmptyIdIsSkipped()
        {
            app.SignIn(User);
            using (var sent = new SentRequests())
            {
                // The empty registration_id is broadcast before the real one; only the second may
                // lead to a request.
                app.Phone.Broadcast(Registration, new Dictionary<string, string> { ["registration_id"] = "" });
                app.Phone.Broadcast(Registration, new Dictionary<string, string> { ["registration_id"] = "liam-gcm-7" });

                // WaitFor returns the first recorded line containing the token. The whole line,
                // form body and status included, must match.
                Assert.Equal("POST /api/auth/register-device Platform=gcm&DeviceToken=liam-gcm-7 -> OK", sent.WaitFor("DeviceToken=liam-gcm-7"));
                // An empty token would be recorded as "...DeviceToken= -> OK", because the body is
                // followed by a space before the arrow, so "DeviceToken= " finds it.
                Assert.DoesNotContain(sent.All, r => r.Contains("DeviceToken= "));
            }
        }

        [Fact]
        public void SigningInRegistersThisDevicesGcmToken()
        {
            // Requests are recorded only after SentRequests subscribes, which is why SignIn runs
            // inside the using block.
            using (var sent = new SentRequests())
            {
                app.SignIn(User);

                // \w+ requires a non-empty token of word characters, and the anchors require the
                // whole line to match.
                Assert.Matches(@"^POST /api/auth/register-device Platform=gcm&DeviceToken=\w+ -> OK$", sent.WaitFor("/register-device"));
            }
        }

        [Fact]
        public void AMessageIntentPostsTheFentadexAlertAndTappingItOpensTheApp()
        {
            // Two messages in a row; the checks below expect the second to replace the first as
            // notification 1.
            app.Phone.Broadcast(Receive, new Dictionary<string, string> { ["message"] = "Fire drill at 3" });
            app.Phone.Broadcast(Receive, new Dictionary<string, string> { ["message"] = "Fire drill moved to 4" });
            try
            {
                var screen = app.Phone.Describe();
                Assert.Contains("-- notification 1: Fentadex Alert: Fire drill moved to 4", screen);
                Assert.DoesNotContain("Fire drill at 3", screen);
                var alert = Notifications.Posted[1];
                // The alert's text is the second message alone.
                Assert.Equal("Fire drill moved to 4", alert.ContentText);

                // Tapping the notification must start the app through its launcher intent:
                // ACTION_MAIN with CATEGORY_LAUNCHER.
                app.Phone.TapNotification(1);
                Assert.Equal(Intent.ActionMain, app.Phone.Activity.Intent.Action);
                Assert.Contains(Intent.CategoryLauncher, app.Phone.Activity.Intent.Categories);
                // Which page appears depends on whether a user is still signed in from earlier
                // tests, so either title is accepted.
                Assert.Matches("== (SignInPage|NEWS) ==", app.Phone.Settle());
            }
            finally
            {
                // Cancelled in finally, so no alert stays posted for later tests, even when an
                // assertion fails.
                Notifications.Cancel(1);
            }
        }

        [Fact]
        public void MainActivitySetsUpCrashReportingAndFontsBeforeTheAppLoadsAndClearsTheActionBarIcon()
        {
            app.SignOut();
            // Launch starts the activity afresh and returns the phone for it; the checks below
            // read state set during that startup.
            var phone = app.Launch();

            // The key Xamarin.Insights holds must equal this literal, showing crash reporting was
            // set up before the first page loaded.
            Assert.Equal("YOUR_INSIGHTS_API_KEY", Xamarin.Insights.ApiKey);
            // The first page's views were given typefaces as it was first shown.
            Assert.All(Shown().OfType<Label>(), l => Assert.NotNull(Native<TextView>(l).Typeface));
            // The action bar icon must be a ColorDrawable whose ARGB is 0, fully transparent, so
            // no icon shows.
            var icon = Assert.IsType<ColorDrawable>(phone.Activity.ActionBar.Icon);
            Assert.Equal(0, icon.Color.ToArgb());
            phone.Settle();
        }

        [Fact]
        public void ALaunchPurgesPendingCrashReportsOnlyAfterAStartupCrash()
        {
            // The crash report folder under the app's files directory; CreateDirectory also
            // succeeds when the folder already exists.
            var folder = Directory.CreateDirectory(Path.Combine(Application.Context.FilesDir.AbsolutePath, "insights")).FullName;
            File.WriteAllText(Path.Combine(folder, "1.crash"), "a crash later on");
            app.Launch().Settle();
            // A .crash file alone does not trigger a purge, so it survives the launch.
            Assert.True(File.Exists(Path.Combine(folder, "1.crash")));

            // A .startup file marks a crash during startup; the next launch must remove the whole
            // folder, the older .crash file included.
            File.WriteAllText(Path.Combine(folder, "2.startup"), "a crash at startup");
            app.Launch().Settle();
            Assert.False(Directory.Exists(folder));
        }

        [Fact]
        public void AnIntentTheServiceFailsOnStillReleasesTheWakeLock()
        {
            // A message intent without extras: reading the message throws in the service.
            Assert.ThrowsAny<Exception>(() => app.Phone.Broadcast(Receive));

            // Even though the service threw, no lock with the tag is left held.
            Assert.False(Assert.Single(Power.WakeLocks, l => l.Tag == "My WakeLock Tag").IsHeld);
            // A later boot must still complete its work successfully, showing the failed intent
            // did not leave the service stuck.
            app.Phone.Broadcast(Intent.ActionBootCompleted);
            Assert.True(IntentService.Work.IsCompletedSuccessfully);
        }

        // The requests the app sends and their answers, from .NET's HttpClient diagnostics: "METHOD path?query body -> status".
        internal sealed class SentRequests : IObserver<DiagnosticListener>, IObserver<KeyValuePair<string, object>>, IDisposable
        {
            /// <summary>
            /// Locked on each access, because diagnostic events are raised on whichever thread
            /// sends the request.
            /// </summary>
            public readonly List<string> All = new List<string>();
            /// <summary>
            /// Holds the subscription to AllListeners plus one per HTTP handler listener found;
            /// locked because listeners can be announced from other threads.
            /// </summary>
            readonly List<IDisposable> subscriptions = new List<IDisposable>();

            /// <summary>
            /// Subscribing to AllListeners reports each existing listener and each new one through
            /// OnNext(DiagnosticListener).
            /// </summary>
            public SentRequests() => subscriptions.Add(DiagnosticListener.AllListeners.Subscribe(this));

            public void OnNext(DiagnosticListener listener)
            {
                // Only the HttpClient handler's listener is followed; every other listener is
                // ignored.
                if (listener.Name == "HttpHandlerDiagnosticListener")
                    lock (subscriptions) subscriptions.Add(listener.Subscribe(this));
            }

            public void OnNext(KeyValuePair<string, object> e)
            {
                // Only response events are recorded, so a request that never gets a response
                // leaves no line.
                if (e.Key != "System.Net.Http.Response") return;
                // The payload's type is not public, so its Response property is read by
                // reflection; a payload without an HttpResponseMessage gives null and is skipped.
                var response = e.Value.GetType().GetProperty("Response").GetValue(e.Value) as HttpResponseMessage;
                var request = response?.RequestMessage;
                // A request without content leaves an empty body between path and arrow, e.g. "GET
                // /api/x  -> OK". Reading the body blocks until it has been read.
                if (request != null)
                    lock (All) All.Add(request.Method + " " + request.RequestUri.PathAndQuery + " " + request.Content?.ReadAsStringAsync().Result + " -> " + response.StatusCode);
            }

            /// <summary>
            /// Checks at once and then every 100 ms, for 100 rounds or about ten seconds, returning
            /// the first line that contains part.
            /// </summary>
            public string WaitFor(string part)
            {
                for (var i = 0; i < 100; i++, Thread.Sleep(100))
                    lock (All)
                        if (All.FirstOrDefault(r => r.Contains(part)) is string found) return found;
                // The timeout message lists every line recorded so far, to show what was sent
                // instead.
                throw new TimeoutException("no request with " + part + " among:\n" + string.Join("\n", All));
            }

            /// <summary>
            /// Disposing every subscription stops recording, both of new listeners and of events
            /// from listeners already followed.
            /// </summary>
            public void Dispose() { lock (subscriptions) subscriptions.ForEach(s => s.Dispose()); }
            public void OnCompleted() { }
            public void OnError(Exception error) { }
        }
    }
}
