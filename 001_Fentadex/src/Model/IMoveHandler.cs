namespace Fentadex.Model
{
    /// <summary>
    /// Move handler.
    /// </summary>
    public interface IMoveHandler
    {
        /// <summary>
        /// Handles the move.
        /// </summary>
        /// <param name="source">Source.</param>
        /// <param name="destination">Destination.</param>
        void HandleMove(int source, int destination);
    }
}
