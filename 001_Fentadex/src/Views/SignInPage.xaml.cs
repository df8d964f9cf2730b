/*
 * Sign-in page that hides the logo layout while the on-screen keyboard is showing and shows it
 * again once the keyboard hides, after the base page handles each event.
 */
using System.ComponentModel;
using Xamarin.Forms;

namespace Fentadex.Views
{
    public partial class SignInPage : ContentPageBase
    {
        public SignInPage()
        {            
            this.InitializeComponent();
        }

        public override void OnKeyboardShowing(CancelEventArgs e)
        {
            base.OnKeyboardShowing(e);
            // An invisible Xamarin.Forms view takes no layout space, so the rest of the page has
            // more room while typing.
            LogoLayout.IsVisible = false;
        }

        public override void OnKeyboardHiding(CancelEventArgs e)
        {
            base.OnKeyboardHiding(e);
            LogoLayout.IsVisible = true;
        }
    }
}
