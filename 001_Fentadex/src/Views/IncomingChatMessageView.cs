/*
 * Renders one incoming chat message, with the avatar on the left and the text in a bubble filling
 * the rest of the row. It sets the values directly when the binding context changes, not through
 * bindings, and only when that context is a ChatMessageWithUser. The label and image fields are
 * assigned inside the object initializers during construction, so construction must finish before
 * any context change can update them.
 */
using Xamarin.Forms;
using Fentadex.Model;
using Fentadex.Controls;

namespace Fentadex.Views
{
    public class IncomingChatMessageView : ContentView
    {
        /// <summary>
        /// Assigned inside SetupMessageLayout's initializer; UpdateProperties relies on it being
        /// set already.
        /// </summary>
        private Label messageLabel;
        private Image avatarImage;

        public IncomingChatMessageView()
        {
            // Construction is wrapped in BatchBegin and BatchCommit so the whole tree is assembled
            // before the batch is committed.
            BatchBegin();
            SetupGrid();
            BatchCommit();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();
            // A null or differently typed context makes `as` return null, and the early return
            // keeps whatever text and image were shown before.
            var bindingContext = BindingContext as ChatMessageWithUser;
            if (bindingContext == null)
                return;

            UpdateProperties(bindingContext);
        }

        void UpdateProperties(ChatMessageWithUser context)
        {
            // Message and User must both be non-null, or these accesses throw a
            // NullReferenceException.
            messageLabel.Text = context.Message.Content;
            avatarImage.Source = context.User.PictureUrl;
        }

        void SetupGrid()
        {
            // Auto then star columns: at width 375, 375 − 2×10 padding − 40 avatar − 15 spacing
            // leaves 300 for the message.
            var grid = new Grid
            {
                ColumnDefinitions =
                {
                    new ColumnDefinition {Width = GridLength.Auto},
                    new ColumnDefinition {Width = new GridLength(1, GridUnitType.Star)}
                },
                Padding = new Thickness(10),
                ColumnSpacing = 15,
                BackgroundColor = Colors.Color_FAFAFA
            };

            SetupAvatarLayout(grid);
            SetupMessageLayout(grid);
            
            Content = grid;
        }

        void SetupAvatarLayout(Grid parent)
        {
            // The top padding of 4 moves the 40×40 avatar slightly down from the row's top edge.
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
                                        VerticalOptions = LayoutOptions.Center
                                    })
                }
            };

            parent.Children.Add(avatarLayout, 0, 0);
        }

        void SetupMessageLayout(Grid parent)
        {
            // The bubble and the padded text grid share one cell, and the later child draws on
            // top, so the text overlays the bubble. The text padding of 20 left and 10 right
            // mirrors the outgoing view's 10 and 20.
            var grid = new Grid
            {
                Children =
                {
                    new ChatBubble
                    {
                        BubbleType = BubbleType.Incoming
                    },
                    new Grid
                    {
                        Padding = new Thickness(20,15,10,15),
                        Children =
                        {
                            (messageLabel = new ExtendedLabel
                                            {
                                                FontSize =14,
                                                FontFamily = "Lato-Light",
                                                TextColor = Colors.Color_383838
                                            })
                        }
                    }
                }
            };

            // Column 1 is the star column, so the message takes the space left after the avatar.
            parent.Children.Add(grid, 1, 0);
        }
    }
}
