/*
 * Code-behind for a quick poll details page that wires like and comment taps to view-model
 * commands and manages the comment editor's focus. When the binding context becomes a
 * QuickPollDetailsPageViewModel, the page hands itself to that view model as its View. Posting a
 * comment fades ScrollViewClamp in: on Android at once, on iOS only after the editor is unfocused
 * and a keyboard-hidden callback finds watchForKeyboardHide set.
 */
using System;
using System.Threading.Tasks;

using Xamarin.Forms;
using System.Linq.Expressions;
using Fentadex.ViewModels;

namespace Fentadex.Views
{
    public partial class QuickPollDetailsPage : ContentPageBase, ICommentAndLikeView
    {
        /// <summary>
        /// Set only by the iOS post path and cleared by a keyboard-hidden handler, so keyboard
        /// hides that follow no post do not start the fade.
        /// </summary>
        bool watchForKeyboardHide;

        public QuickPollDetailsPage() 
        {
            InitializeComponent();
            ChoicesRepeaterView.ItemTemplate = new DataTemplate(new ChoiceRowTemplate().LoadDataTemplate);

            var toggleLikeTapGestureRecognizer = new TapGestureRecognizer();
            // Each recognizer binds its command by expression to a view-model command and is then
            // attached to the like or comment area of NewsPostControls.
            toggleLikeTapGestureRecognizer.SetBinding<QuickPollDetailsPageViewModel>(TapGestureRecognizer.CommandProperty, x => x.ToggleLikeCommand);
            NewsPostControls.LikeGestureRecognizers.Add(toggleLikeTapGestureRecognizer);

            var focusCommentEditorTapGestureRecognizer = new TapGestureRecognizer();
            focusCommentEditorTapGestureRecognizer.SetBinding<QuickPollDetailsPageViewModel>(TapGestureRecognizer.CommandProperty, x => x.FocusCommentCommand);
            NewsPostControls.CommentGestureRecognizers.Add(focusCommentEditorTapGestureRecognizer);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            var viewModel = BindingContext as QuickPollDetailsPageViewModel;
            if (viewModel != null)
                viewModel.View = this;
        }

        public async Task InitiateCommentAsync()
        {
            await Task.Delay(150);
            AddCommentEditor.Focus();
        }

        void PostButton_Clicked(object sender, EventArgs e)
        {
            Device.OnPlatform(
                HandlePostButtonClickedOniOS, 
                HandlePostButtonClickedOnAndroid); 
        }

        void HandlePostButtonClickedOniOS()
        {
            watchForKeyboardHide = true;
            AddCommentEditor.Unfocus();
        }

        async void HandlePostButtonClickedOnAndroid()
        {
            await MakeScrollViewClampVisible();
        }

        public override async void OnKeyboardHidden()
        {
            if (!watchForKeyboardHide)
                return;

            // Cleared before awaiting, so a second hide during the 250 ms animation returns early
            // and the fade starts once per post.
            watchForKeyboardHide = false;
            await MakeScrollViewClampVisible();
        }

        Task MakeScrollViewClampVisible()
        {
            // Animates opacity to 1 over 250 ms, and callers await the returned task.
            return this.ScrollViewClamp.FadeTo(1f, 250);
        }

        async Task Handle_commentButton_Clicked(object sender, System.EventArgs e)
        {
            await ViewDelays.InitiateComment;
            AddCommentEditor.Focus();
        }

        async void OnKeyboardShown(object sender, EventArgs e)
        {
            await MakeScrollViewClampVisible();
        }

        async void OnKeyboardHidden(object sender, EventArgs e)
        {
            // This calls the base implementation, not the override above, so the flag is checked
            // again here and is cleared only after the fade finishes.
            base.OnKeyboardHidden();
            if (watchForKeyboardHide)
            {
                await MakeScrollViewClampVisible();
                watchForKeyboardHide = false;
            }
        }
    }
}
