/*
 * Builds, in code, the visual for one quick poll choice: a one-row, two-column grid with a marker
 * on the left and the choice text on the right, bound to the row's IsSelected and Text. The marker
 * column holds two stacked labels bound to opposite values of IsSelected, so exactly one is
 * visible: the grey outline when unselected and the green check when selected.
 */
using Fentadex.Controls;
using Xamarin.Forms;

namespace Fentadex.Views
{
	public partial class QuickPollDetailsPage : ContentPageBase, ICommentAndLikeView
	{
		private sealed class ChoiceRowTemplate
		{
			internal object LoadDataTemplate()
			{
				// Styles, colours and the converter are looked up here each time a row is built,
				// so those keys must already be in the application's resources by then; a missing
				// key makes the ResourceDictionary indexer throw.
				var resources = Application.Current.Resources;

				var rowDefinition = new RowDefinition();
				var markerColumn = new ColumnDefinition();
				var textColumn = new ColumnDefinition();
				var unselectedMarker = new Label();
				var selectedMarker = new Label();
				var markerLayout = new StackLayout();
				var textLabel = new ExtendedLabel();
				var textLayout = new StackLayout();
				var grid = new Grid();

				rowDefinition.SetValue(RowDefinition.HeightProperty, GridLength.Star);
				grid.RowDefinitions.Add(rowDefinition);
				// The marker column is only as wide as the marker, and the star text column takes
				// the rest of the row's width.
				markerColumn.SetValue(ColumnDefinition.WidthProperty, GridLength.Auto);
				grid.ColumnDefinitions.Add(markerColumn);
				textColumn.SetValue(ColumnDefinition.WidthProperty, GridLength.Star);
				grid.ColumnDefinitions.Add(textColumn);

				markerLayout.SetValue(Grid.RowProperty, 0);
				markerLayout.SetValue(Grid.ColumnProperty, 0);
				// The right padding of 5 keeps the marker off the text.
				markerLayout.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0, 0, 5, 0));
				markerLayout.SetValue(View.HorizontalOptionsProperty, LayoutOptions.Center);
				markerLayout.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);

				unselectedMarker.SetValue(Label.FontSizeProperty, 20.0);
				unselectedMarker.SetValue(Label.TextColorProperty, Color.FromHex("#AAAAAA"));
				// The inverse converter makes this outline visible only while the choice is not
				// selected, the opposite of the check below.
				unselectedMarker.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected", converter: (IValueConverter)resources["InverseBooleanValueConverter"]));
				unselectedMarker.SetValue(VisualElement.StyleProperty, resources["label-fa-circle-o"]);
				markerLayout.Children.Add(unselectedMarker);

				selectedMarker.SetValue(Label.FontSizeProperty, 20.0);
				selectedMarker.SetValue(Label.TextColorProperty, resources["FentadexGreen"]);
				selectedMarker.SetBinding(VisualElement.IsVisibleProperty, new Binding("IsSelected"));
				selectedMarker.SetValue(VisualElement.StyleProperty, resources["label-fa-check-circle"]);
				markerLayout.Children.Add(selectedMarker);
				grid.Children.Add(markerLayout);

				textLayout.SetValue(Grid.RowProperty, 0);
				textLayout.SetValue(Grid.ColumnProperty, 1);
				// The text gets top, right and bottom padding but none on the left, where the
				// marker's padding already leaves a gap.
				textLayout.SetValue(Xamarin.Forms.Layout.PaddingProperty, new Thickness(0, 10, 15, 15));
				textLayout.SetValue(View.VerticalOptionsProperty, LayoutOptions.Center);

				textLabel.SetValue(Label.FontSizeProperty, 14.0);
				textLabel.SetValue(Label.TextColorProperty, Colors.Color_E2E2E2);
				textLabel.SetValue(Label.FontFamilyProperty, "Lato-Light");
				textLabel.SetBinding(Label.TextProperty, new Binding("Text"));
				textLayout.Children.Add(textLabel);
				grid.Children.Add(textLayout);
				// The grid is returned as object so that this method can serve as a DataTemplate's
				// content factory.
				return grid;
			}
		}
	}
}
