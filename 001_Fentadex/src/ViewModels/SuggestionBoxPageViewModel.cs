/*
 * Bindable view model exposing one command that logs an analytics event and then navigates to
 * "ComposeSuggestionPage".
 */
using System;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Fentadex.Services;

namespace Fentadex.ViewModels
{
	public class SuggestionBoxPageViewModel : BindableBase
	{
		readonly INavigationService navigationService;
		readonly DelegateCommand startSuggestionCommand;

		public SuggestionBoxPageViewModel(INavigationService navigationService)
		{
			// A null service is rejected here, at construction, rather than on the first tap.
			if (navigationService == null)
			{
				throw new ArgumentNullException(nameof(navigationService));
			}

			this.navigationService = navigationService;
			// The command is built once, so every binding shares the same instance.
			this.startSuggestionCommand = new DelegateCommand(ExecuteStartSuggestion);
		}

		public DelegateCommand StartSuggestionCommand
		{
			get { return this.startSuggestionCommand; }
		}

		void ExecuteStartSuggestion()
		{
			AnalyticsFacade.Track("Start suggestion button tapped", null);
			// The event is tracked before navigating, so it is recorded even if navigation throws.
			this.navigationService.Navigate("ComposeSuggestionPage", new NavigationParameters(), false, true);
		}
	}
}
