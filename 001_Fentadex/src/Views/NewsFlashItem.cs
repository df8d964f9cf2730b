/*
 * Builds one feed entry for a news-flash post as a dark vertical stack: an edge-to-edge image,
 * then a padded inner layout with header, title, content and metadata row, then the base class's
 * attachment, link, like/comment and divider sections. All controls are created once in the
 * constructor. When the binding context becomes a NewsSummaryViewModel, the image source and label
 * texts are set directly from its model rather than through bindings. UpdateProperties relies on
 * fields and on the base-class time label and badge created during construction, so construction
 * must finish before any context is assigned.
 */
using System;
using System.Text;

using Prism.Services;
using Prism.Mvvm;

using Xamarin.Forms;

using Fentadex.Controls;
using Fentadex.Services;
using Fentadex.ViewModels;
using Fentadex.Converters;
using Fentadex.Model;

namespace Fentadex.Views
{
	public sealed class NewsFlashItem : NewsItemBase
	{
		Label titleLabel;
		Label contentLabel;
		Image image;

		public NewsFlashItem()
		{
			// Batching defers layout until every section has been appended, so the stack is not
			// re-measured after each child is added.
			BatchBegin ();

			BackgroundColor = Colors.Color_4F4F4F;
			Spacing = 0;

			// The image is added to this outer stack, not the padded inner layout, so it has no
			// padding and sits above everything else; child order follows call order.
			SetupImage (this);
			SetupInnerLayout();
			SetupAttachments ();
			SetupLinks();
			SetUpButtons();
			SetupDivider ();

			BatchCommit ();
		}

		#region Overrides

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// Any other context type, including null, leaves the previously set texts and image in
			// place.
			var viewModel = BindingContext as NewsSummaryViewModel;
			if (viewModel != null)
			{
				UpdateProperties(viewModel);
			}
		}

		#endregion

		#region Implementation

		private void UpdateProperties(NewsSummaryViewModel viewModel)
		{
			var model = viewModel.Model;
			var markupConverter = new MarkupToFormattedStringConverter();
			var relativeTimeConverter = new RelativeTimeStringToFormattedStringConverter();

			image.Source = model.ImageUrl;
			// The converter is called directly with null target type, parameter and culture, and
			// its result is cast to FormattedString.
			titleLabel.FormattedText = (FormattedString) markupConverter.Convert(model.Post.TitleWithMarkup, null, null, null);
			contentLabel.FormattedText = (FormattedString) markupConverter.Convert(model.Post.ContentWithMarkup, null, null, null);
			RelativeTimeLabel.FormattedText = (FormattedString) relativeTimeConverter.Convert(model, null, null, null);
			// The SCHEDULED badge shows when DoNotSendBefore is later than the current time; this
			// is checked only when the binding context changes.
			ShowScheduledBadge = model.Post.DoNotSendBefore > DateTimeOffset.Now;
		}

		private void SetupInnerLayout()
		{
			var layout = new StackLayout
			{
				Padding = new Thickness(15),
				Spacing = 15
			};

			SetupHeaderLabel(layout);
			SetupTitleLabel(layout);
			SetupContentLabel(layout);
			// Both label callbacks turn the time and count text grey, and the grid's padding is
			// zeroed so the inner layout's 15-unit padding alone sets the margins.
			SetupMetadataGrid(layout, label => label.TextColor = Colors.Color_B3B3B3, label => label.TextColor = Colors.Color_B3B3B3, grid => grid.Padding = new Thickness(0));

			Children.Add(layout);
		}

		private void SetupHeaderLabel(StackLayout layout)
		{
			layout.Children.Add(new ExtendedLabel
			{
				TextColor = Colors.Color_EDF065,
				VerticalOptions = LayoutOptions.Center,
				FormattedText = new FormattedString
				{
					Spans =
					{
						new Span{ Text="\uF0E7  ", FontFamily = "FontAwesome", FontSize = 13},
						new Span{ Text="NEWS FLASH", FontFamily="Lato-Light", FontSize = 15 }
					}
				}
			});
		}

		private void SetupTitleLabel(StackLayout layout)
		{
			titleLabel = new ExtendedLabel
			{
				FontSize = 16,
				TextColor = Colors.Color_E2E2E2,
				FontFamily="Lato-Light",
			};

			layout.Children.Add(titleLabel);
		}

		private void SetupImage(StackLayout layout)
		{
			image = new Xamarin.Forms.Image();
			layout.Children.Add(image);
		}

		private void SetupContentLabel(StackLayout layout)
		{
			contentLabel = new ExtendedLabel
			{
				FontSize = 14,
				TextColor = Colors.Color_E2E2E2,
				FontFamily="Lato-Light",
			};

			layout.Children.Add(contentLabel);
		}

		#endregion
	}
}
