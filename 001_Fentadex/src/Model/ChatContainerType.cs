namespace Fentadex.Model
{
    /// <summary>
    /// Chat container type.
    /// </summary>
    public enum ChatContainerType
    {
        /// <summary>
        /// Inter-user communication.
        /// </summary>
        InterUser, 

        /// <summary>
        /// Suggestion.
        /// </summary>
        Suggestion, 

        /// <summary>
        /// Anonymous.
        /// </summary>
        Anonymous,
    }
}
