/*
 * Navigation page that colors its bar from the app palette.
 */
using Xamarin.Forms;

namespace Fentadex.Controls
{
    public class FentadexNavigationPage: NavigationPage
    {
        /// <summary>
        /// Without a root page the bar keeps its default colors.
        /// </summary>
        public FentadexNavigationPage()
        {
            
        }
        public FentadexNavigationPage(Page root): base(root)
        {
            BarBackgroundColor = Views.Colors.Color_383838;
            BarTextColor = Views.Colors.Color_EDF065;
        }

    }
}
