/*
 * Shows one of two resource views, empty or non-empty, as the page content once the view model's
 * navigation setup and any task it hands back have finished.
 */
using System;
using System.Threading.Tasks;
using Prism.Navigation;
using Fentadex.ViewModels;
using Xamarin.Forms;
using Xamarin.Forms.Xaml;

namespace Fentadex.Views
{
	public partial class SurveysPage : ContentPageBase
	{
		public SurveysPage ()
		{
			InitializeComponent ();
		}

		async public Task NotifyViewAppeared()
		{
			var parameters = new NavigationParameters();
			var viewModel = (SurveysPageViewModel)BindingContext;
			viewModel.OnNavigatedTo (parameters);

			// OnNavigatedTo may store a task under InitializeTask; awaiting it lets IsEmpty
			// reflect loaded data.
			if (parameters.TryGetValue ("InitializeTask", out object task))
				await (Task)task;

			UpdateContent (viewModel);
		}

		async void SurveysPage_Appearing (object sender, System.EventArgs e)
		{
			await NotifyViewAppeared ();
		}

		void UpdateContent (SurveysPageViewModel viewModel)
		{
			if (viewModel.IsEmpty)
			{
				if (Content != Resources["EmptyState"])
				{
					Content = (View)Resources["EmptyState"];
				}
			}
			else if (Content != Resources["NonEmptyState"])
			{
				Content = (View)Resources["NonEmptyState"];
			}
		}
	}
}
