using Prism.Navigation;

namespace Fentadex.ViewModels
{
    /// <summary>
    /// A staff post's details work as a news flash's: the post, its likes and comments.
    /// </summary>
    public class UserGeneratedItemDetailsPageViewModel : NewsFlashDetailsPageViewModel
    {
        public UserGeneratedItemDetailsPageViewModel(INavigationService navigationService) : base(navigationService)
        {
        }
    }
}
