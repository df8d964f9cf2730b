/*
 * Hides the logo, lead-in and progress sections while the on-screen keyboard is shown and shows
 * them again when it hides. It also keeps the Next label's text color in step with whether the
 * view model's NextCommand can execute, setting it when the binding context is assigned and again
 * on each CanExecuteChanged.
 */
using System;
using System.ComponentModel;

using Prism.Commands;

using Fentadex.ViewModels;

using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fentadex.Views
{
    public partial class ActivationFlowStep01Page : ContentPageBase
    {
        public ActivationFlowStep01Page()
        {
            InitializeComponent();
        }

        public override void OnKeyboardHiding(CancelEventArgs e)
        {
            this.LogoLayout.IsVisible = true;
            this.LeadInLayout.IsVisible = true;
            this.ProgressLayout.IsVisible = true;

            base.OnKeyboardHiding(e);
        }

        /// <summary>
        /// The sections are hidden before the base class handles the event; OnKeyboardHiding
        /// restores the same three sections.
        /// </summary>
        public override void OnKeyboardShowing(CancelEventArgs e)
        {
            this.LogoLayout.IsVisible = false;
            this.LeadInLayout.IsVisible = false;
            this.ProgressLayout.IsVisible = false;

            base.OnKeyboardShowing(e);
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // A null binding context or one of another type leaves the label color unchanged and
            // attaches no handler.
            ActivationFlowStep01PageViewModel viewModel = this.BindingContext as ActivationFlowStep01PageViewModel;
            if (viewModel != null)
            {
                viewModel.NextCommand.CanExecuteChanged += OnNextCommandCanExecuteChanged;
                // Sets the color at once, because CanExecuteChanged only reports later changes.
                SetButtonLabelStyle(viewModel.NextCommand);
            }
        }

        void OnNextCommandCanExecuteChanged(object sender, EventArgs e)
        {
            // The sender is expected to be the DelegateCommand subscribed above, and this cast
            // throws for any other type.
            var command = (DelegateCommand)sender;
            this.SetButtonLabelStyle(command);
        }

        void SetButtonLabelStyle(DelegateCommand command)
        {
            // The active and inactive colors are read by key from the page's Resources and cast to
            // Color.
            if (command.CanExecute())
            {
                this.NextLabel.TextColor = (Color)this.Resources["ButtonActiveColor"];
            }
            else
            {
                this.NextLabel.TextColor = (Color)this.Resources["ButtonInActiveColor"];
            }
        }
    }
}
