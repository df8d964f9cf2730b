/*
 * Builds the layout for one chat summary entry entirely in code, with every value bound by path to
 * the BindingContext. An unread marker and an avatar sit in two auto-width columns and span both
 * rows. The participant names take the top of the star column, and a converted summary of the last
 * message takes the bottom. Binding paths are resolved only at run time, so a missing or
 * misspelled property leaves its control empty instead of raising an error.
 */
using Xamarin.Forms;
using Fentadex.Controls;
using Fentadex.Converters;
using Fentadex.Model;

namespace Fentadex.Views
{
    public class ChatContainerView : ContentView
    {
        public ChatContainerView()
        {
            // Start batching messages to the native side 
            BatchBegin();

            // Setup general view properties
            BackgroundColor = Colors.Color_FAFAFA;

            // Setup controls 
            SetupGrid();

            // Re-enable sending further messages to native side 
            BatchCommit();
        }

        private void SetupGrid()
        {
            // Two rows of 40 plus 5 spacing give an 85-high entry. Example at width 375 with the
            // marker visible: 375 − 15 right padding − 10 marker − 45 avatar − 2×15 spacing leaves
            // 275 for the text column.
            var grid = new Grid
            {
                ColumnSpacing = 15,
                RowSpacing = 5,
                Padding = new Thickness(0, 0, 15, 0),

                RowDefinitions =
		        {
			        new RowDefinition { Height = new GridLength(40)},
			        new RowDefinition { Height = new GridLength(40)}
		        },
                ColumnDefinitions =
		        {
			        new ColumnDefinition { Width = GridLength.Auto},
			        new ColumnDefinition { Width = GridLength.Auto},
			        new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star)}

		        }
            };

            // Each helper adds exactly one child at a fixed cell, so all four must run before the
            // grid becomes Content.
            SetupNewMessageBox(grid);
            SetupAvatarImage(grid);
            SetupTitleLabel(grid);
            SetupLastMessageLabel(grid);

            Content = grid;
        }

        void SetupNewMessageBox(Grid grid)
        {
            var boxView = new BoxView
            {
                Color = Colors.Color_EDF065,
                WidthRequest = 10,
                IsVisible = false
            };

            // The binding overrides the initial IsVisible = false once the context supplies
            // HasAnyUnreadMessages; without a context the marker stays hidden.
            boxView.SetBinding(IsVisibleProperty, "HasAnyUnreadMessages");
            grid.Children.Add(boxView, 0, 0);
            // Spanning both rows makes the marker run the full 85-unit height.
            Grid.SetRowSpan(boxView, 2);
        }

        void SetupAvatarImage(Grid grid)
        {
            var image = new ImageCircle
            {
                BackgroundColor = Color.Transparent,
                HeightRequest = 45,
                WidthRequest = 45,
                HorizontalOptions = LayoutOptions.Center,
                VerticalOptions = LayoutOptions.Center
            };

            // If LastMessage or User is null along the dotted path, the binding yields no source
            // rather than throwing.
            image.SetBinding(Image.SourceProperty, "LastMessage.User.PictureUrl");
            grid.Children.Add(image, 1, 0);
            // The 45-unit circle is centred in the 85-unit span, leaving 20 above and below.
            Grid.SetRowSpan(image, 2);            
        }

        void SetupTitleLabel(Grid grid)
        {
            var label = new ExtendedLabel
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 16,
                TextColor = Colors.Color_383838,
                VerticalOptions = LayoutOptions.Fill,
                VerticalTextAlignment = TextAlignment.End,
                FontFamily = "Lato-Light"
            };

            // End alignment in the top row and Start in the bottom row pull the two text lines
            // toward the shared row boundary.
            label.SetBinding(Label.TextProperty, "ParticipantNames");
            grid.Children.Add(label, 2, 0);
            // A span of 1 is the default and is stated only for symmetry with the other children.
            Grid.SetRowSpan(label, 1);            
        }

        void SetupLastMessageLabel(Grid grid)
        {
            var label = new ExtendedLabel
            {
                LineBreakMode = LineBreakMode.TailTruncation,
                FontSize = 14,
                TextColor = Colors.Color_AFB3B3,
                VerticalOptions = LayoutOptions.Fill,
                VerticalTextAlignment = TextAlignment.Start,
                FontFamily = "Lato-Light"
            };

            // MessageToSummaryConverter turns the whole LastMessage object into the displayed
            // text.
            label.SetBinding(Label.TextProperty, "LastMessage", converter: new MessageToSummaryConverter());
            grid.Children.Add(label, 2, 1);
            Grid.SetRowSpan(label, 1);            
        }
    }
}
