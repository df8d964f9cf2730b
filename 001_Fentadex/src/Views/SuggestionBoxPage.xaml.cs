/*
 * Code-behind for a Xamarin.Forms page whose constructor only loads its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fentadex.Views
{
	public partial class SuggestionBoxPage : ContentPageBase
	{
        public SuggestionBoxPage()
		{
			InitializeComponent();
		}
	}
}
