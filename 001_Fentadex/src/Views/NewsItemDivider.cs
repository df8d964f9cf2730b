/*
 * Draws the gap between feed posts as three zero-spaced boxes: a 1-unit line, a 20-unit lighter
 * band, and another 1-unit line.
 */
using Xamarin.Forms;

namespace Fentadex.Views
{
    public class NewsItemDivider : StackLayout
    {
        public NewsItemDivider()
        {
			BatchBegin ();
			Spacing = 0;

			Children.Add(new BoxView
			{
				Color = Colors.Color_BFBFBF,
				HeightRequest = 1
			});
			Children.Add(new BoxView
			{
				Color = Colors.Color_CFCFCF,
				HeightRequest = 20
			});
			Children.Add(new BoxView
			{
				Color = Colors.Color_BFBFBF,
				HeightRequest = 1
			});

			BatchCommit ();
        }
    }
}
