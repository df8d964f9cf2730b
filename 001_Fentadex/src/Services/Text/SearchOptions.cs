namespace Fentadex.Services.Text
{
    /// <summary>
    /// Search options.
    /// </summary>
    public enum SearchOptions
    {
        /// <summary>
        /// Case sensitive.
        /// </summary>
        CaseSensitive = 0, 

        /// <summary>
        /// Case insensitive.
        /// </summary>
        CaseInsensitive = 1, 
    }
}
