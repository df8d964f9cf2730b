/*
 * Drives a side menu: it tracks which item is current, raises events when the user photo or a
 * different item is tapped, and shows an active icon while any badge count is nonzero. The
 * constructor gives three items badge providers from ambient models. Badge change handlers are
 * attached only between OnAppearing and OnDisappearing. Setting a binding context and the page
 * appearing both pass on to the view model's NotifyViewAppeared.
 */
using System;
using System.ComponentModel;
using Xamarin.Forms;

using Fentadex.ViewModels;

namespace Fentadex.Views
{
    public partial class MenuPage : ContentPage
    {
        /// <summary>
        /// The five items, walked to clear selection on every item other than the one tapped.
        /// </summary>
        private readonly MenuPageItem[] menuPageItems;
        /// <summary>
        /// Null after a photo tap, so the next item tap always raises SelectionChanged with a null
        /// old item.
        /// </summary>
        MenuPageItem currentItem;

        public event EventHandler UserPhotoTapped;
        protected virtual void OnUserPhotoTapped(EventArgs e)
        {
            EventHandler handler = UserPhotoTapped;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public event EventHandler<MenuItemSelectionChangedEventArgs> SelectionChanged;
        protected virtual void OnSelectionChanged(MenuItemSelectionChangedEventArgs e)
        {
            EventHandler<MenuItemSelectionChangedEventArgs> handler = SelectionChanged;
            if (handler != null)
            {
                handler(this, e);
            }
        }

        public MenuPage()
        {
            InitializeComponent();

            this.menuPageItems = new MenuPageItem[] { this.NewsMenuPageItem, this.MessagesMenuPageItem, this.SuggestionBoxMenuPageItem, this.SurveysMenuPageItem, this.SignOutMenuPageItem };
            this.currentItem = this.NewsMenuPageItem;

            this.NewsMenuPageItem.BadgeCountProvider = Services.NewsFeed.AmbientNewsFeedModel.BadgeCountProvider;
            // Only the news provider is activated, matching the starting current item.
            this.NewsMenuPageItem.BadgeCountProvider.IsActivated = true;

            // Suggestion box and sign-out get no provider, so UpdateIcon and the subscriptions
            // touch only these three.
            this.MessagesMenuPageItem.BadgeCountProvider = Services.ChatContainers.AmbientChatModel.BadgeCountProvider;

            this.SurveysMenuPageItem.BadgeCountProvider = Services.Surveys.AmbientSurveyModel.BadgeCountProvider;

            this.UserPhotoImage.GestureRecognizers.Add(new TapGestureRecognizer
            {
                Command = new Command(this.ExecuteUserPhotoTapped)
            });

            // Sets the icon from the current counts, since change handlers are not attached until
            // OnAppearing.
            this.UpdateIcon();
        }

        protected override void OnAppearing()
        {
            base.OnAppearing();

            // Each attachment here is paired with a removal in OnDisappearing; otherwise repeated
            // appearances would stack handlers and run UpdateIcon several times per change.
            this.NewsMenuPageItem.BadgeCountProvider.PropertyChanged += this.BadgeCountProvider_PropertyChanged;
            this.MessagesMenuPageItem.BadgeCountProvider.PropertyChanged += this.BadgeCountProvider_PropertyChanged;
            this.SurveysMenuPageItem.BadgeCountProvider.PropertyChanged += this.BadgeCountProvider_PropertyChanged;
        }

        protected override void OnDisappearing()
        {
            base.OnDisappearing();

            this.NewsMenuPageItem.BadgeCountProvider.PropertyChanged -= this.BadgeCountProvider_PropertyChanged;
            this.MessagesMenuPageItem.BadgeCountProvider.PropertyChanged -= this.BadgeCountProvider_PropertyChanged;
            this.SurveysMenuPageItem.BadgeCountProvider.PropertyChanged -= this.BadgeCountProvider_PropertyChanged;
        }

        private void BadgeCountProvider_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Ignores other notifications from the providers, such as IsActivated.
            if (e.PropertyName != "BadgeCount")
            {
                return;
            }

            this.UpdateIcon();
        }

        private void UpdateIcon()
        {
            // For counts 0, 2 and 0 the total is 2, so the active icon is chosen; all zero gives
            // the plain icon.
            int total = this.NewsMenuPageItem.BadgeCountProvider.BadgeCount + this.MessagesMenuPageItem.BadgeCountProvider.BadgeCount + this.SurveysMenuPageItem.BadgeCountProvider.BadgeCount;

            // The arguments are for iOS, Android and Windows Phone in that order, so Windows Phone
            // gets no icon.
            this.Icon = total > 0 ? Device.OnPlatform("hamburger_active.png", "slideout_active.png", null) : Device.OnPlatform("hamburger.png", "slideout.png", null);
        }

        private void ExecuteUserPhotoTapped()
        {
            // The photo is not a menu item, so every item is cleared.
            foreach (var menuPageItem in this.menuPageItems)
            {
                menuPageItem.IsSelected = false;
            }

            // Deactivates the badge provider of the item being left; items without a provider are
            // skipped by the null check.
            if (this.currentItem != null && this.currentItem.BadgeCountProvider != null)
            {
                this.currentItem.BadgeCountProvider.IsActivated = false;
            }
            this.currentItem = null;

            this.OnUserPhotoTapped(EventArgs.Empty);
        }

        private void MenuPageItem_Tapped(object sender, EventArgs e)
        {
            var menuPageItem = (MenuPageItem)sender;
            
            foreach (var otherMenuPageItem in this.menuPageItems)
            {
                // The tapped item is skipped, so its own selection state is left as it is.
                if (otherMenuPageItem != sender)
                {
                    otherMenuPageItem.IsSelected = false;
                }
            }

            // Tapping the current item again raises nothing. The event fires before currentItem
            // changes, and the old and new items travel in the arguments.
            if (menuPageItem != this.currentItem)
            {
                this.OnSelectionChanged(new MenuItemSelectionChangedEventArgs(this.currentItem, menuPageItem));
                this.currentItem = menuPageItem;
            }
        }

        private async void MenuPage_BindingContextChanged(object sender, EventArgs e)
        {
            var viewModel = (MenuPageViewModel)this.BindingContext;
            
            await viewModel.NotifyViewAppeared();
        }

        private async void MenuPage_Appearing(object sender, EventArgs e)
        {
            // An appearance with no binding context yet is skipped; assigning the context later
            // calls the view model itself.
            if (this.BindingContext == null)
            {
                return;
            }

            await this.NotifyViewAppeared();
        }

        private async System.Threading.Tasks.Task NotifyViewAppeared()
        {
            var viewModel = (MenuPageViewModel)this.BindingContext;

            await viewModel.NotifyViewAppeared();
        }
    }
}
