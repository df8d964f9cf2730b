/*
 * Hides the lead-in and progress layouts while the on-screen keyboard shows and restores them when
 * it hides. It also colours the send button's label and arrow by whether the view model's send
 * command can execute, once when a ForgotPasswordPageViewModel is bound and again on each
 * CanExecuteChanged.
 */
using System.ComponentModel;
using Prism.Commands;
using Fentadex.ViewModels;
using Xamarin.Forms;

namespace Fentadex.Views
{
	public partial class ForgotPasswordPage : ContentPageBase
	{
		public ForgotPasswordPage ()
		{
			InitializeComponent ();
		}

		public override void OnKeyboardHiding (CancelEventArgs e)
		{
			LeadInLayout.IsVisible = true;
			ProgressLayout.IsVisible = true;

			base.OnKeyboardHiding (e);
		}

		public override void OnKeyboardShowing (CancelEventArgs e)
		{
			LeadInLayout.IsVisible = false;
			ProgressLayout.IsVisible = false;

			base.OnKeyboardShowing (e);
		}

		protected override void OnBindingContextChanged ()
		{
			base.OnBindingContextChanged ();

			var vm = BindingContext as ForgotPasswordPageViewModel;
			if (vm != null) {
				vm.SendCommand.CanExecuteChanged += OnSendCommandCanExecuteChanged;
				// Colours the button right away, so its state is correct before any
				// CanExecuteChanged is raised.
				SetButtonLabelStyle (vm.SendCommand);
			}
		}

		void OnSendCommandCanExecuteChanged (object sender, System.EventArgs e)
		{
			// The cast holds because this handler is attached only to SendCommand, which is typed
			// as DelegateCommand.
			var command = (DelegateCommand)sender;
			SetButtonLabelStyle (command);
		}

		private void SetButtonLabelStyle (DelegateCommand command)
		{
			if (command.CanExecute ()) {
				// Both labels share one colour, read from the page's own resources by key.
				ButtonLabel.TextColor = ArrowLabel.TextColor = (Color)Resources ["ButtonActiveColor"];
			} else {
				ButtonLabel.TextColor = ArrowLabel.TextColor = (Color)Resources ["ButtonInActiveColor"];
			}
		}
	}
}
