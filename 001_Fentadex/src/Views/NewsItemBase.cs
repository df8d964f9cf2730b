/*
 * Abstract stack-layout base for feed entries, supplying building blocks that subclasses call from
 * their constructors: a metadata row with scheduled badge, relative time, and comment and like
 * counts; tappable like and comment controls; attachment and link views; and a divider. Each
 * helper appends to this stack or to the layout it is given, so the order of calls sets the visual
 * order. ShowScheduledBadge and RelativeTimeLabel expose controls created only in
 * SetupMetadataGrid, so a subclass must call it before using either. Comment taps reach the view
 * model through OnCommentTapped, while like taps bind to ToggleLikeCommand on the binding context.
 */
using System;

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
	/// <summary>
	/// Base class of all news items
	/// </summary>
	public abstract class NewsItemBase : StackLayout
	{
		private StackLayout badgeLayout;
		private ExtendedLabel relativeTimeLabel;

		protected NewsItemBase ()
		{

		}

		#region Properties

		/// <summary>
		/// Reads and writes the badge container's visibility; badgeLayout is assigned only in
		/// SetupMetadataGrid, so using this before that call throws a NullReferenceException.
		/// </summary>
		protected bool ShowScheduledBadge
		{
			get { return badgeLayout.IsVisible; }
			set { badgeLayout.IsVisible = value; }
		}

		protected ExtendedLabel RelativeTimeLabel
		{
			get { return relativeTimeLabel; }
		}

		#endregion

		#region Implementation

		/// <summary>
		/// Sets up the portion of the post containing the relative time label, comment count label and 'schedule' badge.
		/// </summary>
		/// <param name="layout">Layout we'll be assigning our controls to.</param>
		protected virtual void SetupMetadataGrid(StackLayout layout, Action<Label> configureRelativeTimeLabel = null, Action<Label> configureCountLabel = null, Action<Grid> configureLayoutGrid = null)
		{
			if (layout == null) throw new ArgumentNullException("layout");

			var badge = new Controls.Badge(25, 20, 12, 4)
			{
				BoxColor = Color.FromHex("#23c6c8"),
				Text = "SCHEDULED",
				TextColor = Color.White,
				FontFamily = "Lato-Regular"
			};

			// The 5-unit right padding separates the badge from the relative-time text in the next
			// column.
			badgeLayout = new StackLayout
			{
				Padding = new Thickness (0, 0, 5, 0)
			};
			badgeLayout.Children.Add (badge);

			Grid.SetRow (badgeLayout, 0);
			Grid.SetColumn (badgeLayout, 0);

			relativeTimeLabel = new ExtendedLabel
			{
				VerticalOptions = LayoutOptions.Fill,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 12,
			};

			Grid.SetRow (relativeTimeLabel, 0);
			Grid.SetColumn (relativeTimeLabel, 1);

			var commentCountLabel = new ExtendedLabel
			{
				VerticalOptions = LayoutOptions.Fill,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 12,
				FontFamily="Lato-Regular"
			};
			// The path resolves against the inherited binding context, and ItemCountConverter
			// receives the singular and plural words to label the count with.
			commentCountLabel.SetBinding (Label.TextProperty, "Model.Post.NumberOfComments", converter: new ItemCountConverter ("Comment", "Comments"));

			var likeCountLabel = new ExtendedLabel
			{
				VerticalOptions = LayoutOptions.Fill,
				VerticalTextAlignment = TextAlignment.Center,
				FontSize = 12,
				FontFamily="Lato-Regular"
			};
			likeCountLabel.SetBinding (Label.TextProperty, "Model.Post.NumberOfLikes", converter: new ItemCountConverter ("Like", "Likes"));

			var metaDataLayout = new StackLayout
			{
				HorizontalOptions = LayoutOptions.End,
				Orientation = StackOrientation.Horizontal,
				Children =
				{
					commentCountLabel,
					likeCountLabel
				}
			};

			Grid.SetRow (metaDataLayout, 0);
			Grid.SetColumn (metaDataLayout, 2);

			// The badge and count columns size to their content (Auto) while the time label takes
			// the remaining width (Star), which pushes the counts to the right edge; every child
			// sits in row 0.
			var metadataGrid = new Grid
			{
				ColumnSpacing = 0,
				ColumnDefinitions = 
				{
					new ColumnDefinition { Width = GridLength.Auto },
					new ColumnDefinition { Width = new GridLength (1, GridUnitType.Star) },
					new ColumnDefinition { Width = GridLength.Auto }
				},

				Children =
				{
					badgeLayout,
					relativeTimeLabel,
					metaDataLayout
				}
			};

			// The callbacks run after every control has its defaults, so whatever they set
			// overrides them; the count callback is applied to both count labels.
			if (configureRelativeTimeLabel != null)
			{
				configureRelativeTimeLabel (relativeTimeLabel);
			}

			if (configureCountLabel != null)
			{
				configureCountLabel (commentCountLabel);
				configureCountLabel (likeCountLabel);
			}

			if (configureLayoutGrid != null)
			{
				configureLayoutGrid (metadataGrid);
			}

			layout.Children.Add (metadataGrid);
		}

		/// <summary>
		/// Sets up the portion of the post relating to liking and commenting functionality.
		/// </summary>
		protected void SetUpButtons()
		{
			var commentGestureRecognizer = new TapGestureRecognizer
			{
				Command = new Command (() => OnCommentTapped ())
			};

			var likeGestureRecognizer = new TapGestureRecognizer ();
			// The like tap resolves ToggleLikeCommand by binding path on the inherited context,
			// whereas the comment tap goes through OnCommentTapped in code.
			likeGestureRecognizer.SetBinding (TapGestureRecognizer.CommandProperty, "ToggleLikeCommand");

			var layout = new NewsPostControlsGrid();
			layout.LikeGestureRecognizers.Add (likeGestureRecognizer);
			layout.CommentGestureRecognizers.Add (commentGestureRecognizer);

			Children.Add (layout);
		}

		/// <summary>
		/// Sets up a divider beneath every post in a feed.
		/// </summary>
		protected virtual void SetupDivider()
		{
			Children.Add (new NewsItemDivider ());
		}

		void OnCommentTapped ()
		{
			// The view model passes itself as the command parameter; when the context is not a
			// NewsSummaryViewModel the tap does nothing.
			var viewModel = BindingContext as NewsSummaryViewModel;
			if (viewModel != null)
			{
				viewModel.CommentCommand.Execute (viewModel);
			}
		}

		protected void SetupAttachments()
		{
			Children.Add (new NewsPostAttachmentView ());
		}

		protected void SetupLinks()
		{
			Children.Add (new NewsPostLinkView ());
		}


		#endregion
	}
}
