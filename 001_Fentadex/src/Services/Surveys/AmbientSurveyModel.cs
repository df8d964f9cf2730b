using Acr.UserDialogs;
using Fentadex.Model;
using Fentadex.Services.Data;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Prism.Commands;

namespace Fentadex.Services.Surveys
{
	/// <summary>
	///     Represents the ambient survey model which contains information about 
	///     any surveys which may need to be displayed.
	/// </summary>
	public static class AmbientSurveyModel
	{
		/// <summary>
		/// Maps survey id to its context so a reload updates existing entries instead of adding
		/// duplicates. It must stay in step with contexts.
		/// </summary>
		private static readonly IDictionary<String, BindableSurvey> contextMap = new Dictionary<String, BindableSurvey>();
		/// <summary>
		/// The sorted list exposed to the UI; every add or remove must also be made in contextMap.
		/// </summary>
		private static readonly ObservableSortedList<BindableSurvey> contexts = new ObservableSortedList<BindableSurvey>(4, new BindableSurvey.Comparer(), true);
		private static readonly BadgeCountProvider badgeCountProvider = new BadgeCountProvider();

		private static Boolean initialized;

		/// <summary>
		///     Gets the ambient survey model.
		/// </summary>
		public static ObservableSortedList<BindableSurvey> AmbientModel
		{
			get { return contexts; }
		}

		/// <summary>
		///     Gets the badge count provider.
		/// </summary>
		public static IBadgeCountProvider BadgeCountProvider
		{
			get { return badgeCountProvider; }
		}

		/// <summary>
		///     Initializes the contextual information.
		/// </summary>
		public static async Task InitializeOnceAsync()
		{
			// The flag is set before the load is awaited, so a second caller during the load
			// returns at once without waiting for it to finish.
			if (initialized)
			{
				return;
			}

			initialized = true;

			await LoadSurveysAsync();
		}

		/// <summary>
		///     Clears out any existing information.
		/// </summary>
		public static void UnInitialize()
		{
			contexts.Clear();
			contextMap.Clear();

			initialized = false;
		}

		/// <summary>
		///     Refreshes the surveys.
		/// </summary>
		public static async Task RefreshAsync()
		{
			// Clears both collections and the flag so the next call reloads everything. The badge
			// count is updated only once the load completes.
			UnInitialize();
			await InitializeOnceAsync();
		}

		/// <summary>
		///     Updates the responses for the associated context.
		/// </summary>
		/// <param name="context">
		///     The context to update.
		/// </param>
		public static async Task UpdateResponsesAsync(BindableSurvey context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			// Order matters: answers are copied into the response, and the definition is written
			// back to the survey before the server call. A server failure then stops the method
			// before either database save.
			SurveyHelpers.UpdateResponses(context.Definition, context.Response, context.Responses);
			context.Survey.SetDefinition(context.Definition);
			context.UpdatePercentages();

			await SurveyApi.UpdateSurveyResponseAsync(context.Response);
			await FentadexDatabase.SaveOrUpdateAsync(context.Response);
			await FentadexDatabase.SaveOrUpdateAsync(context.Survey);
		}

		/// <summary>
		///     Completes the specified survey.
		/// </summary>
		/// <param name="context">
		///     The context of the survey to complete.
		/// </param>
		public static async Task CompleteSurveyAsync(BindableSurvey context)
		{
			if (context == null)
			{
				throw new ArgumentNullException(nameof(context));
			}

			// Stamped before UpdateResponsesAsync so the completion time reaches both the server
			// and the database.
			context.Response.CompletedOn = DateTimeOffset.UtcNow;

			await UpdateResponsesAsync(context);
			
			// Drops the survey from the in-memory model only; the badge then counts the rest.
			RemoveContext(context);
			CalculateAndSetBadgeCount();
		}

		/// <summary>
		///     Notifies the model that a sign-out occurred.
		/// </summary>
		public static void NotifySignOut()
		{
			contextMap.Clear();
			contexts.Clear();

			initialized = false;

			badgeCountProvider.BadgeCount = 0;
			// Resets the badge and deactivates the provider, so a following sign-in starts from
			// zero.
			badgeCountProvider.IsActivated = false;
		}

		/// <summary>
		///     Loads the surveys asynchronously.
		/// </summary>
		private static async Task LoadSurveysAsync()
		{
			// Server or sync failures are handled and not rethrown, so the surveys already in the
			// local database are still loaded.
			try
			{
				var surveys = await SurveyApi.GetIncompleteSurveysForUserAsync();
				await FentadexDatabase.SyncWithServer(surveys);
			}
			catch(Exception ex)
			{
				Exceptions.Handle(ex);
			}

			List<Survey> allSurveys = await FentadexDatabase.GetAllSurveysAsync();
			// ToDictionary throws if two responses share a SurveyId, and the lookup below throws
			// for any survey that has no stored response.
			Dictionary<String, SurveyResponse> allResponses = (await FentadexDatabase.GetAllResponsesAsync()).ToDictionary(x => x.SurveyId);

			foreach (Survey survey in allSurveys)
			{
				SurveyResponse response = allResponses[survey.Id];

				var context = new BindableSurvey
				{
					Survey = survey,
					Definition = survey.GetDefinition(),
					Response = response,
					Responses = response.GetResponses()
				};

				AddOrUpdateContext(context);
			}

			CalculateAndSetBadgeCount();
		}

		// Adds or updates a context.
		private static void AddOrUpdateContext(BindableSurvey context)
		{
			BindableSurvey found;
			// For a survey already present, only Survey and Definition are replaced, and its
			// existing Response and Responses are kept.
			if (contextMap.TryGetValue(context.Survey.Id, out found))
			{
				found.Survey = context.Survey;
				found.Definition = context.Definition;
			}
			else
			{
				contextMap[context.Survey.Id] = context;
				contexts.Add(context);
			}
		}

		// Removes a context.
		private static void RemoveContext(BindableSurvey context)
		{
			contextMap.Remove(context.Survey.Id);
			contexts.Remove(context);
		}

		// Calculates the badge count based on the model.
		private static void CalculateAndSetBadgeCount()
		{
			// The badge shows the number of surveys still held in the model.
			badgeCountProvider.BadgeCount = contexts.Count;
		}
	}
}
