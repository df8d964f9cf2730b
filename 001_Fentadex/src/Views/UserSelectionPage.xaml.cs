/*
 * Code-behind for a Xamarin.Forms page whose constructor only loads its XAML layout.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fentadex.Views
{
	public partial class UserSelectionPage : ContentPageBase
	{
		public UserSelectionPage ()
		{
			// Builds the controls declared in the paired XAML markup.
			InitializeComponent ();
		}
	}
}
