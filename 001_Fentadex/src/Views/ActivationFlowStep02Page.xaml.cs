/*
 * Code-behind that hides the logo, lead-in and progress sections while the on-screen keyboard is
 * showing and shows them again when it hides. It also colors a button label and arrow by whether
 * the view model's next command can execute.
 */
using System;
using System.ComponentModel;

using Xamarin.Forms;
using Prism.Commands;
using Fentadex.ViewModels;

namespace Fentadex.Views
{
    public partial class ActivationFlowStep02Page : ContentPageBase
    {
        public ActivationFlowStep02Page()
        {
            InitializeComponent();
        }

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
            var viewModel = this.BindingContext as ActivationFlowStep02PageViewModel;
            if (viewModel != null)
            {
                // Subscribing keeps the colors in step with each change in whether the command can
                // run; the call below sets the starting colors, since no event has fired yet.
                viewModel.NextCommand.CanExecuteChanged += OnNextCommandCanExecuteChanged;
                SetButtonLabelStyle(viewModel.NextCommand);
            }
        }

        private void OnNextCommandCanExecuteChanged(object sender, EventArgs e)
        {
            // The cast relies on the event coming from the DelegateCommand subscribed above.
            var command = (DelegateCommand)sender;
            SetButtonLabelStyle(command);
        }

        private void SetButtonLabelStyle(DelegateCommand command)
        {
            if (command.CanExecute())
            {
                // Both labels take one color from the page's resource dictionary by key.
                ButtonLabel.TextColor = ArrowLabel.TextColor = (Color)this.Resources["ButtonActiveColor"];
            }
            else
            {
                ButtonLabel.TextColor = ArrowLabel.TextColor = (Color)this.Resources["ButtonInActiveColor"];
            }
        }
    }
}
