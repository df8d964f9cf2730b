/*
 * Xamarin.Forms page code-behind that focuses MessageEditor when the page appears and unfocuses it
 * when the post toolbar item is clicked.
 */
using System;

using Xamarin.Forms;

namespace Fentadex.Views
{
    public partial class ComposeSuggestionPage : ContentPageBase
    {
        public ComposeSuggestionPage()
        {
            // Builds the XAML-declared controls; MessageEditor can be used only after this call.
            InitializeComponent();
        }

        private void ComposeSuggestionPage_Appearing(object sender, EventArgs e)
        {
            MessageEditor.Focus();
        }

        private void PostToolbarItem_Clicked(object sender, EventArgs e)
        {
            MessageEditor.Unfocus();
        }
    }
}
