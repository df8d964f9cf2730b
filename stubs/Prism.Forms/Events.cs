// Stands in for Prism (Prism.Forms 6): Prism.Events, written from this app's calls.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Prism.Events
{
	public enum ThreadOption { PublisherThread, UIThread, BackgroundThread }

	/// <summary>
	/// In this stub the token is an empty class, and tokens match only as the same instance;
	/// Prism's token also unsubscribes when disposed, which this one cannot do.
	/// </summary>
	public class SubscriptionToken { }

	public interface IEventSubscription
	{
		SubscriptionToken SubscriptionToken { get; set; }

		/// <summary>What to run for one publication, given the published arguments.</summary>
		Action<object[]> GetExecutionStrategy();
	}

	public abstract class EventBase
	{
		readonly List<IEventSubscription> subscriptions = new List<IEventSubscription>();

		protected virtual SubscriptionToken InternalSubscribe(IEventSubscription eventSubscription)
		{
			eventSubscription.SubscriptionToken = new SubscriptionToken();
			lock (subscriptions)
				subscriptions.Add(eventSubscription);
			return eventSubscription.SubscriptionToken;
		}

		protected virtual void InternalPublish(params object[] arguments)
		{
			List<Action<object[]>> strategies;
			lock (subscriptions)
				strategies = subscriptions.Select(s => s.GetExecutionStrategy()).ToList();
			foreach (var strategy in strategies)
				strategy(arguments);
		}

		public virtual void Unsubscribe(SubscriptionToken token)
		{
			lock (subscriptions)
				subscriptions.RemoveAll(s => s.SubscriptionToken == token);
		}

		public virtual bool Contains(SubscriptionToken token)
		{
			lock (subscriptions)
				return subscriptions.Any(s => s.SubscriptionToken == token);
		}
	}

	public class PubSubEvent<TPayload> : EventBase
	{
		public SubscriptionToken Subscribe(Action<TPayload> action) =>
			Subscribe(action, ThreadOption.PublisherThread, false, null);

		/// <summary>
		/// The subscriber is always held strongly (no weak reference); a null filter passes every payload.
		/// </summary>
		public virtual SubscriptionToken Subscribe(Action<TPayload> action, ThreadOption threadOption, bool keepSubscriberReferenceAlive, Predicate<TPayload> filter) =>
			InternalSubscribe(new Subscription(action ?? throw new ArgumentNullException(nameof(action)), threadOption, filter));

		public virtual void Publish(TPayload payload) => InternalPublish(payload);

		class Subscription : IEventSubscription
		{
			readonly Action<TPayload> action;
			readonly ThreadOption threadOption;
			readonly Predicate<TPayload> filter;

			public Subscription(Action<TPayload> action, ThreadOption threadOption, Predicate<TPayload> filter)
			{
				this.action = action;
				this.threadOption = threadOption;
				this.filter = filter;
			}

			public SubscriptionToken SubscriptionToken { get; set; }

			public Action<object[]> GetExecutionStrategy() => arguments =>
			{
				var payload = (TPayload)arguments[0];
				if (filter != null && !filter(payload))
					return;
				switch (threadOption)
				{
					// This stub posts through Device.BeginInvokeOnMainThread without any check;
					// Prism instead posts to the synchronization context the event captured, and
					// refuses a UIThread subscription when no context was captured.
					case ThreadOption.UIThread: Device.BeginInvokeOnMainThread(() => action(payload)); break;
					case ThreadOption.BackgroundThread: Task.Run(() => action(payload)); break;
					default: action(payload); break;
				}
			};
		}
	}

	public interface IEventAggregator
	{
		TEventType GetEvent<TEventType>() where TEventType : EventBase, new();
	}

	public class EventAggregator : IEventAggregator
	{
		readonly Dictionary<Type, EventBase> events = new Dictionary<Type, EventBase>();

		/// <summary>One shared instance per event type.</summary>
		public TEventType GetEvent<TEventType>() where TEventType : EventBase, new()
		{
			lock (events)
			{
				if (!events.TryGetValue(typeof(TEventType), out var existing))
					events[typeof(TEventType)] = existing = new TEventType();
				return (TEventType)existing;
			}
		}
	}

	public class DataEventArgs<TData> : EventArgs
	{
		public DataEventArgs(TData value) { Value = value; }

		public TData Value { get; }
	}
}
