/*
 * Stores one user's answers to one survey as a row in the SurveyResponses SQLite table, keeping
 * every per-question answer together in a single serialized string column. GetResponses and
 * SetResponses convert between that string and a list of SurveyQuestionResponse items, so callers
 * read, change and write back the whole list.
 */
using System;
using System.Collections.Generic;

using Newtonsoft.Json;
using SQLite.Net.Attributes;

namespace Fentadex.Model
{
    [SQLite.Net.Attributes.Table("SurveyResponses")]
    public class SurveyResponse
    {
        /// <summary>
        /// Serialized once per type and used as the default for new rows, so a fresh response holds
        /// an empty list rather than null.
        /// </summary>
        private static readonly string EmptyResponsesValue = Serialization.Serialize(new List<SurveyQuestionResponse>());

        [ColumnAttribute("Id"), PrimaryKey]
        public string Id { get; set; } = Guid.NewGuid().ToString();

        [ColumnAttribute("SurveyId")]
        public string SurveyId { get; set; }

        [ColumnAttribute("UserId")]
        public string UserId { get; set; }

        [ColumnAttribute("Responses")]
        public string Responses { get; set; } = EmptyResponsesValue;

        [ColumnAttribute("StartedOn")]
        public Nullable<DateTimeOffset> StartedOn { get; set; }

        [ColumnAttribute("CompletedOn")]
        public Nullable<DateTimeOffset> CompletedOn { get; set; }

        public List<SurveyQuestionResponse> GetResponses()
        {
            // A null column yields a new empty list; edits to any returned list persist only when
            // passed back through SetResponses.
            return (null == Responses) ? new List<SurveyQuestionResponse>() : Serialization.Deserialize<List<SurveyQuestionResponse>>(Responses);
        }

        public void SetResponses(List<SurveyQuestionResponse> responses)
        {
            if (null == responses)
            {
                throw new ArgumentNullException("responses");
            }

            Responses = Serialization.Serialize(responses);
        }
    }

    public class SurveyQuestionResponse
    {
        public string Id { get; set; } = Guid.NewGuid().ToString();

        public string QuestionId { get; set; }

        public string ChoiceId { get; set; }

        public string Value { get; set; }
    }
}
