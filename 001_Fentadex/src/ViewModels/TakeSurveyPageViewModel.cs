/*
 * Drives a step-by-step survey page. OnNavigatedTo takes the BindableSurvey from the "Context"
 * navigation parameter, subscribes to change events on every question and choice, and records the
 * first question as seen. Previous and Next move CurrentIndex. Moving forward also commits the
 * newly shown question and saves responses through AmbientSurveyModel, while Submit completes the
 * survey and navigates back. Changes to Model or CurrentIndex, and answer edits reported by
 * questions or choices, re-query the three commands, so their enabled state follows the current
 * question's validity.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Prism.Commands;
using Prism.Mvvm;
using Prism.Navigation;
using Fentadex.Model;
using Fentadex.Services;
using Fentadex.Services.Surveys;

namespace Fentadex.ViewModels
{
	public class TakeSurveyPageViewModel : BindableBase, INavigationAware
	{
		private readonly INavigationService navigationService;
		private readonly DelegateCommand goPreviousCommand;
		private readonly DelegateCommand goNextCommand;
		private readonly DelegateCommand submitCommand;

		private BindableSurvey model;
		private int currentIndex;

		public TakeSurveyPageViewModel(INavigationService navigationService)
		{
			if (navigationService == null)
				throw new ArgumentNullException(nameof(navigationService));

			this.navigationService = navigationService;

			goPreviousCommand = new DelegateCommand(ExecuteGoPrevious, CanGoPrevious);
			goNextCommand = DelegateCommand.FromAsyncHandler(ExecuteGoNext, CanGoNext);
			submitCommand = DelegateCommand.FromAsyncHandler(ExecuteSubmit, CanSubmit);
		}

		public int CurrentDisplayIndex
		{
			// One-based for display, so CurrentIndex 0 shows as 1.
			get { return this.currentIndex + 1; }
		}

		public int QuestionCount
		{
			get { return this.Model != null ? this.Model.Definition.Questions.Count : 0; }
		}

		public bool IsSubmitAvailable
		{
			// True only on the last question, for example CurrentIndex 4 of 5 questions. With no
			// Model, QuestionCount is 0, so this compares against -1.
			get { return this.CurrentIndex == this.QuestionCount - 1; }
		}

		public DelegateCommand GoPreviousCommand
		{
			get { return this.goPreviousCommand; }
		}

		public DelegateCommand GoNextCommand
		{
			get { return this.goNextCommand; }
		}

		public DelegateCommand SubmitCommand
		{
			get { return this.submitCommand; }
		}

		public BindableSurvey Model
		{
			get { return this.model; }

			set { this.SetProperty(ref this.model, value); }
		}

		public int CurrentIndex
		{
			get { return this.currentIndex; }

			set { this.SetProperty(ref this.currentIndex, value); }
		}

		public async void OnNavigatedTo(NavigationParameters parameters)
		{
			// Model must be assigned before the handlers attach and before
			// MarkCurrentQuestionAsSeen runs, because both read Model.Definition.Questions.
			Model = (BindableSurvey) parameters["Context"];

			AttachOrDetachEventHandlers(true);

			// Passing false only flags the first question as seen and tracks it; nothing is
			// committed or saved yet.
			await MarkCurrentQuestionAsSeen(false);
		}

		public void OnNavigatedFrom(NavigationParameters parameters)
		{
			AttachOrDetachEventHandlers(false);
		}

		private void ExecuteGoPrevious()
		{
			this.CurrentIndex--;
		}

		private bool CanGoPrevious()
		{
			return this.CurrentIndex > 0;
		}

		private async Task ExecuteGoNext()
		{
			// The index advances first, so the question marked seen and committed is the one now
			// shown, not the one just answered.
			this.CurrentIndex++;

			await MarkCurrentQuestionAsSeen(true);
		}

		private bool CanGoNext()
		{
			// Next is allowed only before the last question and only when the current question is
			// valid; on the last question Submit takes over.
			if (this.CurrentIndex < this.QuestionCount - 1)
			{
				SurveyQuestion question = this.Model.Definition.Questions[this.CurrentIndex];
				return question.IsValid;
			}
			return false;
		}

		public async Task ExecuteSubmit()
		{
			UserDialogs.Instance.ShowLoading("Completing survey...");

			try
			{
				// On failure the loading dialog is hidden, Exceptions.Handle receives the error,
				// and the method returns early with no success message, analytics or navigation.
				await AmbientSurveyModel.CompleteSurveyAsync(this.Model);

				AmbientSurveyModel.UnInitialize();
			}
			catch (Exception ex)
			{
				UserDialogs.Instance.HideLoading();

				Exceptions.Handle(ex);

				return;
			}

			UserDialogs.Instance.HideLoading();
			UserDialogs.Instance.ShowSuccess("Survey submitted", 2000);

			AnalyticsFacade.Track("Survey completed", new Dictionary<string, string>
			{
				["Survey ID"] = this.Model.Survey.Id,
				["Survey type"] = "Standard"
			});

			this.navigationService.GoBack(false, true);
		}

		public bool CanSubmit()
		{
			// This checks only the current question's validity, not whether it is the last one;
			// that position is exposed separately through IsSubmitAvailable.
			if (this.Model != null)
			{
				SurveyQuestion question = this.Model.Definition.Questions[this.CurrentIndex];
				return question.IsValid;
			}
			return false;
		}

		private async Task MarkCurrentQuestionAsSeen(bool updateAmbientModel)
		{
			SurveyQuestion question = this.Model.Definition.Questions[this.CurrentIndex];

			AnalyticsFacade.Track("Survey question seen", new Dictionary<string, string>
			{
				["Survey ID"] = this.Model.Survey.Id,
				["Question ID"] = question.Id,
				["Question type"] = question.Type.ToString()
			});

			question.WasSeen = true;

			if (updateAmbientModel)
			{
				// Committed is set before the save is attempted, so it stays true even when
				// UpdateResponsesAsync throws.
				question.Committed = true;

				UserDialogs.Instance.ShowLoading($"Completing question...");

				try
				{
					await AmbientSurveyModel.UpdateResponsesAsync(this.Model);
				}
				catch (Exception ex)
				{
					UserDialogs.Instance.HideLoading();

					Exceptions.Handle(ex);

					return;
				}

				UserDialogs.Instance.HideLoading();
			}
		}

		/// <summary>
		/// Detaching only removes the handlers that were added if it walks the same Model and
		/// choices that were attached to.
		/// </summary>
		private void AttachOrDetachEventHandlers(bool attach)
		{
			foreach (SurveyQuestion question in this.Model.Definition.Questions)
			{
				if (attach)
				{
					question.PropertyChanged += OnQuestionPropertyChanged;
				}
				else
				{
					question.PropertyChanged -= OnQuestionPropertyChanged;
				}

				foreach (SurveyQuestionChoice choice in question.Choices)
				{
					if (attach)
					{
						choice.PropertyChanged += OnChoicePropertyChanged;
					}
					else
					{
						choice.PropertyChanged -= OnChoicePropertyChanged;
					}
				}
			}
		}

		private void OnQuestionPropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			// These properties, plus IsSelected on choices, are the ones that trigger a re-run of
			// the validity checks in CanGoNext and CanSubmit.
			switch (e.PropertyName)
			{
				case nameof(SurveyQuestion.RangeValue):
				case nameof(SurveyQuestion.TextValue):
				case nameof(SurveyQuestion.WasSeen):
					this.GoNextCommand.RaiseCanExecuteChanged();
					this.SubmitCommand.RaiseCanExecuteChanged();
					break;
			}
		}

		private void OnChoicePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
		{
			if (e.PropertyName == nameof(SurveyQuestionChoice.IsSelected))
			{
				this.GoNextCommand.RaiseCanExecuteChanged();
				this.SubmitCommand.RaiseCanExecuteChanged();
			}
		}

		protected override bool SetProperty<T>(ref T storage, T value, string propertyName = null)
		{
			// Setting Model or CurrentIndex to a new value refreshes the derived display
			// properties and re-queries all three commands. Setting an unchanged value raises
			// nothing.
			if (base.SetProperty(ref storage, value, propertyName))
			{
				OnPropertyChanged(nameof(this.CurrentDisplayIndex));
				OnPropertyChanged(nameof(this.QuestionCount));
				OnPropertyChanged(nameof(this.IsSubmitAvailable));
				this.GoPreviousCommand.RaiseCanExecuteChanged();
				this.GoNextCommand.RaiseCanExecuteChanged();
				this.SubmitCommand.RaiseCanExecuteChanged();
				return true;
			}
			return false;
		}
	}
}
