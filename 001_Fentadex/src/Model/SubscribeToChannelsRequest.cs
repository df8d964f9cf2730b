/*
 * Request body that lists the ids of channels to subscribe to.
 */
namespace Fentadex.Model
{
    public class SubscribeToChannelsRequest
    {
        public SubscribeToChannelsRequest()
        {
        }

        public string[] ChannelIds { get; set; }
    }
}
