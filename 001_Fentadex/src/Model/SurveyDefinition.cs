using Prism.Mvvm;
using System;

namespace Fentadex.Model
{
	/// <summary>
	///     Represents a survey definition.
	/// </summary>
	public class SurveyDefinition : BindableBase
	{
		private String[] targetedUserIds;
		private ObservableSortedList<SurveyQuestion> questions;

		/// <summary>
		///     Initializes a new instance of the <see cref="SurveyDefinition"/> class.
		/// </summary>
		public SurveyDefinition()
		{
			// Starts with an empty array instead of null so callers can enumerate the list without
			// a null check.
			this.targetedUserIds = new String[0];
			// Questions stay kept in SortOrder order through SurveyQuestion.Comparer.
			this.questions = new ObservableSortedList<SurveyQuestion>(4, new SurveyQuestion.Comparer());
		}
		
		/// <summary>
		///     Gets or sets the targeted user identifiers.
		/// </summary>
		public String[] TargetedUserIds
		{
			get { return this.targetedUserIds; }
			set { SetProperty(ref this.targetedUserIds, value); }
		}

		/// <summary>
		///     Gets the collection of questions.
		/// </summary>
		public ObservableSortedList<SurveyQuestion> Questions
		{
			get { return this.questions; }
		}
	}
}
