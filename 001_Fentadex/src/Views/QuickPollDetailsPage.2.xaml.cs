using Xamarin.Forms;
using Fentadex.Api;
using Fentadex.Controls;
using Fentadex.Services.Interfaces;
using Acr.UserDialogs;

namespace Fentadex.Views
{
    public partial class QuickPollDetailsPage : ContentPageBase, ICommentAndLikeView
    {
        public QuickPollDetailsPage()
        {
            // Builds the XAML layout; named elements stay null until this call runs.
            InitializeComponent();
        }
    }
}
