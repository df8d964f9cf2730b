namespace Fentadex.Views
{
    /// <summary>
    /// Details of a staff post, shown with the news flash details page's layout.
    /// </summary>
    public class UserGeneratedItemDetailsPage : NewsFlashDetailsPage
    {
        public UserGeneratedItemDetailsPage()
        {
            Title = "POST";
        }
    }
}
