/*
 * Wraps a SQLite connection, obtained through the Xamarin.Forms DependencyService, in static async
 * helpers for surveys, responses and user info. Each operation awaits a shared, lazily started
 * table-creation task before it touches the connection. DeleteAllDataAsync drops the tables and
 * replaces that task, so the next call recreates them. SyncWithServer replaces local surveys and
 * responses with the server pairs in one transaction, after copying locally stored answers onto
 * server questions and choices that have the same Id.
 */
namespace Fentadex.Services.Data {
	using System;
	using System.Collections.Generic;
	using System.Linq;
	using System.Runtime.CompilerServices;
	using System.Threading.Tasks;
	using SQLite.Net;
	using SQLite.Net.Async;
	using Fentadex.Model;
	using Fentadex.Services.Data;
	using Xamarin.Forms;

	public static class FentadexDatabase {
		/// <summary>
		/// Resolved on every access, so each call asks the DependencyService for the platform
		/// implementation again.
		/// </summary>
		private static ISQLite Sqlite {
			get {
				return DependencyService.Get<ISQLite>();
			}
		}


		/// <summary>
		/// SetInit only builds the lazy wrapper, and table creation starts at the first await of
		/// Init.
		/// </summary>
		static FentadexDatabase() {
			SetInit();
		}

		public static async Task SaveOrUpdateAsync<T>(T model) {
			if(model == null) {
				throw new ArgumentNullException("model");
			}

			await Init;
			var conn = Sqlite.GetConnection();
			// If a row with the same primary key already exists, it is replaced rather than
			// duplicated.
			await conn.InsertOrReplaceAsync(model);
		}

		public static async Task SaveOrUpdateAllAsync<T>(IEnumerable<T> models) {
			if(models == null) {
				throw new ArgumentNullException("models");
			}

			await Init;
			var conn = Sqlite.GetConnection();
			await conn.InsertOrReplaceAllAsync(models);
		}

		public static async Task RunInTransactionAsync(Action<SQLiteConnection> action) {
			if (action == null) {
				throw new ArgumentNullException("action");
			}
			
			await Init;
			var conn = Sqlite.GetConnection();
			await conn.RunInTransactionAsync(action);
		}

		public static async Task<List<Survey>> GetAllSurveysAsync() {
			await Init;
			var conn = Sqlite.GetConnection();

			return await conn.Table<Survey>().ToListAsync();
		}

		public static async Task<List<SurveyResponse>> GetAllResponsesAsync() {
			await Init;
			var conn = Sqlite.GetConnection();

			return await conn.Table<SurveyResponse>().ToListAsync();
		}

		public static async Task SyncWithServer(IList<SurveyWithResponse> pairs) {
			await Init;

			await RunInTransactionAsync((connection) => {
				// Reads the local rows before they are dropped below; they are the only source of
				// the user's answers.
				var existingLookup = connection.Table<Survey>().ToDictionary(x => x.Id);
				var serverSurveys = pairs.Select(x => x.Survey);
				foreach(var serverSurvey in serverSurveys) {
					Survey existingSurvey;
					if(existingLookup.TryGetValue(serverSurvey.Id, out existingSurvey)) {
						SyncDefinitions(serverSurvey, existingSurvey);
					}
				}

				// Dropping and recreating removes local surveys that are missing from the server
				// list, and the transaction lets a failure roll all of this back.
				connection.DropTable<Survey>();
				connection.CreateTable<Survey>();
				connection.InsertOrReplaceAll(pairs.Select(x => x.Survey));

				connection.DropTable<SurveyResponse>();
				connection.CreateTable<SurveyResponse>();
				connection.InsertOrReplaceAll(pairs.Select(x => x.Response));
			});
		}

		public static async Task DeleteAllDataAsync() {
			await Init;

			await RunInTransactionAsync((c) => {
				c.DropTable<MinimumUserInfo>();
				c.DropTable<Survey>();
				c.DropTable<SurveyResponse>();
			});

			// The old task has already completed, so without a new one the dropped tables would
			// never be recreated.
			SetInit();
		}

		private static void SyncDefinitions(Survey serverSurvey, Survey existingSurvey) {
			var serverDefinition = serverSurvey.GetDefinition();
			var existingDefinition = existingSurvey.GetDefinition();
			SyncQuestions(serverDefinition, existingDefinition);

			// Stores the merged definition on the server survey, which is the object that
			// SyncWithServer inserts afterwards.
			serverSurvey.SetDefinition(serverDefinition);
		}

		private static void SyncQuestions(SurveyDefinition serverDefinition, SurveyDefinition existingDefinition) {
			// ToDictionary throws if the stored definition has two questions with the same Id.
			var existingQuestionsLookup = existingDefinition.Questions.ToDictionary(x => x.Id);
			foreach(var serverQuestion in serverDefinition.Questions) {
				SurveyQuestion existingQuestion;
				if(existingQuestionsLookup.TryGetValue(serverQuestion.Id, out existingQuestion)) {
					// Local state overrides the server copy, and questions that exist only on the
					// server keep their server values.
					serverQuestion.RangeValue = existingQuestion.RangeValue;
					serverQuestion.TextValue = existingQuestion.TextValue;
					serverQuestion.WasSeen = existingQuestion.WasSeen;
					serverQuestion.Committed = existingQuestion.Committed;
					SyncChoices(serverQuestion, existingQuestion);
				}
			}
		}

		private static void SyncChoices(SurveyQuestion serverQuestion, SurveyQuestion existingQuestion) {
			var existingChoicesLookup = existingQuestion.Choices.ToDictionary(x => x.Id);
			var serverQuestionChoices = serverQuestion.Choices.ToArray();
			foreach(var serverChoice in serverQuestionChoices) {
				SurveyQuestionChoice existingChoice;
				if(existingChoicesLookup.TryGetValue(serverChoice.Id, out existingChoice)) {
					serverChoice.IsSelected = existingChoice.IsSelected;
					serverChoice.SortOrder = existingChoice.SortOrder;
				}
			}
		}

		

		/// <summary>
		/// Shared by every method here; only SetInit assigns it.
		/// </summary>
		private static AsyncLazy<object> Init;

		static void SetInit() {
			Init = new AsyncLazy<object>(async () => {
				var conn = Sqlite.GetConnection();
				await conn.CreateTablesAsync(typeof(MinimumUserInfo), typeof(Survey), typeof(SurveyResponse));
				return new object();
			});
		}

		/// <summary>
		/// Lazy runs the factory once, on the first Value read, and its default thread-safe mode
		/// gives concurrent first callers the same task; GetAwaiter lets callers write "await
		/// Init".
		/// </summary>
		public sealed class AsyncLazy<T> : Lazy<Task<T>> { 
			public AsyncLazy(Func<T> valueFactory) : 
				base(() => Task.Factory.StartNew(valueFactory)) {  } 

			/// <summary>
			/// Unwrap makes awaiting yield the inner task's result instead of the outer
			/// Task&lt;Task&lt;T&gt;&gt;.
			/// </summary>
			public AsyncLazy(Func<Task<T>> taskFactory) : 
				base(() => Task.Factory.StartNew(() => taskFactory()).Unwrap()) {  }



			public TaskAwaiter<T> GetAwaiter() { 
				return Value.GetAwaiter(); 
			} 
		} 
	}
}
