/*
 * Bindable view that carries a BubbleType, defaulting to Incoming with one-way binding, and fills
 * and expands in both directions; it holds no drawing code of its own.
 */
using Xamarin.Forms;

namespace Fentadex.Controls
{
  public class ChatBubble : View
  {
    public ChatBubble()
    {
      this.VerticalOptions = LayoutOptions.FillAndExpand;
      this.HorizontalOptions = LayoutOptions.FillAndExpand;
    }

    public BubbleType BubbleType
    {
      get { return (BubbleType)GetValue(BubbleTypeProperty); }
      set { SetValue(BubbleTypeProperty, value); }
    }

    public static readonly BindableProperty BubbleTypeProperty = BindableProperty.Create(nameof(BubbleType), typeof(BubbleType), typeof(ChatBubble), BubbleType.Incoming, BindingMode.OneWay);
  }
}
