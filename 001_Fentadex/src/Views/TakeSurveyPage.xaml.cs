/*
 * Adjusts the survey page as the on-screen keyboard appears and disappears: while a text question
 * is the carousel's selected view, its text and the commit grid are hidden, then restored when the
 * keyboard hides.
 */
using System.ComponentModel;
using Fentadex.Controls;
using Fentadex;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fentadex.Views
{
    public partial class TakeSurveyPage : ContentPageBase
    {
        public TakeSurveyPage()
        {
            InitializeComponent();
        }

        public override void OnKeyboardShowing(CancelEventArgs e)
        {
            base.OnKeyboardShowing(e);
            // The cast yields null for any other view type, which skips the layout change.
            var textQuestionView = Carousel.SelectedView as TextQuestionView;
            if (textQuestionView != null)
            {
                textQuestionView.HideText();
                CommitQuestionGrid.IsVisible = false;
            }
        }

        public override void OnKeyboardHiding(CancelEventArgs e)
        {
            base.OnKeyboardHiding(e);
            // The selected view is looked up again here rather than remembered from the showing
            // handler.
            var textQuestionView = Carousel.SelectedView as TextQuestionView;
            if (textQuestionView != null)
            {
                textQuestionView.ShowText();
                CommitQuestionGrid.IsVisible = true;
            }
        }
    }
}
