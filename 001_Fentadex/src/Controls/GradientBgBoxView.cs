/*
 * A BoxView carrying start and end colors as plain properties.
 */
using Xamarin.Forms;

namespace Fentadex.Controls
{
	public class GradientBgBoxView : BoxView
	{
		public GradientBgBoxView ()
		{
		}

		public Color StartColor { get; set; }

		public Color EndColor { get; set; }

	}
}
