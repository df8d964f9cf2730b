/*
 * Builds one side-menu row in code as a horizontal stack holding a title label and a badge. The
 * row's background and title colours follow IsSelected. A tap sets the row selected, then raises
 * Tapped, then runs Command with a null parameter if it can execute. Nothing in this class sets
 * IsSelected back to false.
 */
using System;
using System.Windows.Input;
using Fentadex.Controls;
using Fentadex.Converters;
using Fentadex.Services;
using Xamarin.Forms;

namespace Fentadex.Views
{
    /// <summary>
    /// One row of the side menu: its title, highlighted while selected, and a badge with the count
    /// of its BadgeCountProvider. A tap selects it, raises Tapped and runs Command.
    /// </summary>
    public class MenuPageItem : ContentView
    {
        public static readonly BindableProperty CommandProperty =
            BindableProperty.Create(nameof(Command), typeof(ICommand), typeof(MenuPageItem));

        /// <summary>
        /// Because of the change callback, setting IsSelected from code or through a binding
        /// recolours the row at once.
        /// </summary>
        public static readonly BindableProperty IsSelectedProperty =
            BindableProperty.Create(nameof(IsSelected), typeof(bool), typeof(MenuPageItem), false, propertyChanged: (b, o, n) => ((MenuPageItem)b).UpdateColors());

        readonly Label titleLabel;
        readonly Badge badge;
        /// <summary>
        /// This is a plain field, not a bindable property, so BadgeCountProvider cannot itself be
        /// the target of a binding.
        /// </summary>
        IBadgeCountProvider badgeCountProvider;

        public event EventHandler Tapped;

        public MenuPageItem()
        {
            titleLabel = new Label { FontFamily = "Lato-Light", FontSize = 17, VerticalTextAlignment = TextAlignment.Center, HorizontalOptions = LayoutOptions.FillAndExpand };
            badge = new Badge(20, 20, 12, 10) { BoxColor = Colors.Color_E4487B, TextColor = Color.White, FontFamily = "Lato-Regular", VerticalOptions = LayoutOptions.Center };
            Content = new StackLayout { Orientation = StackOrientation.Horizontal, Padding = new Thickness(15), Children = { titleLabel, badge } };
            GestureRecognizers.Add(new TapGestureRecognizer { Command = new Command(OnTapped) });
            // Applies the unselected colours at once, because the property-changed callback does
            // not fire for the default false.
            UpdateColors();
        }

        public string Title
        {
            get { return titleLabel.Text; }
            set { titleLabel.Text = value; }
        }

        public string PageName { get; set; }

        public bool IsSelected
        {
            get { return (bool)GetValue(IsSelectedProperty); }
            set { SetValue(IsSelectedProperty, value); }
        }

        public ICommand Command
        {
            get { return (ICommand)GetValue(CommandProperty); }
            set { SetValue(CommandProperty, value); }
        }

        public IBadgeCountProvider BadgeCountProvider
        {
            get { return badgeCountProvider; }
            set
            {
                badgeCountProvider = value;
                // Each assignment replaces the badge's text binding with one sourced from the new
                // provider, so the badge follows that provider's BadgeCount changes through the
                // converter.
                badge.SetBinding(Badge.TextProperty, new Binding(nameof(IBadgeCountProvider.BadgeCount), source: value, converter: new BadgeCountToStringConverter()));
            }
        }

        void OnTapped()
        {
            // Setting IsSelected before raising Tapped means that handlers already see this row as
            // selected.
            IsSelected = true;
            Tapped?.Invoke(this, EventArgs.Empty);
            // A command that cannot execute is skipped without notice, but the row is still
            // selected and Tapped has already been raised.
            if (Command != null && Command.CanExecute(null))
            {
                Command.Execute(null);
            }
        }

        void UpdateColors()
        {
            BackgroundColor = IsSelected ? Colors.Color_272727 : Colors.Color_383838;
            titleLabel.TextColor = IsSelected ? Colors.Color_EDF065 : Colors.Color_E2E2E2;
        }
    }
}
