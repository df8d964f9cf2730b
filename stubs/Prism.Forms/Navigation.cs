// Stands in for Prism (Prism.Forms 6): Prism.Navigation, written from this app's calls.
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prism.Navigation
{
	public class NavigationParameters : Dictionary<string, object>
	{
	}

	public interface INavigationAware
	{
		void OnNavigatedTo(NavigationParameters parameters);

		void OnNavigatedFrom(NavigationParameters parameters);
	}

	public interface INavigationService
	{
		/// <summary>
		/// Shows the page registered under <paramref name="name"/>; a null <paramref name="useModalNavigation"/>
		/// pushes onto the navigation page the calling page sits in, or modally when there is none.
		/// </summary>
		Task Navigate(string name, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true);

		/// <summary>Leaves the calling page; a null <paramref name="useModalNavigation"/> pops whichever stack holds it.</summary>
		Task GoBack(bool? useModalNavigation = null, bool animated = true);
	}

	/// <summary>Navigation on behalf of one view (the page a view model was built for).</summary>
	class PageNavigationService : INavigationService
	{
		readonly Func<string, object> resolvePage;
		readonly BindableObject view;

		public PageNavigationService(Func<string, object> resolvePage, BindableObject view)
		{
			this.resolvePage = resolvePage;
			this.view = view;
		}

		// The view itself when it is a page, else the page it sits in by now.
		Page Page
		{
			get
			{
				var element = view as Element;
				while (element != null && !(element is Page))
					element = element.Parent;
				return (Page)element ?? Application.Current.MainPage;
			}
		}

		static NavigationPage NavigationPageOf(Page page)
		{
			for (var element = page.Parent; element != null; element = element.Parent)
				if (element is NavigationPage navigationPage)
					return navigationPage;
			return null;
		}

		public Task Navigate(string name, NavigationParameters parameters = null, bool? useModalNavigation = null, bool animated = true) =>
			Device.InvokeOnMainThreadAsync(async () =>
			{
				parameters = parameters ?? new NavigationParameters();
				var page = Page;
				var target = resolvePage(name) as Page
					?? throw new InvalidOperationException($"No page is registered for navigation under the name '{name}'.");
				(page.BindingContext as INavigationAware)?.OnNavigatedFrom(parameters);
				if (useModalNavigation ?? NavigationPageOf(page) == null)
					await page.Navigation.PushModalAsync(target, animated);
				else
					await page.Navigation.PushAsync(target, animated);
				(target.BindingContext as INavigationAware)?.OnNavigatedTo(parameters);
			});

		public Task GoBack(bool? useModalNavigation = null, bool animated = true) =>
			Device.InvokeOnMainThreadAsync(async () =>
			{
				var page = Page;
				var navigationPage = NavigationPageOf(page);
				var modal = useModalNavigation
					?? (!(navigationPage?.Navigation.NavigationStack.Count > 1) && page.Navigation.ModalStack.Count > 0);
				(page.BindingContext as INavigationAware)?.OnNavigatedFrom(new NavigationParameters());
				if (modal)
					await page.Navigation.PopModalAsync(animated);
				else
					await page.Navigation.PopAsync(animated);
			});
	}
}
