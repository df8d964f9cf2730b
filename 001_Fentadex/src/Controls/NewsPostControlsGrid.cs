/*
 * Builds a fixed-height two-column action bar for a news post, with a comment button on the left
 * and a like button on the right, each a centred icon beside a caption. The like icon is two
 * overlapping glyphs whose opacities are switched by data triggers on Model.HasUserLiked, resolved
 * against the binding context the controls inherit from this grid. Callers attach tap handling
 * through the two recognizer lists, which are the inner layouts' own collections. Every
 * constructor wraps its setup in BatchBegin/BatchCommit.
 */
using System.Collections.Generic;
using Fentadex.Views;
using Xamarin.Forms;

namespace Fentadex.Controls
{
	public class NewsPostControlsGrid : Grid
	{
		readonly StackLayout likeLayout;
		readonly StackLayout commentLayout;
		/// <summary>
		/// Returns the layout's live collection, so a recognizer added here makes the whole like
		/// cell tappable, background included, not just the icon or text.
		/// </summary>
		public IList<IGestureRecognizer> LikeGestureRecognizers => likeLayout.GestureRecognizers;
		public IList<IGestureRecognizer> CommentGestureRecognizers => commentLayout.GestureRecognizers;

		public NewsPostControlsGrid()
		{
			this.BatchBegin();

			// The 1-unit column gap lets this grid's background show between the two cells as a
			// thin divider, because each cell paints its own background over the rest.
			ColumnSpacing = 1;
			BackgroundColor = Colors.Color_D7D7D7;

			HeightRequest = 44;

			// Two equal star columns split the width after spacing, e.g. 361 wide gives (361 - 1)
			// / 2 = 180 per cell.
			ColumnDefinitions = new ColumnDefinitionCollection
			{
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
				new ColumnDefinition { Width = new GridLength(1, GridUnitType.Star) },
			};

			commentLayout = new CommentLayout();
			likeLayout = new LikeLayout();

			Grid.SetRow(commentLayout, 0);
			Grid.SetColumn(commentLayout, 0);

			Grid.SetRow(likeLayout, 0);
			Grid.SetColumn(likeLayout, 1);

			Children.Add(commentLayout);
			Children.Add(likeLayout);

			this.BatchCommit();
		}

		/// <summary>
		/// Both labels are added without a row or column, so they sit in cell 0,0 on top of each
		/// other and the triggers decide which one shows.
		/// </summary>
		private class LikeIconGrid : Grid
		{
			internal LikeIconGrid()
			{
				this.BatchBegin();

				var hasLikedIcon = new Label
				{
					FontFamily = "FontAwesome",
					TextColor = Colors.Color_E4487B,
					Text = "\uF004",
					VerticalTextAlignment = TextAlignment.Center,
					FontSize = 23d
				};

				// Each icon has a true and a false trigger, so when HasUserLiked is true or false
				// exactly one icon is opaque; if the binding does not resolve, neither trigger
				// applies and both stay at their default opacity of 1.
				hasLikedIcon.Triggers.Add(new DataTrigger(typeof(Label))
				{
					Binding = new Binding("Model.HasUserLiked"),
					Value = true,
					Setters =
					{
						new Setter
						{
							Property = OpacityProperty,
							Value = 1d
						}
					}
				});

				hasLikedIcon.Triggers.Add(new DataTrigger(typeof(Label))
				{
					Binding = new Binding("Model.HasUserLiked"),
					Value = false,
					Setters =
					{
						new Setter
						{
							Property = OpacityProperty,
							Value = 0d
						}
					}
				});

				var hasNotLikedIcon = new Label
				{
					FontFamily = "FontAwesome",
					TextColor = Colors.Color_B6B6B6,
					Text = "\uF08A",
					VerticalTextAlignment = TextAlignment.Center,
					FontSize = 23d
				};

				hasNotLikedIcon.Triggers.Add(new DataTrigger(typeof(Label))
				{
					Binding = new Binding("Model.HasUserLiked"),
					Value = true,
					Setters =
					{
						new Setter
						{
							Property = OpacityProperty,
							Value = 0d
						}
					}
				});

				hasNotLikedIcon.Triggers.Add(new DataTrigger(typeof(Label))
				{
					Binding = new Binding("Model.HasUserLiked"),
					Value = false,
					Setters =
					{
						new Setter
						{
							Property = OpacityProperty,
							Value = 1d
						}
					}
				});

				Children.Add(hasLikedIcon);
				Children.Add(hasNotLikedIcon);

				this.BatchCommit();
			}
		}

		private class LikeLayout : StackLayout
		{
			internal LikeLayout()
			{
				this.BatchBegin();

				var iconGrid = new LikeIconGrid();

				var label = new ExtendedLabel
				{
					FontFamily = "Lato-Regular",
					FontSize = 14,
					Text = "LIKE",
					VerticalTextAlignment = TextAlignment.Center,
					TextColor = Colors.Color_6C6C6C
				};

				BackgroundColor = Colors.Color_EAEAEA;
				Orientation = StackOrientation.Horizontal;
				VerticalOptions = LayoutOptions.CenterAndExpand;
				HorizontalOptions = LayoutOptions.FillAndExpand;
				Padding = new Thickness(0);

				var layout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					Spacing = 10,
					HeightRequest = 44,
					Children =
					{
						iconGrid,
						label
					}
				};

				Children.Add(layout);

				this.BatchCommit();
			}
		}

		private class CommentLayout : StackLayout
		{
			internal CommentLayout()
			{
				this.BatchBegin();

				var icon = new Label
				{
					FontFamily = "FontAwesome",
					TextColor = Colors.Color_B6B6B6,
					Text = "\uF0E5",
					VerticalTextAlignment = TextAlignment.Center,
					FontSize = 23d
				};

				var label = new ExtendedLabel
				{
					FontFamily = "Lato-Regular",
					FontSize = 14,
					Text = "COMMENT",
					VerticalTextAlignment = TextAlignment.Center,
					TextColor = Colors.Color_6C6C6C
				};

				BackgroundColor = Colors.Color_EAEAEA;
				Orientation = StackOrientation.Horizontal;
				VerticalOptions = LayoutOptions.CenterAndExpand;
				HorizontalOptions = LayoutOptions.FillAndExpand;
				Padding = new Thickness(0);

				var layout = new StackLayout
				{
					Orientation = StackOrientation.Horizontal,
					HorizontalOptions = LayoutOptions.CenterAndExpand,
					Spacing = 10,
					HeightRequest = 44,
					Children =
					{
						icon,
						label
					}
				};

				Children.Add(layout);

				this.BatchCommit();
			}
		}
	}
}
