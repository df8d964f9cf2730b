/*
 * Shows a post editor that gets focus whenever the page appears. Tapping the take-photo button
 * sets a one-shot flag, and the next keyboard-showing event reads it to mark itself cancelled.
 */
using System;
using System.ComponentModel;
using System.Runtime.CompilerServices;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Prism.Mvvm;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fentadex.Controls;
using Fentadex.ViewModels;

namespace Fentadex.Views
{
	[XamlCompilation(XamlCompilationOptions.Compile)]
	public partial class ComposeNewsPostPage : ContentPageBase
	{
        /// <summary>
        /// Set only by the take-photo click, and cleared by the next OnKeyboardShowing call.
        /// </summary>
        private bool preventResizingOnce;

		public ComposeNewsPostPage()
		{
			InitializeComponent ();

            Editor.TextChanged += (sender, e) => Editor.ForceLayout();
		}

		private void TakePhotoButton_Clicked(object sender, EventArgs e)
		{
			preventResizingOnce = true;
		}

		protected override void OnAppearing()
		{
			base.OnAppearing();

			Editor.Focus();
		}

        public override void OnKeyboardShowing(CancelEventArgs e)
        {
            base.OnKeyboardShowing(e);

            e.Cancel = preventResizingOnce;
            // Clearing the flag after it is read means only the first keyboard event after a click
            // is cancelled.
            preventResizingOnce = false;
        }
	}
}
