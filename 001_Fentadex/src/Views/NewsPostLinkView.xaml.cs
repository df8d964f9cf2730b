/*
 * Code-behind for a RepeaterView subclass whose layout is defined in its paired XAML.
 */
using Xamarin.Forms;

namespace Fentadex.Views
{
	public partial class NewsPostLinkView : Controls.RepeaterView
	{
		public NewsPostLinkView()
		{
			// Builds the XAML-declared content; named elements stay null until this runs.
			InitializeComponent();
		}
	}
}
