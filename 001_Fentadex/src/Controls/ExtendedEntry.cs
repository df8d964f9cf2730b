using Xamarin.Forms;

namespace Fentadex.Controls
{
    /// <summary>
    /// Entry with inner padding (for the renderer) and an OnFocused hook that runs each time the
    /// entry gets the focus.
    /// </summary>
    public class ExtendedEntry : Entry
    {
        public ExtendedEntry()
        {
            Focused += (sender, e) => OnFocused();
        }

        public Thickness Padding { get; set; }

        public virtual void OnFocused()
        {
        }
    }
}
