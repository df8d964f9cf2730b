/*
 * Loads the view's markup, then sets its requested width to the non-native screen width from a
 * screen measurer found through the service locator.
 */
using Xamarin.Forms;

using Fentadex.Services;
using Fentadex.Services.Application;

namespace Fentadex.Views
{
    public partial class SingleQuestionView : ContentView
    {

        public SingleQuestionView()
        {

            InitializeComponent();

            var screenMeasurer = CommonServiceLocator.ServiceLocator.Current.GetInstance<IScreenMeasurer>();
            var size = screenMeasurer.GetNonNativeSize();
            // Only the width is requested, so the height is still left to layout.
            WidthRequest = size.Width;

        }
    }
}
