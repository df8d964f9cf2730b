/*
 * Backs the survey list page, exposing the shared ambient survey collection plus commands to open
 * a survey and to refresh. On navigation to the page it runs one-time app startup and model
 * initialization. It then reports completion through a task it places in the navigation
 * parameters. Opening a survey logs a started or resumed analytics event, then pushes
 * TakeSurveyPage with the chosen survey under the "Context" key.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;

using Fentadex.Model;
using Fentadex.Services;
using Fentadex.Services.Surveys;
using Fentadex.Services.Application;

namespace Fentadex.ViewModels
{
    public class SurveysPageViewModel : BindableBase, INavigationAware
    {
        private readonly INavigationService navigationService;

        private readonly DelegateCommand<BindableSurvey> takeSurveyCommand;
        private readonly DelegateCommand refreshCommand;

        private BindableSurvey selectedSurvey;
        private bool isRefreshing;

        public SurveysPageViewModel(INavigationService navigationService)
        {
            if (null == navigationService)
            {
                throw new ArgumentNullException("navigationService");
            }

            this.navigationService = navigationService;

            takeSurveyCommand = new DelegateCommand<BindableSurvey>(ExecuteTakeSurveyCommand);
            refreshCommand = DelegateCommand.FromAsyncHandler(ExecuteRefresh);
        }

        public ObservableSortedList<BindableSurvey> Contexts
        {
            // Returns a static shared collection, so every instance of this view model shows the
            // same list and sees changes made elsewhere.
            get { return AmbientSurveyModel.AmbientModel; }
        }

        public bool IsEmpty
        {
            // Computed on each read; this class raises its change notification only in
            // OnNavigatedTo, so later changes to Contexts do not refresh bindings to it.
            get { return 0 == Contexts.Count; }
        }

        public DelegateCommand<BindableSurvey> TakeSurveyCommand
        {
            get { return takeSurveyCommand; }
        }

        public DelegateCommand RefreshCommand
        {
            get { return refreshCommand; }
        }

        public BindableSurvey SelectedSurvey
        {
            get { return selectedSurvey; }
            set { SetProperty(ref selectedSurvey, value); }
        }

        public bool IsRefreshing
        {
            get { return isRefreshing; }
            set { SetProperty(ref isRefreshing, value); }
        }

        public async void OnNavigatedTo(NavigationParameters parameters)
        {
            // Whoever holds the parameters can await this task to learn when initialization has
            // ended. It completes with 0 on success and on failure, so waiters never hang.
            var tcs = new TaskCompletionSource<int>();

            parameters.Add("InitializeTask", tcs.Task);

            try
            {
                await FentadexApp.StartUpOnceAsync();
                await AmbientSurveyModel.InitializeOnceAsync();
            }
            catch (Exception e)
            {
                // Completed before handling the exception so waiters resume even though
                // initialization failed; IsEmpty is not re-raised on this path.
                tcs.SetResult(0);

                Exceptions.Handle(e);
                return;
            }

            // Initialization may have filled Contexts, so bindings must re-read IsEmpty.
            OnPropertyChanged("IsEmpty");

            tcs.SetResult(0);
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }

        private async Task ExecuteRefresh()
        {
        }

        private void ExecuteTakeSurveyCommand(BindableSurvey context)
        {
            // A survey with no saved answers counts as a new start; any existing answers mean the
            // user is resuming.
            if (0 == context.Responses.Count)
            {
                AnalyticsFacade.Track("Survey started", new Dictionary<string, string> { { "Survey ID", context.Survey.Id }, { "Survey type", "Standard" } });
            }
            else
            {
                AnalyticsFacade.Track("Survey resumed", new Dictionary<string, string> { { "Survey ID", context.Survey.Id }, { "Survey type", "Standard" } });
            }

            // Cleared so the list's selection does not stay set to the survey being opened.
            SelectedSurvey = null;

            var navigationParameters = new NavigationParameters();
            // TakeSurveyPage reads the survey back from the parameters under this key.
            navigationParameters["Context"] = context;

            navigationService.Navigate("TakeSurveyPage", navigationParameters, useModalNavigation: false, animated: true);
        }
    }
}
