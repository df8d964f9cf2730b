using Xamarin.Forms;

namespace Fentadex.Controls
{
    /// <summary>
    /// A BoxView (Color, CornerRadius) with a border; BorderColor and BorderThickness are values for
    /// a renderer to read.
    /// </summary>
    public class RoundedBox : BoxView
    {
        public Color BorderColor { get; set; }

        public double BorderThickness { get; set; }
    }
}
