namespace Fentadex.Model
{
    /// <summary>
    /// Survey question type.
    /// </summary>
    public enum SurveyQuestionType
    {
        /// <summary>
        /// Range.
        /// </summary>
        Range = 0,

        /// <summary>
        /// Ordered.
        /// </summary>
        Ordered = 1,

        /// <summary>
        /// Single choice.
        /// </summary>
        Single = 2,

        /// <summary>
        /// Multiple choice.
        /// </summary>
        Multi = 3,

        /// <summary>
        /// Text.
        /// </summary>
        Text = 4,

        /// <summary>
        /// Likert.
        /// </summary>
        Likert = 5,

        /// <summary>
        /// Analyzable text.
        /// </summary>
        AnalyzableText = 6,
    }
}
