/*
 * Image control adding a gradient flag and start and end colors as plain properties, without
 * change notification.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;

namespace Fentadex.Controls
{
    [SuppressMessage("ReSharper", "UnusedMember.Global")]
    public class ImageCircle : Image
    {
        public bool IsGradient { get; set; }
        public Color StartColor { get; set; }
        public Color EndColor { get; set; }
    }
}
