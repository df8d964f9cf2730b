/*
 * A Xamarin.Forms content view whose layout is defined in its paired XAML.
 */
using Xamarin.Forms;

namespace Fentadex.Views
{
    public partial class NewsPostCommentView : ContentView
    {
        public NewsPostCommentView()
        {
            // Loads the XAML-declared children, which don't exist before this call.
            InitializeComponent();
        }
    }
}
