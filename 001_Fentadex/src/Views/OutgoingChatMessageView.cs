/*
 * Renders one outgoing chat message as the mirror of the incoming view: the bubble fills the left
 * column and the avatar sits in an auto-width column on the right. Text is end-aligned within its
 * padded grid. As in the incoming view, values are written directly when the binding context
 * changes, and only for a ChatMessageWithUser. The label and image fields are set during
 * construction.
 */
using Fentadex.Controls;
using Fentadex.Model;
using Xamarin.Forms;

namespace Fentadex.Views
{
    public class OutgoingChatMessageView : ContentView
    {
        /// <summary>
        /// Both fields are assigned inside initializers in the setup methods and read later by
        /// UpdateProperties.
        /// </summary>
        Label messageLabel;
        Image avatarImage;

        public OutgoingChatMessageView()
        {
            // The whole control tree is built between BatchBegin and BatchCommit.
            BatchBegin();
            SetupGrid();
            BatchCommit();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // Any other context type, or null, returns early and leaves the previous values in
            // place.
            var bindingContext = BindingContext as ChatMessageWithUser;
            if (bindingContext == null)
                return;

            UpdateProperties(bindingContext);
        }

        void UpdateProperties(ChatMessageWithUser context)
        {
            // Throws a NullReferenceException if Message or User is null on the context.
            messageLabel.Text = context.Message.Content;
            avatarImage.Source = context.User.PictureUrl;
        }

        void SetupGrid()
        {
            // Star then auto columns: at width 375, 375 − 20 padding − 15 spacing − 40 avatar
            // leaves 300 for the message.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)},
                    new ColumnDefinition {Width = GridLength.Auto}
                },
                Padding = new Thickness(10),
                ColumnSpacing = 15,
                BackgroundColor = Colors.Color_FAFAFA
            };

            // The two children go to different columns, so the order here does not change their
            // placement.
            SetupMessageLayout(grid);
            SetupAvatarLayout(grid);

            Content = grid;
        }

        void SetupMessageLayout(Grid parent)
        {
            // The padded text grid is added after the bubble and draws over it; its padding of 10
            // left and 20 right mirrors the incoming view.
            var grid = new Grid
            {
                Children =
                {
                    new ChatBubble
                    {
                        // The label inside is end-aligned, so short messages sit toward the avatar
                        // side.
                        BubbleType = BubbleType.Outgoing
                    },
                    new Grid
                    {
                        Padding = new Thickness(10,15,20,15),
                        Children =
                        {
                            (messageLabel = new ExtendedLabel
                                            {
                                                FontSize =14,
                                                FontFamily = "Lato-Light",
                                                HorizontalTextAlignment = TextAlignment.End,
                                                TextColor = Colors.Color_383838
                                            })
                        }
                    }
                }
            };

            // Column 0 is the star column on the left.
            parent.Children.Add(grid, 0, 0);
        }

        void SetupAvatarLayout(Grid parent)
        {
            var avatarLayout = new StackLayout
            {
                Padding = new Thickness(0, 4, 0, 0),
                Children =
                {
                    (avatarImage = new ImageCircle
                                    {
                                        BackgroundColor = Colors.Color_FAFAFA,
                                        WidthRequest = 40,
                                        HeightRequest = 40,
                                        HorizontalOptions = LayoutOptions.Center,
                                        VerticalOptions = LayoutOptions.Center,                                        
                                    })
                }
            };

            // Column 1 is the auto column, so the avatar stays at the right edge.
            parent.Children.Add(avatarLayout, 1, 0);
        }
    }
}
