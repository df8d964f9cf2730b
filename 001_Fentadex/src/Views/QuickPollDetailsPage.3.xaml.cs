using System;
using ModernHttpClient;
using Xamarin.Forms;
using System.Threading.Tasks;
using Fentadex.Services;
using Fentadex.ViewModels;

namespace Fentadex.Views {
	public partial class QuickPollDetailsPage : ContentPageBase, ICommentAndLikeView {
		async Task Handle_commentButton_Clicked(object sender, System.EventArgs e) {
			// Focus is set only after this delay completes.
			await ViewDelays.InitiateComment;
			AddCommentEditor.Focus();
		}

		async void OnKeyboardShown(object sender, EventArgs e) {
			await MakeScrollViewClampVisible();
		}

		async void OnKeyboardHidden(object sender, EventArgs e) {
			base.OnKeyboardHidden();
			// Only a flagged hide scrolls; clearing the flag afterwards leaves later hides alone.
			if (watchForKeyboardHide) {
				await MakeScrollViewClampVisible();
				watchForKeyboardHide = false;
			}
		}

		async System.Threading.Tasks.Task MakeScrollViewClampVisible()
		{
			await ScrollView.ScrollToAsync(ScrollViewClamp, ScrollToPosition.MakeVisible, animated: true);
		}
	}
}
