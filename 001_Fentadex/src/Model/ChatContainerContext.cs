namespace Fentadex.Model
{
    /// <summary>
    /// One conversation as the server lists it for the signed-in user: the container, its newest
    /// message (null when there is none) and everyone taking part, the user included.
    /// </summary>
    public class ChatContainerContext
    {
        public ChatContainer Container { get; set; }

        public ChatMessageWithUser LastMessage { get; set; }

        public MinimumUserInfo[] ParticipatingUsers { get; set; }
    }
}
