/*
 * Code-behind for a news flash details page that wires its like and comment taps to the view
 * model's commands and gives the view model a reference back to the page. After a comment is
 * posted, the page scrolls ScrollViewClamp into view: right away on Android, but on iOS only once
 * the keyboard has closed.
 */
using System;
using System.Threading.Tasks;
using Fentadex.ViewModels;
using Xamarin.Forms;
using Prism.Mvvm;
using Fentadex.Controls;

namespace Fentadex.Views
{
    public partial class NewsFlashDetailsPage : ContentPageBase, ICommentAndLikeView
    {
        /// <summary>
        /// Set only by the iOS post handler so that the next OnKeyboardHidden scrolls once, then
        /// cleared.
        /// </summary>
        bool watchForKeyboardHide = false;

		public NewsFlashDetailsPage ()
		{
			InitializeComponent ();
			var toggleLikeTapGestureRecognizer = new TapGestureRecognizer();
			toggleLikeTapGestureRecognizer.SetBinding<NewsFlashDetailsPageViewModel>(TapGestureRecognizer.CommandProperty, x => x.ToggleLikeCommand);

			var focusCommentTapGestureRecognizer = new TapGestureRecognizer ();
			focusCommentTapGestureRecognizer.SetBinding<NewsFlashDetailsPageViewModel> (TapGestureRecognizer.CommandProperty, x => x.FocusCommentCommand);

			NewsPostControls.LikeGestureRecognizers.Add (toggleLikeTapGestureRecognizer);
			NewsPostControls.CommentGestureRecognizers.Add (focusCommentTapGestureRecognizer);
		}

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            var viewModel = BindingContext as NewsFlashDetailsPageViewModel;
            if (viewModel != null)
            {
                // Gives the view model this page so it can call InitiateCommentAsync.
                viewModel.View = this;
            }
        }

        public async Task InitiateCommentAsync()
        {
            await ViewDelays.InitiateComment;

            AddCommentEditor.Focus();
        }

        void PostButton_Clicked (object sender, EventArgs e)
        {
            Device.OnPlatform(HandlePostButtonClickedOniOS, HandlePostButtonClickedOnAndroid);
        }

        private void HandlePostButtonClickedOniOS()
        {
            watchForKeyboardHide = true;
            // Unfocusing closes the keyboard; the scroll is deferred to OnKeyboardHidden so it
            // runs after the keyboard is gone.
            AddCommentEditor.Unfocus();
        }

        private async void HandlePostButtonClickedOnAndroid()
        {
            await MakeScrollViewClampVisible();
        }

        public override async void OnKeyboardHidden()
        {
            base.OnKeyboardHidden();

            // Keyboard hides not triggered by posting skip the scroll.
            if (watchForKeyboardHide)
            {
                await MakeScrollViewClampVisible();

                watchForKeyboardHide = false;
            }
        }

        private async Task MakeScrollViewClampVisible()
        {
            await ScrollView.ScrollToAsync(ScrollViewClamp, ScrollToPosition.MakeVisible, true);
        }
	}
}
