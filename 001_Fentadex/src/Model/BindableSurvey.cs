/*
 * Wraps a survey with its definition, response and question responses as bindable properties, and
 * derives completion percentages from the definition's committed questions. Every property set
 * passes through the SetProperty override, which on a real change re-raises notifications for both
 * percentages and the ReportingData pair so bound views refresh.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Linq;
using Prism.Mvvm;

namespace Fentadex.Model
{
	public class BindableSurvey : BindableBase
	{
		Survey survey;
		SurveyDefinition definition;
		SurveyResponse response;
		List<SurveyQuestionResponse> responses;

		public BindableSurvey()
		{
		}

		public Survey Survey
		{
			get { return survey; }
			set { SetProperty(ref survey, value); }
		}

		public SurveyDefinition Definition
		{
			get { return definition; }
			set { SetProperty(ref definition, value); }
		}

		public SurveyResponse Response
		{
			get { return response; }
			set { SetProperty(ref response, value); }
		}

		public List<SurveyQuestionResponse> Responses
		{
			get { return responses; }
			set { SetProperty(ref responses, value); }
		}


		/// <summary>
		/// Orders surveys by the wrapped Survey's Timestamp; a null on either side is treated as
		/// equal.
		/// </summary>
		public class Comparer : IComparer<BindableSurvey>
		{
			public Comparer()
			{
			}

			public int Compare(BindableSurvey x, BindableSurvey y)
			{
				if (x == null || y == null)
				{
					return 0;
				}

				return x.Survey.Timestamp.CompareTo(y.Survey.Timestamp);
			}
		}

        // Need a single observable list here for binding
        public ObservableCollection<DataPoint> ReportingData { 
            // Builds a new two-item collection on every read, so a ReportingData change
            // notification makes bindings pick up the current percentages.
            get {
                return new ObservableCollection<DataPoint>{ new DataPoint{Name="Percent complete", Value=PercentComplete}, new DataPoint{Name="Remaining percent", Value=RemainingPercent}};
            }
        }


        public double PercentComplete
        {
            get
            {
                if (Definition == null)
                    return 0.0;

                // Example: 3 of 4 questions committed gives 3/4 × 100 = 75.0, and RemainingPercent
                // then gives 25.0.
                var completeCount = Definition.Questions.Count(x => x.Committed);
                // This return also covers an empty question list, so the division below never runs
                // with a zero count.
                if (completeCount == 0)
                    return 0.0;

                return ((double) completeCount / Definition.Questions.Count) * 100.0;
            }
        }

        public double RemainingPercent
        {
            get
            {
                // Unlike PercentComplete, this also needs Responses set; otherwise it reads 0 even
                // when questions are committed.
                if (Definition == null || Responses == null)
                    return 0.0;

                return 100.0 - PercentComplete;
            }
        }

        /// <summary>
        /// Public so callers can refresh the derived bindings when question state changes without
        /// any property here being set.
        /// </summary>
        public void UpdatePercentages()
        {
            OnPropertyChanged(nameof(PercentComplete));
            OnPropertyChanged(nameof(RemainingPercent));
            OnPropertyChanged(nameof(ReportingData));
        }

        /// <summary>
        /// The extra notifications follow only when the base reports a real change; setting an
        /// equal value raises nothing.
        /// </summary>
        protected override bool SetProperty<T>(ref T storage, T value, string propertyName = null)
        {
            if (base.SetProperty(ref storage, value, propertyName))
            {
                UpdatePercentages();
                return true;
            }

            return false;
        }
	}
}
