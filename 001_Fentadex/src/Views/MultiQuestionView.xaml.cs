/*
 * Builds a view whose requested width is the device width reported by a screen measurer.
 */
using CommonServiceLocator;
using Fentadex.Services.Application;
using Xamarin.Forms;

namespace Fentadex.Views
{
	public partial class MultiQuestionView : ContentView
	{
		public MultiQuestionView ()
		{
			InitializeComponent ();

            // An IScreenMeasurer must be registered with the service locator before this view is
            // constructed.
            IScreenMeasurer screenMeasurer = ServiceLocator.Current.GetInstance<IScreenMeasurer>();

            Size deviceSize = screenMeasurer.GetNonNativeSize();

            WidthRequest = deviceSize.Width;
		}
	}
}
