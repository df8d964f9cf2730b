/*
 * Styles the native EditText of sign-in entries once, when the element and control are both
 * attached. It gives them white text, a white-tinted background, a light grey hint, and centred
 * text.
 */
using Android.Graphics;
using Android.Views;
using Fentadex.Droid.Renderers;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Color = Xamarin.Forms.Color;
using EntryRenderer = Xamarin.Forms.Platform.Android.EntryRenderer;
using View = Android.Views.View;

[assembly: ExportRenderer(typeof(Fentadex.Controls.SignInPageExtendedEntry), typeof(SignInPageExtendedEntryRenderer))]

namespace Fentadex.Droid.Renderers
{
    public class SignInPageExtendedEntryRenderer : EntryRenderer
    {
        public SignInPageExtendedEntryRenderer() : base() { }

        protected override void OnElementChanged(ElementChangedEventArgs<Entry> e)
        {
            base.OnElementChanged(e);

            // Check if your Element is set
            if (Element != null && Control != null)
            {
                // SrcIn keeps the background drawable's shape but paints it white.
                Control.Background.SetColorFilter(Color.White.ToAndroid(), PorterDuff.Mode.SrcIn);
                Control.SetTextColor(Color.White.ToAndroid());
                Control.SetHintTextColor(Color.FromHex("#AFAFAF").ToAndroid());
                // Center gravity centres both the text and the hint horizontally and vertically.
                Control.Gravity = GravityFlags.Center;
            }
        }
    }
}
