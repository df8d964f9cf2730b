/*
 * Prism pub/sub event that carries a received ChannelMessage wrapped in DataEventArgs. Both
 * overrides only forward to the base class, so subscribing works exactly as for PubSubEvent.
 */
using Prism.Events;
using System;
using Fentadex.Model;

namespace Fentadex.Services.Channels
{
    public class ReceivedChannelMessageEvent : PubSubEvent<DataEventArgs<ChannelMessage>>
    {
        protected override SubscriptionToken InternalSubscribe(IEventSubscription eventSubscription)
        {
            return base.InternalSubscribe(eventSubscription);
        }

        public override SubscriptionToken Subscribe(Action<DataEventArgs<ChannelMessage>> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<DataEventArgs<ChannelMessage>> filter)
        {
            return base.Subscribe(action, threadOption, keepSubscriberReferenceAlive, filter);
        }
    }
}
