/*
 * Holds the user currently picked in a selection, null until set.
 */
namespace Fentadex.Model
{
    public class UserSelectionContainer 
    {
        public UserSelectionContainer()
        {
        }

        public MinimumUserInfo SelectedUser { get; set; }
    }
}
