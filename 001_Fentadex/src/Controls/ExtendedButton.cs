/*
 * A Button subclass that adds no behavior of its own.
 */
using Xamarin.Forms;

namespace Fentadex.Controls
{
    public class ExtendedButton : Button
    {
        public ExtendedButton()
        {
        }
    }
}
