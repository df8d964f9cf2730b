/*
 * Sets a text-question view's width to the screen's non-native width when it is built, and lets
 * callers hide or show its question label.
 */
using Xamarin.Forms;
using CommonServiceLocator;
using Fentadex.Services.Application;

namespace Fentadex.Views
{
    public partial class TextQuestionView : ContentView
    {
        public TextQuestionView()
        {
            InitializeComponent();

            // Resolved through the global locator, so an IScreenMeasurer must be registered before
            // this view is constructed.
            var measurer = ServiceLocator.Current.GetInstance<IScreenMeasurer>();
            var screen = measurer.GetNonNativeSize();

            WidthRequest = screen.Width;
        }

        public void HideText()
        {
            QuestionTextLabel.IsVisible = false;
        }

        public void ShowText()
        {
            QuestionTextLabel.IsVisible = true;
        }
    }
}
