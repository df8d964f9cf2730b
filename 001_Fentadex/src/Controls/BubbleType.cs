namespace Fentadex.Controls
{
    /// <summary>
    /// Bubble type.
    /// </summary>
    public enum BubbleType
    {
        /// <summary>
        /// Incoming.
        /// </summary>
        Incoming = 0,

        /// <summary>
        /// Outgoing.
        /// </summary>
        Outgoing = 1,
    }
}
