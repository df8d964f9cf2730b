/*
 * Backs the menu page: when the view appears it awaits the app's one-time startup and refreshes
 * the current user, and its sign-out command asks for confirmation before signing out and showing
 * the unauthenticated root page.
 */
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Mvvm;
using System.Threading.Tasks;
using Fentadex.Services;
using Fentadex.Services.Accounts;
using Fentadex.Services.Application;

namespace Fentadex.ViewModels
{
    public class MenuPageViewModel : BindableBase
    {
        public MenuPageViewModel()
        {
            signOutCommand = DelegateCommand.FromAsyncHandler(ExecuteSignOut);
        }

        readonly DelegateCommand signOutCommand;
        public DelegateCommand SignOutCommand => signOutCommand;

        public CurrentUserProvider CurrentUserProvider => FentadexApp.CurrentUserProvider;

        public async Task NotifyViewAppeared()
        {
            try
            {
                await FentadexApp.StartUpOnceAsync();

                // This is raised only after startup completes, because the getter rereads
                // FentadexApp each time. If startup throws, this notification is skipped.
                OnPropertyChanged(nameof(CurrentUserProvider));
            }
            catch { }
        }

        async Task ExecuteSignOut()
        {
            var shouldSignOut = await UserDialogs.Instance.ConfirmAsync(
                "Are you sure you want to sign out",
                "Sign out",
                "Yes",
                "No");

            if (shouldSignOut)
            {
                // Sign-out is awaited before the root page is replaced, so the unauthenticated
                // page appears only once sign-out finishes.
                await SignInManager.SignOutAsync();
                RootPageService.SetUnauthenticatedRootPage();
            }
        }
    }
}
