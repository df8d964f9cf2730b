/*
 * Code-behind for a XAML-defined RepeaterView subclass, whose constructor loads its markup.
 */
using Xamarin.Forms;
using Xamarin.Forms.Xaml;
using Fentadex.Controls;

namespace Fentadex.Views
{
	public partial class NewsPostAttachmentView : RepeaterView
	{
		public NewsPostAttachmentView ()
		{
			InitializeComponent ();
		}
	}
}
