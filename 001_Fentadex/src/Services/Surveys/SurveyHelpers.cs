using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using Fentadex.Model;

namespace Fentadex.Services.Surveys
{
	public static class SurveyHelpers
	{
		/// <summary>
		///     Rebuilds the answer list from every answered question of the definition and stores it
		///     in the response: a range value, one entry per selected choice, every choice with its
		///     position for an ordered question, or the text.
		/// </summary>
		public static void UpdateResponses(SurveyDefinition definition, SurveyResponse response, List<SurveyQuestionResponse> responses)
		{
			if (definition == null) throw new ArgumentNullException(nameof(definition));
			if (response == null) throw new ArgumentNullException(nameof(response));
			if (responses == null) throw new ArgumentNullException(nameof(responses));

			responses.Clear();
			foreach (SurveyQuestion question in definition.Questions.Where(x => x.IsValid))
			{
				switch (question.Type)
				{
					case SurveyQuestionType.Range:
					case SurveyQuestionType.Likert:
						responses.Add(new SurveyQuestionResponse { QuestionId = question.Id, Value = question.RangeValue.ToString(CultureInfo.InvariantCulture) });
						break;
					case SurveyQuestionType.Single:
					case SurveyQuestionType.Multi:
						responses.AddRange(question.Choices.Where(x => x.IsSelected)
							.Select(x => new SurveyQuestionResponse { QuestionId = question.Id, ChoiceId = x.Id }));
						break;
					case SurveyQuestionType.Ordered:
						responses.AddRange(question.Choices
							.Select(x => new SurveyQuestionResponse { QuestionId = question.Id, ChoiceId = x.Id, Value = x.SortOrder.ToString(CultureInfo.InvariantCulture) }));
						break;
					case SurveyQuestionType.Text:
					case SurveyQuestionType.AnalyzableText:
						responses.Add(new SurveyQuestionResponse { QuestionId = question.Id, Value = question.TextValue });
						break;
				}
			}

			if (response.StartedOn == null)
			{
				response.StartedOn = DateTimeOffset.UtcNow;
			}
			response.SetResponses(responses);
		}
	}
}
