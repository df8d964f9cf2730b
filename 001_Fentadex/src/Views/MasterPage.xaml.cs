/*
 * Hosts a master/detail shell whose detail area starts on the news page and is replaced whenever
 * the menu's user photo or a menu item is tapped. Before each swap, every page in the shell's and
 * the current detail's modal and navigation stacks is told it is being navigated from. The tap is
 * then logged to analytics, the new page is resolved from the service locator and wrapped in a
 * fresh navigation page, and the menu closes. For menu items, badge counting moves from the old
 * item to the new one.
 */
using CommonServiceLocator;
using Prism.Navigation;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Fentadex.Controls;
using Fentadex.Services;
using Fentadex.ViewModels;
using Xamarin.Forms;

namespace Fentadex.Views
{
    public partial class MasterPage : MasterDetailPage
    {
        public MasterPage()
        {
            InitializeComponent();

            Detail = new FentadexNavigationPage(new NewsPage());
        }

        /// <summary>
        /// Fires when the view model is assigned, so start-up can begin before the page appears.
        /// The cast expects the binding context to be a MasterPageViewModel.
        /// </summary>
        private async void MasterDetailPage_BindingContextChanged(object sender, EventArgs e)
        {
            await ((MasterPageViewModel)BindingContext).NotifyViewAppeared();
        }

        private async void MasterDetailPage_Appearing(object sender, EventArgs e)
        {
            await ((MasterPageViewModel)BindingContext).NotifyViewAppeared();
        }

        private void MenuPage_UserPhotoTapped(object sender, EventArgs e)
        {
            NotifyPagesNavigatingFrom();

            AnalyticsFacade.Track("User Photo tapped");

            var userPhotoPage = ServiceLocator.Current.GetInstance<ProfilePhotoPage>();

            Detail = new FentadexNavigationPage(userPhotoPage);
            IsPresented = false;
        }

        private void MenuPage_SelectionChanged(object sender, MenuItemSelectionChangedEventArgs e)
        {
            NotifyPagesNavigatingFrom();

            AnalyticsFacade.Track("Hamburger menu item tapped",
                new Dictionary<string, string> { { "Page name", e.NewItem.PageName } });

            // The item's page name is also the service locator key. The "as" cast turns a resolved
            // object that is not a Page into null.
            var page = ServiceLocator.Current.GetInstance<object>(e.NewItem.PageName) as Page;

            Detail = new FentadexNavigationPage(page);
            IsPresented = false;

            // Runs after the swap, so only the newly shown item's badge provider stays activated.
            HandleBadgeCountProviderUpdate(e.OldItem, e.NewItem);
        }

        private void NotifyPagesNavigatingFrom()
        {
            // The shell's own stacks are walked first, modal pages before the navigation stack,
            // and the detail's stacks after them.
            var pageTree = Navigation.ModalStack.Concat(Navigation.NavigationStack);

            foreach (var page in pageTree)
            {
                NotifyNavigatedFrom(page);
            }

            var navigationPage = Detail as NavigationPage;

            if (navigationPage != null)
            {
                // The current page is the last of the stack, so it is notified last, and once.
                pageTree = navigationPage.Navigation.ModalStack.Concat(navigationPage.Navigation.NavigationStack);

                foreach (var page in pageTree)
                {
                    NotifyNavigatedFrom(page);
                }
            }
        }

        private async Task NotifyViewAppeared()
        {
            var viewModel = (MasterPageViewModel)BindingContext;
            await viewModel.NotifyViewAppeared();
        }

        private static void NotifyNavigatedFrom(Page page)
        {
            // Only view models that implement Prism's INavigationAware are notified. Other binding
            // contexts are skipped.
            var viewModel = page.BindingContext as INavigationAware;

            if (viewModel != null)
            {
                // Each call gets a new parameter set that carries the "ClosingView" key.
                viewModel.OnNavigatedFrom(new NavigationParameters { { "ClosingView", string.Empty } });
            }
        }

        private static void HandleBadgeCountProviderUpdate(MenuPageItem oldItem, MenuPageItem newItem)
        {
            // Each null check lets its item, or that item's provider, be absent without stopping
            // the other update.
            if (oldItem != null && oldItem.BadgeCountProvider != null)
                oldItem.BadgeCountProvider.IsActivated = false;

            if (newItem != null && newItem.BadgeCountProvider != null)
                newItem.BadgeCountProvider.IsActivated = true;
        }
    }
}
