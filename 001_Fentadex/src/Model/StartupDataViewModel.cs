/*
 * Holds what the start-up request returns: the channels to subscribe to, the users to update the
 * local user cache with, and the signed-in user's profile.
 */
using Microsoft.AspNet.SignalR.Client.Hubs;
using Microsoft.AspNet.SignalR.Client.Transports;
using ModernHttpClient;

namespace Fentadex.Model
{
    public class StartupDataViewModel
    {
        public StartupDataViewModel()
        {
        }

        public Channel[] Channels { get; set; }
        public MinimumUserInfo[] Users { get; set; }

        public MinimumUserInfo Profile { get; set; }
    }
}
