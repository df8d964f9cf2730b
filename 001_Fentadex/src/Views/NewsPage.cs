/*
 * Builds the news feed page in code: a scroll view holding a list of posts, each shown with one of
 * three item templates, followed by a loading spinner and a load-more button. The constructor
 * creates every control first and only then turns on view model autowiring, so when the binding
 * context arrives the handler can attach the view model's commands to controls that already exist.
 * The spinner and the button both follow IsInitializing, in opposite directions, and the post list
 * follows the Contexts collection on the binding context.
 */
using Prism.Navigation;
using Fentadex.Services;
using Fentadex.ViewModels;
using Xamarin.Forms;
using Prism.Mvvm;
using Fentadex.Controls;
using Fentadex.Converters;

namespace Fentadex.Views
{
    public class NewsPage : ContentPageBase
    {
        ToolbarItem toolbarItem;
        RepeaterView repeaterView;
        Button loadMorePostsButton;

        /// <summary>
        /// The templates are static, so every page instance shares the same three DataTemplate
        /// objects, and each one builds a new item view when it is applied.
        /// </summary>
        static readonly DataTemplate NewsFlashDataTemplate = new DataTemplate(() => new NewsFlashItem());

        static readonly DataTemplate UserGeneratedDataTemplate = new DataTemplate(() => new UserGeneratedItem());

        static readonly DataTemplate QuickPollDataTemplate = new DataTemplate(() => new QuickPollItem());

        public NewsPage()
        {
            BatchBegin();

            Title = "NEWS";

            BackgroundColor = Colors.Color_FFFFFF;

            SetupToolbar();
            SetupOuterLayout();

            // This must stay after the controls are built, because autowiring sets BindingContext,
            // which runs OnBindingContextChanged and uses toolbarItem, repeaterView and
            // loadMorePostsButton.
            ViewModelLocator.SetAutowireViewModel(this, true);

            BatchCommit();
        }

        protected override void OnBindingContextChanged()
        {
            base.OnBindingContextChanged();

            // The as-cast makes any other context type, or null, skip the wiring.
            var viewModel = BindingContext as NewsPageViewModel;
            if (viewModel != null)
            {
                UpdateProperties(viewModel);

                NotifyViewModelOfNavigation(viewModel);
            }
        }

        void UpdateProperties(NewsPageViewModel viewModel)
        {
            toolbarItem.Command = viewModel.ComposeNewsPostCommand;
            repeaterView.ItemClickCommand = viewModel.ViewPostDetailsCommand;
            loadMorePostsButton.Command = viewModel.LoadMorePostsCommand;

            // Each item the repeater creates has its summary model given the page view model's
            // comment command.
            repeaterView.ItemCreated += (sender, args) =>
            {
                var model = args.Model as NewsSummaryViewModel;

                model.CommentCommand = viewModel.CommentOnPostCommand;
            };
        }

        void NotifyViewModelOfNavigation(NewsPageViewModel viewModel)
        {
            // Calls the view model's navigation hook with an empty parameter set, so it starts its
            // work with no arguments.
            viewModel.OnNavigatedTo(new NavigationParameters());
        }

        void SetupToolbar()
        {
            toolbarItem = new ToolbarItem
            {
                Text = "New",
                StyleId = "NewToolbarItem"
            };

            ToolbarItems.Add(toolbarItem);
        }

        void SetupOuterLayout()
        {
            ScrollView layout = new ScrollView { StyleId = "NewsScrollView" };

            SetupInnerLayout(layout);

            Content = layout;
        }

        void SetupInnerLayout(ScrollView layout)
        {
            StackLayout innerLayout = new StackLayout();

            SetupRepeaterView(innerLayout);
            SetupActivityLayout(innerLayout);

            layout.Content = innerLayout;
        }

        void SetupRepeaterView(StackLayout layout)
        {
            repeaterView = new RepeaterView { StyleId = "PostsListView",
                TemplateSelector = new NewsItemTemplateSelector {
                                NewsFlash = NewsFlashDataTemplate,
                                UserGenerated = UserGeneratedDataTemplate,
                                QuickPoll = QuickPollDataTemplate
                  }
            };

            repeaterView.SetBinding(RepeaterView.ItemsSourceProperty, "Contexts");

            layout.Children.Add(repeaterView);
        }

        void SetupActivityLayout(StackLayout layout)
        {
            // A top padding of 15 separates the spinner and the button from the post list above.
            StackLayout innerLayout = new StackLayout {
                Padding = new Thickness (0, 15, 0, 0)
            };

            SetupActivityIndicator(innerLayout);
            SetupLoadMorePostsButton(innerLayout);

            layout.Children.Add(innerLayout);
        }

        void SetupActivityIndicator(StackLayout layout)
        {
            var activityIndicator = new ActivityIndicator
            {
                IsRunning = true
            };

            activityIndicator.SetBinding(IsVisibleProperty, "IsInitializing");

            layout.Children.Add(activityIndicator);
        }

        void SetupLoadMorePostsButton(StackLayout layout)
        {
            loadMorePostsButton = new Button {
                Text = "Load more posts",
                FontFamily = "Lato-Regular",
                BackgroundColor = Xamarin.Forms.Color.Transparent,
                BorderWidth = 0
            };

            // The inverse converter makes the button the mirror of the spinner: while
            // IsInitializing is true the spinner shows and the button is hidden, and when it turns
            // false they swap.
            loadMorePostsButton.SetBinding(IsVisibleProperty, 
                                           "IsInitializing",
                                           converter: new InverseBooleanValueConverter());

            layout.Children.Add(loadMorePostsButton);
        }
    }
}
