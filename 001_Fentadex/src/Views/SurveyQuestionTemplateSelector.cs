/*
 * Picks the DataTemplate for a survey question from its Type, returning one of five templates
 * assigned through the properties. Text and AnalyzableText questions share the Text template.
 */
using Xamarin.Forms;

namespace Fentadex.Views
{
	using Model;

	public class SurveyQuestionTemplateSelector : DataTemplateSelector
	{
		public SurveyQuestionTemplateSelector()
		{}

		public DataTemplate Range
		{
			set;
			get;
		}

		public DataTemplate Ordered
		{
			set;
			get;
		}
		
		public DataTemplate Single
		{
			set;
			get;
		}
		
		public DataTemplate Multi
		{
			set;
			get;
		}

		public DataTemplate Text
		{
			set;
			get;
		}

		protected override DataTemplate OnSelectTemplate(object item, BindableObject container)
		{
			var surveyQuestion = item as SurveyQuestion;
			
			if (surveyQuestion != null)
			{
				switch (surveyQuestion.Type)
				{
					case SurveyQuestionType.Range:
						return this.Range;

					case SurveyQuestionType.Ordered:
						return this.Ordered;

					case SurveyQuestionType.Single:
						return this.Single;

					case SurveyQuestionType.Multi:
						return this.Multi;

					case SurveyQuestionType.Text:
					case SurveyQuestionType.AnalyzableText:
						return this.Text;
				}
			}

			// Items that are not SurveyQuestion instances, and question types without a case
			// above, get null.
			return null;
		}
	}
}
