/*
 * Builds one feed entry for a quick-poll post: a padded inner layout with header, title, question
 * text, results chart and metadata row, then a full-width vote strip, the like/comment controls
 * and a divider. The chart and the vote strip both take their visibility from the poll's
 * HasUserResponded flag, the strip through InverseBooleanValueConverter. The title, question, time
 * label and scheduled badge are set directly in UpdateProperties when the binding context becomes
 * a NewsSummaryViewModel, while the chart and the strip update through their bindings.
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
	public sealed class QuickPollItem : NewsItemBase
	{
		Label titleLabel;
		Label questionTextLabel;

		public QuickPollItem ()
		{
			BatchBegin ();

			BackgroundColor = Colors.Color_4F4F4F;
			Spacing = 0;

			SetupInnerLayout();
			// The vote strip is added to the outer stack rather than the padded inner layout, so
			// it spans the full width between the metadata row and the buttons.
			SetupVoteButtonLayout();
			SetUpButtons();
			SetupDivider ();

			BatchCommit ();
		}

		#region Overrides

		protected override void OnBindingContextChanged()
		{
			base.OnBindingContextChanged();

			// Any other context type, including null, leaves the earlier texts in place, though
			// the bound chart and strip still follow the new context.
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

			titleLabel.FormattedText = (FormattedString) markupConverter.Convert(model.Post.TitleWithMarkup, null, null, null);
			// The question comes from Post.QuickPoll.Definition, so a poll post must have both
			// set; it goes through the same markup converter as the title.
			questionTextLabel.FormattedText = (FormattedString) markupConverter.Convert(model.Post.QuickPoll.Definition.QuestionText, null, null, null);
			RelativeTimeLabel.FormattedText = (FormattedString) relativeTimeConverter.Convert(model, null, null, null);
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
			SetupQuestionTextLabel(layout);
			SetupChart (layout);
			// Same grey label styling and zero grid padding as the news-flash entry, so both post
			// types share one metadata look.
			SetupMetadataGrid(layout, label => label.TextColor = Colors.Color_B3B3B3, label => label.TextColor = Colors.Color_B3B3B3, grid => grid.Padding = new Thickness(0));

			Children.Add(layout);
		}

		private void SetupHeaderLabel(StackLayout layout)
		{
			layout.Children.Add(new ExtendedLabel
			{
				TextColor = Colors.Color_EDF065,
				VerticalOptions = LayoutOptions.Fill,
				VerticalTextAlignment = TextAlignment.Center,
				FormattedText = new FormattedString
				{
					Spans =
					{
						new Span{ Text="\uF059  ", FontFamily = "FontAwesome", FontSize = 13},
						new Span{ Text="QUICK POLL", FontFamily="Lato-Light", FontSize = 15 }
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

		private void SetupQuestionTextLabel(StackLayout layout)
		{
			questionTextLabel = new ExtendedLabel
			{
				FontSize = 14,
				TextColor = Colors.Color_E2E2E2,
				FontFamily="Lato-Light",
			};

			layout.Children.Add(questionTextLabel);
		}

		private void SetupChart(StackLayout layout)
		{
			var chart = new QuickPollChart {
				HorizontalOptions = LayoutOptions.Fill,
				VerticalOptions = LayoutOptions.Center,
				HeightRequest = 200,
			};
			// The chart is visible only while HasUserResponded is true, and ContextProperty hands
			// it the whole QuickPoll object rather than individual values.
			chart.SetBinding (IsVisibleProperty, "Model.Post.QuickPoll.HasUserResponded");
			chart.SetBinding (QuickPollChart.ContextProperty, "Model.Post.QuickPoll");

			layout.Children.Add (chart);
		}

		private void SetupVoteButtonLayout ()
		{
			// The grid and its label both request a height of 41, so the strip keeps its full
			// height whichever child drives the measurement.
			var voteButtonLayout = new Grid
			{
				BackgroundColor = Colors.Color_EDF065,
				HeightRequest = 41,
				VerticalOptions = LayoutOptions.Fill,
				Children =
				{
					// this is here to prevent Xamarin.Forms from shrinking the button for some reason
					// when it's not visible.
					new Label
					{
						Text = "TAP TO VOTE",
						VerticalOptions = LayoutOptions.Fill,
						HorizontalOptions = LayoutOptions.Fill,
						HeightRequest = 41,
						HorizontalTextAlignment = TextAlignment.Center,
						VerticalTextAlignment = TextAlignment.Center,
						FontFamily = "Lato-Light",
						FontSize = 16,
						TextColor = Colors.Color_272727,
					}
				}
			};
			// The strip binds to the same flag as the chart, passed through
			// InverseBooleanValueConverter.
			voteButtonLayout.SetBinding (IsVisibleProperty, "Model.Post.QuickPoll.HasUserResponded", converter:new InverseBooleanValueConverter());

			Children.Add (voteButtonLayout);
		}

		#endregion
	}
}
