/*
 * Runs a people picker. Each change to Query clears MatchedUsers and, for non-blank text, refills
 * it with the search service's matches minus any whose id is in the exclusion list. OnNavigatedTo
 * has to run before a user is picked, because it supplies both the selection callback and that
 * exclusion list from the navigation parameters. Picking a user awaits the callback, and the page
 * is left only when the callback returns true.
 */
using System;
using System.Collections.ObjectModel;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Fentadex.Model;
using Fentadex.Services.Users;

namespace Fentadex.ViewModels
{
    /// <summary>
    /// Finds people as the query is typed, leaving out the ids given as "Exclude", and hands the
    /// picked one to the "SetSelectedUser" callback; the page closes once the callback accepts.
    /// </summary>
    public class UserSelectionPageViewModel : BindableBase, INavigationAware
    {
        private readonly INavigationService navigationService;
        private readonly DelegateCommand<MinimumUserInfo> selectUserCommand;
        private readonly ObservableCollection<MinimumUserInfo> matchedUsers = new ObservableCollection<MinimumUserInfo>();
        private readonly UserSearchService userSearchService = new UserSearchService();
        private Func<MinimumUserInfo, Task<bool>> setSelectedUser;
        /// <summary>
        /// Starts empty rather than null, so a search before navigation can still filter with
        /// Contains; OnNavigatedTo then replaces it with the caller's array.
        /// </summary>
        private string[] exclude = new string[0];
        private string query;

        public UserSelectionPageViewModel(INavigationService navigationService)
        {
            if (navigationService == null)
            {
                throw new ArgumentNullException(nameof(navigationService));
            }

            this.navigationService = navigationService;
            this.selectUserCommand = DelegateCommand<MinimumUserInfo>.FromAsyncHandler(this.ExecuteSelectUser);
        }

        public DelegateCommand<MinimumUserInfo> SelectUserCommand => this.selectUserCommand;

        public ObservableCollection<MinimumUserInfo> MatchedUsers => this.matchedUsers;

        public string Query
        {
            get { return this.query; }
            set
            {
                // SetProperty returns true only when the text really changed, so setting the same
                // query again does not search again.
                if (this.SetProperty(ref this.query, value))
                {
                    this.UpdateMatchedUsers();
                }
            }
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
            this.setSelectedUser = (Func<MinimumUserInfo, Task<bool>>)parameters["SetSelectedUser"];
            this.exclude = (string[])parameters["Exclude"];
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        private void UpdateMatchedUsers()
        {
            // The list is cleared first, so a blank or whitespace query leaves no stale matches
            // behind.
            this.matchedUsers.Clear();

            if (string.IsNullOrWhiteSpace(this.Query))
            {
                return;
            }

            // The search runs synchronously on every keystroke, and the exclusion filter compares
            // each result's Id against the excluded ids one by one.
            foreach (var user in this.userSearchService.GetUsers(this.Query, null).Where(x => !this.exclude.Contains(x.Id)))
            {
                this.matchedUsers.Add(user);
            }
        }

        private async Task ExecuteSelectUser(MinimumUserInfo user)
        {
            // If the callback returns false, the page stays open and the user can pick someone
            // else.
            if (await this.setSelectedUser(user))
            {
                await this.navigationService.GoBack(false, true);
            }
        }
    }
}
