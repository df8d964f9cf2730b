using Prism.Mvvm;
using SQLite.Net.Attributes;
using System;

namespace Fentadex.Model
{
	/// <summary>
	///     Represents a company survey.
	/// </summary>
	[Table("Surveys")]
	public class Survey : BindableBase
	{
		/// <summary>
		/// Gets or sets the survey definition, serialized as text.
		/// </summary>
		[Column("Definition")]
		public String Definition { get; set; } = EmptySurveyDefinitionValue;

		/// <summary>
		///     Gets or sets the unique identifier.
		/// </summary>
		[PrimaryKey, Column("Id")]
		public String Id { get; set; }

		/// <summary>
		///     Gets or sets the company unique identifier.
		/// </summary>
		[Column("CompanyId")]
		public String CompanyId { get; set; }

		/// <summary>
		///     Gets or sets the name.
		/// </summary>
		[Column("Name")]
		public String Name { get; set; }

		/// <summary>
		///     Gets or sets the timestamp.
		/// </summary>
		[Column("Timestamp")]
		public DateTimeOffset Timestamp { get; set; }

		/// <summary>
		///     Gets or sets the indication of when the survey was started (in UTC).
		/// </summary>
		[Column("StartedOn")]
		public virtual DateTimeOffset? StartedOn { get; set; }

		/// <summary>
		///     Gets or sets the indicationof when the survey was ended (in UTC).
		/// </summary>
		[Column("EndedOn")]
		public virtual DateTimeOffset EndedOn { get; set; }
		
		/// <summary>
		///     Gets or sets the scheduled date and time of the survey, if applicable.
		/// </summary>
		[Column("ScheduledTimestamp")]
		public DateTimeOffset? ScheduledTimestamp { get; set; }

		/// <summary>
		///     Gets or sets an indication of whether responses to the survey will be
		///     anonymous from their supervisors, or the opposite where the supervisor
		///     will get full detail.
		/// </summary>
		[Column("IsAnonymous")]
		public Boolean IsAnonymous { get; set; }

		/// <summary>
		/// Deserializes the stored definition text; a null column yields an empty definition with
		/// no targeted users and no questions rather than failing.
		/// </summary>
		public SurveyDefinition GetDefinition()
		{
			// Each call produces a new object, so edits to the result are kept only after passing
			// it back through SetDefinition.
			return this.Definition == null ? new SurveyDefinition() : Serialization.Deserialize<SurveyDefinition>(this.Definition);
		}

		/// <summary>
		/// Replaces the stored text with the serialized form of the given definition; a null
		/// definition is rejected so the column never ends up holding a null definition.
		/// </summary>
		public void SetDefinition(SurveyDefinition definition)
		{
			if (definition == null)
			{
				throw new ArgumentNullException(nameof(definition));
			}

			this.Definition = Serialization.Serialize(definition);
		}

		/// <summary>
		/// Serialized empty definition used as the default for new rows, so GetDefinition on an
		/// unsaved survey returns an empty definition.
		/// </summary>
		private static readonly String EmptySurveyDefinitionValue = Serialization.Serialize(new SurveyDefinition());
	}
}
