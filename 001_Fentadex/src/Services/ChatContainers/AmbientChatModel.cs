using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using CommonServiceLocator;
using Prism.Events;
using Fentadex.Messages;
using Fentadex.Model;
using Fentadex.Services.Application;
using Fentadex.Services.Channels;
using Fentadex.Services.Users;

namespace Fentadex.Services.ChatContainers
{
	/// <summary>
	///     The chat conversations of the signed-in user: loaded through ChatContainersApi, changed
	///     through ChatChannelMessageSender and kept current by the Received* events the hub's
	///     channel messages raise.
	/// </summary>
	public static class AmbientChatModel
	{
		/// <summary>
		/// Maps container id to its context; it must stay in step with contexts.
		/// </summary>
		private static readonly IDictionary<String, BindableChatContainer> contextMap = new Dictionary<String, BindableChatContainer>();
		/// <summary>
		/// Newest conversation first; a context moves up by itself when its last message changes.
		/// </summary>
		private static readonly ObservableSortedList<BindableChatContainer> contexts = new ObservableSortedList<BindableChatContainer>(4, new BindableChatContainer.Comparer(), true);
		private static readonly BadgeCountProvider badgeCountProvider = new BadgeCountProvider();

		private static Boolean initialized;
		private static IEventAggregator subscribedAggregator;

		public static ObservableSortedList<BindableChatContainer> AmbientModel
		{
			get { return contexts; }
		}

		/// <summary>
		///     Counts the conversations with unread messages.
		/// </summary>
		public static IBadgeCountProvider BadgeCountProvider
		{
			get { return badgeCountProvider; }
		}

		public static async Task InitializeOnceAsync()
		{
			SubscribeToEvents();
			if (initialized)
			{
				return;
			}

			initialized = true;

			try
			{
				await ReloadAsync();
			}
			catch
			{
				// A failed load is tried again by the next call.
				initialized = false;
				throw;
			}
		}

		/// <summary>
		///     Brings the list in line with the server: new conversations are added, known ones
		///     updated in place and those the server no longer lists removed.
		/// </summary>
		public static async Task ReloadAsync()
		{
			var loaded = await ChatContainersApi.GetContainersAsync();

			foreach (var id in contextMap.Keys.Except(loaded.Select(x => x.Container.Id)).ToArray())
			{
				RemoveContext(contextMap[id]);
			}

			foreach (var context in loaded)
			{
				AddOrUpdateContext(context.Container, context.LastMessage, context.ParticipatingUsers);
			}

			CalculateAndSetBadgeCount();
		}

		/// <summary>
		///     A conversation that exists only here until its first message; the current user is
		///     its owner and first participant.
		/// </summary>
		public static BindableChatContainer CreateUnattachedContainer()
		{
			var user = FentadexApp.CurrentUserProvider.CurrentUser;
			var context = new BindableChatContainer
			{
				IsNew = true,
				Container = new ChatContainer { OwnerId = user.Id, Type = ChatContainerType.InterUser }
			};
			context.ParticipatingUsers.Add(user);
			return context;
		}

		public static async Task LoadChatMessagesAsync(BindableChatContainer context)
		{
			if (context == null) throw new ArgumentNullException(nameof(context));

			// A new conversation has nothing on the server yet.
			if (context.IsNew)
			{
				return;
			}

			foreach (var message in await ChatContainersApi.GetMessagesAsync(context.Container.Id))
			{
				context.AddOrUpdateMessage(message);
			}

			context.IsPopulated = true;
			context.RaiseHasAnyUnreadMessagesChanged();
			CalculateAndSetBadgeCount();
		}

		/// <summary>
		///     Marks every loaded message read by the current user and tells the channel about the
		///     newest of them, which stands for all earlier ones.
		/// </summary>
		public static async Task MarkLastMessageAsRead(BindableChatContainer context)
		{
			if (context == null) throw new ArgumentNullException(nameof(context));

			var newest = context.MarkAllUnreadMessagesAsRead().OrderBy(x => x.Message.Timestamp).LastOrDefault();
			CalculateAndSetBadgeCount();

			if (newest != null && !context.IsNew)
			{
				await ChatChannelMessageSender.SendChatMessageReadAsync(context, newest);
			}
		}

		/// <summary>
		///     Announces the conversation on the owner's chat channel, which the server passes on to
		///     every participant's.
		/// </summary>
		public static async Task AddChatContainer(BindableChatContainer context)
		{
			if (context == null) throw new ArgumentNullException(nameof(context));

			context.Container.ChannelId = await ChannelIdFactory.MakeIdForChat();

			// Listed before the announcement, so its echo from the hub finds it already known.
			contextMap[context.Container.Id] = context;
			contexts.Add(context);
			try
			{
				await ChatChannelMessageSender.SendChatContainerCreatedAsync(context);
			}
			catch
			{
				RemoveContext(context);
				throw;
			}

			context.IsNew = false;
		}

		public static async Task SendChatMessageAsync(BindableChatContainer context, string content)
		{
			if (context == null) throw new ArgumentNullException(nameof(context));
			if (content == null) throw new ArgumentNullException(nameof(content));

			var user = FentadexApp.CurrentUserProvider.CurrentUser;
			var message = new ChatMessageWithUser
			{
				Message = new ChatMessage { ChatContainerId = context.Container.Id, UserId = user.Id, Content = content },
				User = user
			};
			message.Message.SetReadTimestampForUser(user.Id, message.Message.Timestamp);

			// Shown at once; the hub's echo then updates it in place.
			AddMessage(context, message);

			await ChatChannelMessageSender.SendChatMessageSentAsync(context, message);
		}

		/// <summary>
		///     A new conversation only lists the user; its creation announces all participants.
		/// </summary>
		public static async Task AddParticipant(BindableChatContainer context, MinimumUserInfo user)
		{
			if (context == null) throw new ArgumentNullException(nameof(context));
			if (user == null) throw new ArgumentNullException(nameof(user));

			context.ParticipatingUsers.Add(user);

			if (!context.IsNew)
			{
				await ChatChannelMessageSender.SendChatParticipantAddedAsync(context, user);
			}
		}

		public static async Task DeleteChatContainer(BindableChatContainer context)
		{
			if (context == null) throw new ArgumentNullException(nameof(context));

			if (!context.IsNew)
			{
				await ChatChannelMessageSender.SendChatContainerDeletedAsync(context);
			}

			context.IsDeleted = true;
			RemoveContext(context);
			CalculateAndSetBadgeCount();
		}

		/// <summary>
		///     Clearing initialized makes the next InitializeOnceAsync load from the server again.
		/// </summary>
		public static void NotifySignOut()
		{
			contextMap.Clear();
			contexts.Clear();

			initialized = false;

			badgeCountProvider.BadgeCount = 0;
			badgeCountProvider.IsActivated = false;
		}

		/// <summary>
		///     Subscribes once per aggregator: it outlives sign-outs, but each start of the app (a new
		///     App in the same process) brings a new one.
		/// </summary>
		private static void SubscribeToEvents()
		{
			var aggregator = ServiceLocator.Current.GetInstance<IEventAggregator>();
			if (aggregator == subscribedAggregator)
			{
				return;
			}

			subscribedAggregator = aggregator;
			aggregator.GetEvent<ReceivedChatContainerCreatedEvent>()
				.Subscribe(e => HandleEvent(() => OnChatContainerCreatedAsync(e.Value)), ThreadOption.UIThread, true, null);
			aggregator.GetEvent<ReceivedChatContainerUpdatedEvent>()
				.Subscribe(e => HandleEvent(() => OnChatContainerUpdatedAsync(e.Value)), ThreadOption.UIThread, true, null);
			aggregator.GetEvent<ReceivedChatMessageSentEvent>()
				.Subscribe(e => HandleEvent(() => OnChatMessageSentAsync(e.Value)), ThreadOption.UIThread, true, null);
			aggregator.GetEvent<ReceivedChatParticipantAddedEvent>()
				.Subscribe(e => HandleEvent(() => OnChatParticipantAddedAsync(e.Value)), ThreadOption.UIThread, true, null);
		}

		private static async void HandleEvent(Func<Task> handler)
		{
			try
			{
				await handler();
			}
			catch (Exception ex)
			{
				Exceptions.Handle(ex);
			}
		}

		private static async Task OnChatContainerCreatedAsync(ChatContainerCreated created)
		{
			// Our own announcement comes back too, and so may others the user has no part in.
			if (contextMap.ContainsKey(created.Id) ||
				!created.ParticipatingUserIds.Contains(FentadexApp.CurrentUserProvider.CurrentUser.Id))
			{
				return;
			}

			var users = new List<MinimumUserInfo>();
			foreach (var id in created.ParticipatingUserIds)
			{
				users.Add(await UsersManager.GetFromMapAsync(id, true));
			}

			AddOrUpdateContext(
				new ChatContainer { Id = created.Id, OwnerId = created.UserId, Timestamp = created.Timestamp, ChannelId = created.ChannelId },
				null,
				users);
			CalculateAndSetBadgeCount();
		}

		private static async Task OnChatContainerUpdatedAsync(ChatContainerUpdated updated)
		{
			BindableChatContainer context;
			if (!contextMap.TryGetValue(updated.Container.Id, out context))
			{
				return;
			}

			context.Container = updated.Container;
			if (updated.LastMessage != null)
			{
				AddMessage(context, new ChatMessageWithUser
				{
					Message = updated.LastMessage,
					User = await UsersManager.GetFromMapAsync(updated.LastMessage.UserId, true)
				});
			}
		}

		private static async Task OnChatMessageSentAsync(ChatMessageSent sent)
		{
			BindableChatContainer context;
			if (!contextMap.TryGetValue(sent.ContainerId, out context))
			{
				return;
			}

			var message = new ChatMessageWithUser
			{
				Message = new ChatMessage { Id = sent.Id, ChatContainerId = sent.ContainerId, UserId = sent.UserId, Content = sent.Content, Timestamp = sent.Timestamp },
				User = await UsersManager.GetFromMapAsync(sent.UserId, true)
			};
			// The writer has read what they wrote.
			message.Message.SetReadTimestampForUser(sent.UserId, sent.Timestamp);

			AddMessage(context, message);
		}

		private static async Task OnChatParticipantAddedAsync(ChatParticipantAdded added)
		{
			BindableChatContainer context;
			if (!contextMap.TryGetValue(added.ContainerId, out context))
			{
				// Added to a conversation not known here yet: the server lists it now.
				if (added.UserId == FentadexApp.CurrentUserProvider.CurrentUser.Id)
				{
					await ReloadAsync();
				}
				return;
			}

			if (context.ParticipatingUsers.All(x => x.Id != added.UserId))
			{
				context.ParticipatingUsers.Add(await UsersManager.GetFromMapAsync(added.UserId, true));
			}
		}

		private static void AddOrUpdateContext(ChatContainer container, ChatMessageWithUser lastMessage, IEnumerable<MinimumUserInfo> users)
		{
			BindableChatContainer context;
			var isKnown = contextMap.TryGetValue(container.Id, out context);
			if (isKnown)
			{
				context.Container = container;
			}
			else
			{
				context = new BindableChatContainer { Container = container };
			}

			if (lastMessage != null)
			{
				context.LastMessage = lastMessage;
			}

			foreach (var user in users.Where(x => context.ParticipatingUsers.All(y => y.Id != x.Id)))
			{
				context.ParticipatingUsers.Add(user);
			}

			context.RaiseHasAnyUnreadMessagesChanged();

			// Added once complete, so it goes straight to its sorted place.
			if (!isKnown)
			{
				contextMap[container.Id] = context;
				contexts.Add(context);
			}
		}

		private static void AddMessage(BindableChatContainer context, ChatMessageWithUser message)
		{
			context.AddOrUpdateMessage(message);

			if (context.LastMessage == null || context.LastMessage.Message.Timestamp <= message.Message.Timestamp)
			{
				context.LastMessage = message;
			}

			context.RaiseHasAnyUnreadMessagesChanged();
			CalculateAndSetBadgeCount();
		}

		private static void RemoveContext(BindableChatContainer context)
		{
			contextMap.Remove(context.Container.Id);
			contexts.Remove(context);
		}

		private static void CalculateAndSetBadgeCount()
		{
			badgeCountProvider.BadgeCount = contexts.Count(x => x.HasAnyUnreadMessages);
		}
	}
}
