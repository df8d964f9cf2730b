using Fentadex.Controls;
using Xamarin.Forms;

namespace Fentadex.Views
{
	public partial class QuickPollDetailsPage : ContentPageBase, ICommentAndLikeView
	{
		private sealed partial class gj
		{
			/// <summary>
			/// Builds one answer row for the poll list: a two-column grid with the selection marker
			/// on the left and the option text on the right. Each call returns a new grid, so every
			/// row gets its own views.
			/// </summary>
			internal object LoadDataTemplate()
			{
				// The converter, styles and green colour are looked up by key in the application
				// resources. A missing key throws here when the row is built.
				var resources = Application.Current.Resources;

				var rowDefinition = new RowDefinition();
				var columnDefinition = new ColumnDefinition();
				var columnDefinition2 = new ColumnDefinition();
				var label = new Label();
				var label2 = new Label();
				var stackLayout = new StackLayout();
				var extendedLabel = new ExtendedLabel();
				var stackLayout2 = new StackLayout();
				var grid = new Grid();

				rowDefinition.SetValue(RowDefinition.HeightProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
				grid.RowDefinitions.Add(rowDefinition);
				// The Auto column sizes to the marker icon, and the star column gives all
				// remaining width to the option text.
				columnDefinition.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("Auto"));
				grid.ColumnDefinitions.Add(columnDefinition);
				columnDefinition2.SetValue(ColumnDefinition.WidthProperty, new GridLengthTypeConverter().ConvertFromInvariantString("*"));
				grid.ColumnDefinitions.Add(columnDefinition2);

				stackLayout.SetValue(Grid.RowProperty, 0);
				stackLayout.SetValue(Grid.ColumnProperty, 0);
				stackLayout.SetValue(Xamarin.Forms.Layout.PaddingProperty, new ThicknessTypeConverter().ConvertFromInvariantString("0,0,5,0"));
				stackLayout.SetValue(View.HorizontalOptionsProperty, new LayoutOptionsConverter().ConvertFromInvariantString("Center"));
				stackLayout.SetValue(View.VerticalOptionsProperty, new LayoutOptionsConverter().ConvertFromInvariantString("Center"));

				label.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("20"));
				label.SetValue(Label.TextColorProperty, new ColorTypeConverter().ConvertFromInvariantString("#AAAAAA"));
				// The two markers bind to the same IsSelected value, one through the inverse
				// converter, so exactly one of them shows at a time. Both sit in one StackLayout,
				// so the hidden one takes no space.
				label.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected", converter: (IValueConverter)resources["InverseBooleanValueConverter"]));
				label.SetValue(VisualElement.StyleProperty, resources["label-fa-circle-o"]);
				stackLayout.Children.Add(label);

				label2.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("20"));
				label2.SetValue(Label.TextColorProperty, resources["FentadexGreen"]);
				label2.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
				label2.SetValue(VisualElement.StyleProperty, resources["label-fa-check-circle"]);
				stackLayout.Children.Add(label2);
				grid.Children.Add(stackLayout);

				stackLayout2.SetValue(Grid.RowProperty, 0);
				stackLayout2.SetValue(Grid.ColumnProperty, 1);
				// The paddings work out to a 5-unit gap between the marker and the text, plus 15
				// units to the right of the text.
				stackLayout2.SetValue(Xamarin.Forms.Layout.PaddingProperty, new ThicknessTypeConverter().ConvertFromInvariantString("0,10,15,15"));
				stackLayout2.SetValue(View.VerticalOptionsProperty, new LayoutOptionsConverter().ConvertFromInvariantString("Center"));

				extendedLabel.SetValue(Label.FontSizeProperty, new FontSizeConverter().ConvertFromInvariantString("14"));
				extendedLabel.SetValue(Label.TextColorProperty, new ColorTypeConverter().ConvertFromInvariantString("#E2E2E2"));
				extendedLabel.SetValue(Label.FontFamilyProperty, "Lato-Light");
				extendedLabel.SetBinding(Label.TextProperty, new Binding("Text"));
				stackLayout2.Children.Add(extendedLabel);
				grid.Children.Add(stackLayout2);
				return grid;
			}
		}
	}
}
