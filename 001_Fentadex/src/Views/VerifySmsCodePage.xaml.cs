/*
 * Code-behind for the SMS code verification page that hides the lead-in and progress layouts while
 * the on-screen keyboard is up and shows them again when it hides. When the binding context
 * becomes a VerifySmsCodePageViewModel, the page listens to that model's verify command and colors
 * the arrow and button labels active or inactive to match whether the command can run.
 */
using System;
using System.ComponentModel;
using Fentadex.ViewModels;
using Prism.Commands;
using Xamarin.Forms;

namespace Fentadex.Views
{
    public partial class VerifySmsCodePage : ContentPageBase
    {
        public VerifySmsCodePage()
        {
            InitializeComponent();
        }

        public override void OnKeyboardHiding (CancelEventArgs e)
        {
            LeadInLayout.IsVisible = true;
            ProgressLayout.IsVisible = true;
            base.OnKeyboardHiding (e);
        }

        public override void OnKeyboardShowing (CancelEventArgs e)
        {
            // Layouts are changed before the base call so the page is already resized when base
            // handling runs.
            LeadInLayout.IsVisible = false;
            ProgressLayout.IsVisible = false;
            base.OnKeyboardShowing (e);
        }

        protected override void OnBindingContextChanged ()
        {
            base.OnBindingContextChanged ();
            var vm = BindingContext as VerifySmsCodePageViewModel;
            if (vm != null)
            {
                vm.VerifySmsCodeCommand.CanExecuteChanged += OnVerifySmsCodeCommandCanExecuteChanged;
                // Colors are set once here because CanExecuteChanged only reports later changes.
                SetButtonLabelStyle (vm.VerifySmsCodeCommand);
            }
        }

        private void OnVerifySmsCodeCommandCanExecuteChanged (object sender, EventArgs e)
        {
            // The sender is the command that raised the event, so its current CanExecute state
            // decides the colors.
            var command = (DelegateCommand) sender;
            SetButtonLabelStyle (command);
        }

        private void SetButtonLabelStyle (DelegateCommand command)
        {
            if (command.CanExecute ())
            {
                // Both resource keys must exist in this page's Resources and hold Color values, or
                // the lookup or cast throws.
                var active = (Color)Resources["ButtonActiveColor"];
                ArrowLabel.TextColor = active;
                ButtonLabel.TextColor = active;
            }
            else
            {
                var inactive = (Color)Resources["ButtonInActiveColor"];
                ArrowLabel.TextColor = inactive;
                ButtonLabel.TextColor = inactive;
            }
        }
    }
}
