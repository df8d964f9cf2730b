/*
 * A view whose requested width is the non-native screen width from the registered screen measurer;
 * its height is left to layout.
 */
using CommonServiceLocator;
using Xamarin.Forms;
using Fentadex.Controls;
using Fentadex.Services.Application;

namespace Fentadex.Views
{
	public partial class OrderedQuestionView : ContentView
	{
		public OrderedQuestionView()
		{
			InitializeComponent();

			// IScreenMeasurer must be registered with the service locator before this view is
			// constructed.
			var screenMeasurer = ServiceLocator.Current.GetInstance<IScreenMeasurer>();
			var nonNativeSize = screenMeasurer.GetNonNativeSize();

			WidthRequest = nonNativeSize.Width;
		}
	}
}
