/*
 * Keeps the set-password page usable while the on-screen keyboard is open, and shows the Next
 * command's state in its button. Keyboard events hide or show the logo, lead-in and progress
 * sections. The command's CanExecuteChanged event recolors the arrow and button labels from colors
 * in the page's resources.
 */
using System;
using System.ComponentModel;
using Prism.Commands;
using Fentadex.ViewModels;
using Xamarin.Forms;

namespace Fentadex.Views
{
	public partial class SetPasswordPage : ContentPageBase
	{
		public SetPasswordPage()
		{
			InitializeComponent();
        }

        /// <summary>
        /// Shows the three sections hidden by OnKeyboardShowing again before the base handler runs.
        /// </summary>
        public override void OnKeyboardHiding(CancelEventArgs e)
        {
            LogoLayout.IsVisible = true;
            LeadInLayout.IsVisible = true;
            ProgressLayout.IsVisible = true;

            base.OnKeyboardHiding(e);
        }

        public override void OnKeyboardShowing(CancelEventArgs e)
        {
            LogoLayout.IsVisible = false;
            LeadInLayout.IsVisible = false;
            ProgressLayout.IsVisible = false;

            base.OnKeyboardShowing(e);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A binding context of another type attaches nothing and leaves the label colors as
            // they are.
            var vm = BindingContext as SetPasswordPageViewModel;
            if (vm != null)
            {
                vm.NextCommand.CanExecuteChanged += OnNextCommandCanExecuteChanged;
                // Sets the colors at once, since the handler only reacts to later changes.
                SetButtonLabelStyle(vm.NextCommand);
            }
        }

        void OnNextCommandCanExecuteChanged(object sender, EventArgs e)
        {
            var command = ((DelegateCommand)sender);
            SetButtonLabelStyle(command);
        }

        void SetButtonLabelStyle(DelegateCommand command)
        {
            if (command.CanExecute())
            {
                ArrowLabel.TextColor = ButtonLabel.TextColor = (Color) Resources["ButtonActiveColor"];
            }
            else
            {
                ArrowLabel.TextColor = ButtonLabel.TextColor = (Color) Resources["ButtonInActiveColor"];
            }
        }
    }
}
