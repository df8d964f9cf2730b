/*
 * Sets the view's width from the screen measurer's non-native size, then keeps the tick and value
 * grids ten units narrower than the slider each time it resizes.
 */
using CommonServiceLocator;
using Fentadex.Services.Application;
using Xamarin.Forms;

namespace Fentadex.Views
{
    public partial class RangeQuestionView : ContentView
    {
        public RangeQuestionView()
        {
            InitializeComponent();

            var screenMeasurer = ServiceLocator.Current.GetInstance<IScreenMeasurer>();

            var size = screenMeasurer.GetNonNativeSize();

            WidthRequest = size.Width;

            Slider.SizeChanged += (sender, args) =>
            {
                // Slider.Width is only final after layout, so both grids are resized here on every
                // size change; for example, a 300-wide slider gives 290-wide grids.
                TickGrid.WidthRequest = Slider.Width - 10;
                ValueGrid.WidthRequest = Slider.Width - 10;
            };
        }
    }
}
