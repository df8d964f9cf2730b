using Fentadex.Converters;
using Xamarin.Forms;

namespace Fentadex.Controls
{
    /// <summary>
    /// A rounded box with a short text on it, such as "SCHEDULED" or an unread count. It is as high
    /// as given and widens from the given base width with each character of its text; it is hidden
    /// while the text is empty.
    /// </summary>
    public class Badge : Grid
    {
        public static readonly BindableProperty TextProperty =
            BindableProperty.Create(nameof(Text), typeof(string), typeof(Badge), null);

        readonly RoundedBox box;
        readonly Label label;

        public Badge(double height, double baseWidth, double fontSize, double cornerRadius)
        {
            HeightRequest = height;
            HorizontalOptions = LayoutOptions.Start;
            box = new RoundedBox { CornerRadius = cornerRadius };
            label = new Label { FontSize = fontSize, HorizontalTextAlignment = TextAlignment.Center, VerticalTextAlignment = TextAlignment.Center };
            label.SetBinding(Label.TextProperty, new Binding(nameof(Text), source: this));
            SetBinding(WidthRequestProperty, new Binding(nameof(Text), source: this, converter: new BadgeWidthConverter(baseWidth)));
            SetBinding(IsVisibleProperty, new Binding(nameof(Text), source: this, converter: new BadgeVisibleValueConverter()));
            Children.Add(box);
            Children.Add(label);
        }

        public string Text
        {
            get { return (string)GetValue(TextProperty); }
            set { SetValue(TextProperty, value); }
        }

        public Color BoxColor
        {
            get { return box.Color; }
            set { box.Color = value; }
        }

        public Color TextColor
        {
            get { return label.TextColor; }
            set { label.TextColor = value; }
        }

        public string FontFamily
        {
            get { return label.FontFamily; }
            set { label.FontFamily = value; }
        }
    }
}
