/*
 * Wraps the two survey HTTP calls on one relative path: a GET returning incomplete surveys with
 * responses, and a PUT sending one updated response.
 */
using System;
using System.Threading.Tasks;
using Fentadex.Model;
using Fentadex.Services.Http;

namespace Fentadex.Services.Surveys
{
	/// <summary>
	///     Represents methods used to access survey API methods.
	/// </summary>
	public static class SurveyApi
	{
		private const String SurveysUri = "/api/surveys/";

		public static async Task<SurveyWithResponse[]> GetIncompleteSurveysForUserAsync()
		{
			return await ApiBase.GetResponseAsync<SurveyWithResponse[]>(SurveysUri);
		}

		public static Task UpdateSurveyResponseAsync(SurveyResponse response)
		{
			// The method is not async, so a null response throws at the call itself rather than
			// through the returned Task.
			if (response == null)
			{
				throw new ArgumentNullException(nameof(response));
			}

			return ApiBase.PutWithNoResponseAsync(SurveysUri, response);
		}
	}
}
