using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.AspNet.SignalR.Client;
using Fentadex.Model;
using Fentadex.Services.Http;

namespace Fentadex.Services.Channels
{
    [SuppressMessage("ReSharper", "InconsistentlyNamedFields")]
    public static class ChannelManager
    {
        static bool subscribed;
        static readonly object sync = new object();
        static readonly HashSet<string> subscribedChannels = new HashSet<string>(StringComparer.OrdinalIgnoreCase);
        static IDisposable channelMessageSubscription;

        /// <summary>
        /// Subscribes to the available subscriptions.
        /// </summary>
        public static async Task SubscribeToAvailableSubscriptionsAsync()
        {
            // The flag is checked under the lock, but the lock is released before the awaits. Two
            // concurrent calls can therefore both fetch and subscribe.
            lock (sync)
            {
                if (subscribed)
                    return;
            }
            // Fetches every channel from the API and subscribes to all of them as one batch.
            var channels = await ChannelsApi.GetAsync();
            await SubscribeToChannels(channels);
        }

        /// <summary>
        /// Subscribes to the specified channels.
        /// </summary>
        /// <param name="channels">The channels to subscribe to.</param>
        public static async Task SubscribeToChannels(IEnumerable<Channel> channels)
        {
            // Fails before the hub connection is initialized, so a null argument never touches the
            // connection.
            if (channels == null) throw new ArgumentNullException(nameof(channels));
            var proxy = await HubConnectionFactory.InitializeAsync();
            lock (sync)
            {
                // An earlier handle is disposed before it is replaced, so each message is propagated
                // once and NotifySignOut disposes the only one.
                channelMessageSubscription?.Dispose();
                channelMessageSubscription = proxy.On<ChannelMessage>("OnChannelMessage", ChannelMessagePropagator.PropagateMessage);
            }
            var channelIds = channels.Select(x => x.Id).ToArray();
            await SubscribeAsync(proxy, channelIds);
            // The subscribed flag is set only after the hub accepts the batch. If Subscribe
            // throws, it stays false, so a later call retries.
            lock (sync)
            {
                subscribed = true;
            }
        }

        /// <summary>
        /// Determines whether this instance is subscribed to the specified channel.
        /// </summary>
        /// <param name="channelId">The channel identifier.</param>
        /// <returns>
        ///   <c>true</c> if this instance is subscribed to the specified channel; otherwise, <c>false</c>.
        /// </returns>
        public static bool IsSubscribed(string channelId)
        {
            if (channelId == null) throw new ArgumentNullException(nameof(channelId));
            lock (sync)
            {
                // Ids are compared ignoring case, so "ABC" and "abc" count as the same channel.
                return subscribedChannels.Contains(channelId);
            }
        }

        /// <summary>
        /// Subscribes to the specified channel identifiers.
        /// </summary>
        /// <param name="channelIds">The channel identifiers.</param>
        /// <returns>
        /// A <see cref="Task" /> that represents the asynchronous operation.
        /// </returns>
        public static async Task SubscribeAsync(params string[] channelIds)
        {
            if (channelIds == null) throw new ArgumentNullException(nameof(channelIds));
            var proxy = await HubConnectionFactory.GetProxyAsync();
            await SubscribeAsync(proxy, channelIds);
        }

        static async Task SubscribeAsync(IHubProxy proxy, params string[] channelIds)
        {
            lock (sync)
            {
                // Drops ids already tracked, so only new channels are sent. For example, with {a}
                // tracked and [a, b] requested, only [b] is sent.
                channelIds = channelIds.Where(x => !subscribedChannels.Contains(x)).ToArray();
            }
            // Nothing new to send: no hub call is made.
            if (channelIds.Length == 0) return;
            await proxy.Invoke("Subscribe", new SubscribeToChannelsRequest { ChannelIds = channelIds });
            // Ids are recorded only after Invoke succeeds. A failed call leaves them untracked, so
            // they can be retried.
            lock (sync)
            {
                foreach (var id in channelIds)
                {
                    subscribedChannels.Add(id);
                }
            }
        }

        /// <summary>
        /// Creates the specified channel identifier.
        /// </summary>
        /// <param name="channelId">The channel identifier.</param>
        public static async Task CreateAsync(string channelId)
        {
            await ChannelsApi.CreateAsync(channelId);
        }

        /// <summary>
        /// Notify mechanism that user signed out, so that resources can be cleanup-ed.
        /// </summary>
        public static void NotifySignOut()
        {
            // Disposing the handler and clearing state together lets the next sign-in subscribe
            // from scratch.
            lock (sync)
            {
                if (channelMessageSubscription != null)
                {
                    channelMessageSubscription.Dispose();
                    channelMessageSubscription = null;
                }
                subscribed = false;
                subscribedChannels.Clear();
            }
        }
    }
}
