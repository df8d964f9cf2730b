/*
 * Launcher activity that starts the Forms app and receives links with the fentadex scheme.
 * OnCreate sets up crash reporting, Forms, vibration, dialogs and fonts, then loads App. A link
 * carrying both a userName and a code query parameter fills the shared ActivationFlowData
 * singleton before App is built, so the activation flow can read it. Each native view that Forms
 * creates then passes through OnViewInitialized.
 */
using Android.App;
using Android.Content;
using Android.Content.PM;
using Android.Graphics;
using Android.Graphics.Drawables;
using Android.OS;
using Android.Runtime;
using Android.Views;
using Android.Widget;
using Splat;
using Fentadex.Droid;
using Fentadex.ViewModels;
using Fentadex.ViewModels.ActivationFlow;
using Xamarin;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;

namespace Fentadex.Droid
{
    /// <summary>
    /// Portrait only, and the listed configuration changes are handled without recreating the
    /// activity; AdjustResize shrinks the layout when the soft keyboard opens.
    /// </summary>
    [Activity(Label = "Fentadex", Icon = "@drawable/icon", Theme = "@style/MyTheme", MainLauncher = true, ConfigurationChanges = ConfigChanges.ScreenSize | ConfigChanges.Orientation | ConfigChanges.KeyboardHidden, ScreenOrientation = ScreenOrientation.Portrait, WindowSoftInputMode = SoftInput.AdjustResize)]
    [IntentFilter(new []{Android.Content.Intent.ActionView}, DataScheme = "fentadex", Categories = new []{Android.Content.Intent.CategoryDefault, Android.Content.Intent.CategoryBrowsable })]
    public class MainActivity : FormsApplicationActivity
    {
		protected override void OnCreate(Bundle savedInstanceState)
		{
            base.OnCreate(savedInstanceState);

		    SetupXamarinInsights(ApplicationContext);

		    // Forms must be initialized before LoadApplication builds App.
		    Xamarin.Forms.Forms.Init(this, savedInstanceState);

            Implementation.Vibrate.Init();

            Acr.UserDialogs.UserDialogs.Init(this);

		    FentadexFonts.Init(Assets);

            // Copying StyleId into ContentDescription exposes each element's id to accessibility
            // tools; views without a StyleId keep their native description. The event is static, so
            // an activity created again replaces the handler instead of adding another.
            Forms.ViewInitialized -= OnViewInitialized;
            Forms.ViewInitialized += OnViewInitialized;

            if (Intent.Data != null)
            {
                var name = Intent.Data.GetQueryParameter("userName");
                var code = Intent.Data.GetQueryParameter("code");
                if (!string.IsNullOrWhiteSpace(name) && !string.IsNullOrWhiteSpace(code))
                {
                    ActivationFlowData.Instance.OpenedFromUrl = true;
                    ActivationFlowData.Instance.EmailOrPhoneNumber = name;
                    ActivationFlowData.Instance.VerificationCode = code;
                }
            }

			// ActivationFlowData is filled in above, before App is constructed.
			LoadApplication(new App());
		    // A transparent drawable makes the action bar icon invisible.
		    ActionBar.SetIcon(new ColorDrawable(Android.Graphics.Color.Transparent));
		}

        private static void OnViewInitialized(object sender, ViewInitializedEventArgs e)
        {
            if (e.View.StyleId != null)
            {
                e.NativeView.ContentDescription = e.View.StyleId;
            }

            // The font is applied to every view, whether or not it has a StyleId.
            FentadexFonts.SetFontFamily(e.View, e.NativeView);
        }

        private static void SetupXamarinInsights(Context context)
        {
            // Pending reports from a crash at startup are purged, and Wait blocks the handler
            // until the purge finishes.
            Insights.HasPendingCrashReport += (sender, isStartupCrash) =>
            {
                if (isStartupCrash)
                {
                    Insights.PurgePendingCrashReports().Wait();
                }
            };
            Xamarin.Insights.Initialize("YOUR_INSIGHTS_API_KEY", context, false);
        }
    }
}
