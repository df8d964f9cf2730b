using System;
using System.Threading.Tasks;
using Fentadex.Controls;
using Fentadex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
namespace Fentadex.Views
{
    /// <summary>
    /// This page provides a view of an existing chat container. Clamping the bottom of the scroll view (provided
    /// in the content of this page) allows us to scroll to the bottom without worrying about the keyboard
    /// overlapping the bottom of the content in this page.
    /// </summary>
    public partial class ChatContainerPage : ContentPageBase, IChatContainerPage
	{
        /// <summary>
        /// Holds the bar's visibility only while the editor has focus.
        /// </summary>
        bool cachedParticipantsVisibility;

        public ChatContainerPage ()
		{
			InitializeComponent ();

			// BindingContext is set by Prism's ViewModelLocator during InitializeComponent, so
			// this cast must come after it; any other view model type throws InvalidCastException
			// here.
			var viewModel = (ChatContainerPageViewModel)BindingContext;
			viewModel.ChatContainerPage = this;
		}
        /// <summary>
        /// This triggers the scroll view to scroll to the <see cref="ScrollViewClamp"/> element, which is placed at the bottom of the content
        /// in the <see cref="ScrollView"/>. This is available to the view model so the view model can demand the page scroll to the bottom.
        /// </summary>
        public async Task NotifyDataLoadedAsync()
        {
            await ScrollToClamp(animated: true);
        }
        /// <summary>
        /// This method triggers the scroll view to scroll to the bottom of the content. 
        /// </summary>
        async Task ScrollToClamp(bool animated)
        {
            // MakeVisible on the one-pixel clamp below the last message brings the newest message
            // into view.
            await this.ScrollView.ScrollToAsync(this.ScrollViewClamp, ScrollToPosition.MakeVisible, animated);
        }


        /// <summary>
        /// Remembers the visibility of the participants bar and hides it while the message editor has focus.
        /// </summary>
        void NewMessageEditor_Focused(object sender, EventArgs e)
        {
            // Stored before hiding so Unfocused restores the trigger-driven value (visible only
            // for InterUser chats) rather than forcing the bar visible.
            this.cachedParticipantsVisibility = this.ParticipantsScrollView.IsVisible;

            // Hiding the bar frees vertical space in the top Auto row while the keyboard takes the
            // lower part of the screen.
            this.ParticipantsScrollView.IsVisible = false;
        }
        /// <summary>
        /// Restores the visibility of the participants bar (the complement to the <see cref="NewMessageEditor_Focused(object, System.EventArgs)"/>
        /// ) and scrolls back to the bottom of the content.
        /// </summary>
        async void NewMessageEditor_Unfocused(object sender, EventArgs e)
        {
            // Relies on Focused having run first; if Unfocused comes without it, the cached
            // default of false hides the bar.
            this.ParticipantsScrollView.IsVisible = this.cachedParticipantsVisibility;

            await this.NotifyDataLoadedAsync();
        }

        /// <summary>
        /// Ensures the clamp is at the bottom of the view after the soft keyboard is shown.
        /// </summary>
		public async override void OnKeyboardShown ()
		{
            base.OnKeyboardShown();

            await this.ScrollToClamp (animated: true);
		}
        /// <summary>
        /// Ensures the clamp is at the bottom of the view again after the soft keyboard is hidden.
        /// </summary>
		public async override void OnKeyboardHidden ()
		{
            base.OnKeyboardHidden();

			await this.ScrollToClamp (animated: true);
		}
    }
}
