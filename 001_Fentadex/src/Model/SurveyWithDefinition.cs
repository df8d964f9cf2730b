using Prism.Mvvm;

namespace Fentadex.Model
{
	/// <summary>
	///     Represents a survey and its associated definition.
	/// </summary>
	public class SurveyWithDefinition : BindableBase
	{
		/// <summary>
		/// Pairs a survey row with its deserialized definition so both can be bound and raise
		/// change notifications.
		/// </summary>
		private Survey survey;
		private SurveyDefinition definition;

		/// <summary>
		///     Gets or sets the survey.
		/// </summary>
		public Survey Survey
		{
			get { return this.survey; }
			set { SetProperty(ref this.survey, value); }
		}

		/// <summary>
		///     Gets or sets the definition.
		/// </summary>
		public SurveyDefinition Definition
		{
			get { return this.definition; }
			set { SetProperty(ref this.definition, value); }
		}
	}
}
