using System.ComponentModel;
using System.Linq;
using Xamarin.Forms;

namespace Fentadex.Views
{
    /// <summary>
    /// Base of the app's pages. The platform tells the page about the soft keyboard through the
    /// four hooks; cancelling OnKeyboardShowing or OnKeyboardHiding keeps the page from being
    /// resized for the keyboard.
    /// </summary>
    public class ContentPageBase : ContentPage
    {
        public virtual void OnKeyboardShowing(CancelEventArgs e)
        {
        }

        public virtual void OnKeyboardShown()
        {
        }

        public virtual void OnKeyboardHiding(CancelEventArgs e)
        {
        }

        public virtual void OnKeyboardHidden()
        {
        }

        /// <summary>
        /// Focuses the first visible, enabled entry or editor of the page, if there is one.
        /// </summary>
        public void FocusNearestInput()
        {
            FindInput(this)?.Focus();
        }

        static InputView FindInput(Element element)
        {
            var input = element as InputView;
            if (input != null && input.IsVisible && input.IsEnabled)
            {
                return input;
            }
            return ((IElementController)element).LogicalChildren.Select(FindInput).FirstOrDefault(x => x != null);
        }
    }
}
