/*
 * Builds a layout whose two labels show a post's comment and like counts, each formatted by a
 * converter given singular and plural words.
 */
using Xamarin.Forms;

namespace Fentadex.Views
{
    public partial class UserGeneratedItem : StackLayout
    {
        public UserGeneratedItem()
        {
            InitializeComponent();

            // Binding paths resolve against the label's BindingContext, which must expose
            // Model.Post.
            CommentsLabel.SetBinding(Label.TextProperty, "Model.Post.NumberOfComments", converter: new Converters.ItemCountConverter("Comment", "Comments"));
            LikesLabel.SetBinding(Label.TextProperty, "Model.Post.NumberOfLikes", converter: new Converters.ItemCountConverter("Like", "Likes"));
        }
    }
}
