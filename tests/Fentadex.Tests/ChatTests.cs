/*
 * Tests chat between the phone's signed-in user u1 and a second client for u2, which signs in over
 * HTTP, opens its own SignalR hub connection, subscribes to chat-u2 and records every hub message
 * it receives. Tests open the chat list on the phone through OpenChats, push chat events from the
 * second client with Send, Create and Say, and then check the phone's screen text, the app's chat
 * model and the server's chat API. The second client is held in a static field, so one connection
 * serves every test in the class. The last test checks ObservableSortedList on its own, with no
 * app involved.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Text.RegularExpressions;
using System.Threading;
using Android.OS;
using Fentadex.Messages;
using Fentadex.Model;
using Fentadex.Services.Accounts;
using Fentadex.Services.Application;
using Fentadex.Services.ChatContainers;
using Microsoft.AspNet.SignalR.Client;
using Microsoft.AspNet.SignalR.Client.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Xunit;

namespace Fentadex.Tests
{
	/// <summary>
	/// Chat between alice (the phone) and ben (a second client: his own hub connection and HTTP calls).
	/// </summary>
	[Collection("app")]
	public class ChatTests
	{
		/// <summary>
		/// User ids as the server knows them; u1 is the user signed in on the phone.
		/// </summary>
		const string Alice = "u1", Ben = "u2", Carla = "u3";
		/// <summary>
		/// xUnit builds a new instance for each test, so the second client lives in a static field
		/// and is created by the first constructor only.
		/// </summary>
		static BenClient ben;
		readonly AppFixture app;

		public ChatTests(AppFixture app)
		{
			this.app = app;
			ben ??= new BenClient(app.Server.Url);
		}

		/// <summary>
		/// Appends six hex digits of a new GUID, such as "Lunch? 3f9a1c", so the text cannot match
		/// a message from an earlier test.
		/// </summary>
		static string Unique(string text) => text + " " + Guid.NewGuid().ToString("N").Substring(0, 6);

		[Fact]
		public void ChatListShowsNewestFirstWithLastMessageAndUnreadState_DeleteRemovesOne()
		{
			// A new chat of u2 with u1, with a message sent on u2's channel.
			var chat = ben.Create(Alice);
			var text = ben.Say(chat, Unique("Lunch?"));

			var screen = OpenChats();
			// The new chat is the top row, titled with its participants and showing its last
			// message. The group chat may sit at any row.
			Assert.Contains("#0 Ben Baker & You " + text, screen);
			Assert.Matches(@"#\d+ Carla Chen, Eva Evans & You", screen);
			// Reads the first chat in the model on the main loop, because the model is changed
			// there.
			Assert.True(MainLoop.Run(() => AmbientChatModel.AmbientModel[0].HasAnyUnreadMessages));
			var times = MainLoop.Run(() => AmbientChatModel.AmbientModel.Select(x => x.LastMessage.Message.Timestamp).ToList());
			// The list is ordered newest first by the last message's timestamp.
			Assert.Equal(times.OrderByDescending(x => x), times);

			// The row's context action (a long press) deletes it.
			Assert.Matches(@"#0 .*\n\s+\[\d+\] hold: Delete", screen);
			app.Phone.Tap("Delete");
			Until(() => !app.Phone.Describe().Contains(text));
			// Deleting the row removes u1 from the chat's participants on the server.
			Assert.DoesNotContain(ben.Containers().Single(x => (string)x["Container"]["Id"] == chat)["ParticipatingUsers"], u => (string)u["Id"] == Alice);
		}

		[Fact]
		public void OpeningAChatMarksItReadAndMessagesGoLiveBothWays()
		{
			// The seeded chat cc1 gets a message on u1's own channel, so the phone receives it
			// live.
			var hello = ben.Say("cc1", Unique("Hello Alice"), "chat-u1");
			OpenChats();
			app.Phone.Pick(Row(hello));
			app.Phone.WaitFor("== BEN BAKER & YOU ==");
			app.Phone.WaitFor(hello);
			// Opening the chat sends a read receipt, which shows in the server's read timestamps
			// for the last message.
			Until(() => ben.Messages("cc1").Last()["Message"]["ReadTimestamps"].ToString().Contains(Alice));

			var reply = Unique("Hi Ben");
			app.Phone.Type(Editor(), reply);
			app.Phone.Tap("SEND");
			Assert.Contains(reply, app.Phone.Describe());
			// The reply reaches the other client as a chat-message-sent event and is stored by the
			// server.
			ben.Await(m => m.Discriminator == "chat-message-sent" && m.Content.Contains(reply));
			Assert.Contains(ben.Messages("cc1"), m => (string)m["Message"]["Content"] == reply);
			// Alice's own message comes back from the hub too, and still shows once.
			Assert.Single(Regex.Matches(app.Phone.Settle(), reply));

			// A message sent while the chat is open appears without reopening it.
			var live = ben.Say("cc1", Unique("Live"), "chat-u1");
			app.Phone.WaitFor(live);
			app.Phone.Back();
		}

		[Fact]
		public void ANewChatIsCreatedByItsFirstMessageAndListedForBoth()
		{
			OpenChats();
			app.Phone.Tap("New");
			app.Phone.WaitFor("== NEW MESSAGE ==");
			app.Phone.Tap("{f067}");
			app.Phone.WaitFor("== SEARCH PEOPLE ==");
			app.Phone.Type("search", "Alic");
			// Searching for u1's own name lists no result, because users cannot add themselves.
			Assert.DoesNotContain("Alice Archer", app.Phone.Settle());
			app.Phone.Type("search", "Be");
			app.Phone.Pick(Row("Ben Baker"));
			app.Phone.WaitFor("== NEW MESSAGE ==");

			var text = Unique("Shall we plan the offsite?");
			app.Phone.Type(Editor(), text);
			app.Phone.Tap("SEND");
			// The first message creates the chat: the other client sees a chat-container-created
			// event from u1, listing exactly u1 and u2.
			var created = JsonConvert.DeserializeObject<ChatContainerCreated>(ben.Await(m => m.Discriminator == "chat-container-created" && m.UserId == Alice).Content);
			Assert.Equal(new[] { Alice, Ben }, created.ParticipatingUserIds.OrderBy(x => x));
			ben.Await(m => m.Discriminator == "chat-message-sent" && m.Content.Contains(text));
			// The server lists the new chat with that message as its last one.
			Assert.Contains(ben.Containers(), c => (string)c["Container"]["Id"] == created.Id && (string)c["LastMessage"]["Message"]["Content"] == text);

			app.Phone.Back();
			Assert.Contains("#0 Ben Baker & You " + text, app.Phone.WaitFor("== CHATS =="));
		}

		[Fact]
		public void AParticipantAddedToAnOpenChatIsAnnouncedToTheOthers()
		{
			var chat = ben.Create(Alice);
			var text = ben.Say(chat, Unique("Budget"));
			OpenChats();
			app.Phone.Pick(Row(text));
			app.Phone.WaitFor("== BEN BAKER & YOU ==");
			app.Phone.WaitFor(text);
			app.Phone.Tap("{f067}");
			app.Phone.WaitFor("== SEARCH PEOPLE ==");
			app.Phone.Type("search", "Ben");
			// Users already in the chat are left out of the search results.
			Assert.DoesNotContain("Ben Baker", app.Phone.Settle());
			app.Phone.Type("search", "Carla");
			app.Phone.Pick(Row("Carla Chen"));
			app.Phone.WaitFor("-- dialog: Add chat participant");
			app.Phone.Answer("Yes");
			app.Phone.WaitFor("== BEN BAKER & YOU ==");

			// The addition is announced to the other participants as a chat-participant-added
			// event naming the chat and u3.
			ben.Await(m => m.Discriminator == "chat-participant-added" && m.Content.Contains(chat) && m.Content.Contains(Carla));
			Assert.Contains(ben.Containers().Single(x => (string)x["Container"]["Id"] == chat)["ParticipatingUsers"], u => (string)u["Id"] == Carla);
			app.Phone.Back();
		}

		[Fact]
		public void LiveEventsUpdateTheListTheOpenChatAndTheMenuBadge()
		{
			OpenChats();
			// The menu badge count before the new chat arrives.
			var badge = Badge();
			var chat = ben.Create(Alice);
			var text = ben.Say(chat, Unique("Coffee?"));
			Assert.Contains("#0 Ben Baker & You " + text, app.Phone.WaitFor(text));
			// One unread chat raises the badge by exactly one.
			Assert.Equal(badge + 1, Badge());

			ben.Send("chat-participant-added", new ChatParticipantAdded { ContainerId = chat, UserId = Carla });
			// A participant-added event changes the row's title in place.
			app.Phone.WaitFor("#0 Ben Baker, Carla Chen & You");
			// The stand-in server relays this kind on its channel only: alice's own.
			var updated = Unique("Moved to 3pm");
			ben.Send("chat-container-updated", new ChatContainerUpdated
			{
				Container = new ChatContainer { Id = chat, OwnerId = Ben, ChannelId = "chat-u2" },
				LastMessage = new ChatMessage { ChatContainerId = chat, UserId = Ben, Content = updated },
			}, "chat-u1");
			// An updated container with a new last message replaces the row's last message.
			app.Phone.WaitFor("#0 Ben Baker, Carla Chen & You " + updated);

			// Opens the top row, where the updated message shows and a later message arrives live.
			app.Phone.Pick(0);
			app.Phone.WaitFor(updated);
			var live = ben.Say(chat, Unique("See you"));
			app.Phone.WaitFor(live);
			app.Phone.Back();
		}

		[Fact]
		public void ANewChatWithNobodyAddedIsRefusedAndLeavesNoRow()
		{
			// Counts the chat rows, each a line starting with #.
			var rows = Regex.Matches(OpenChats(), "(?m)^#").Count;
			app.Phone.Tap("New");
			app.Phone.WaitFor("== NEW MESSAGE ==");
			app.Phone.Type(Editor(), "Anyone?");
			app.Phone.Tap("SEND");
			// Sending with no participants added shows this dialog, and the row count stays as
			// before.
			app.Phone.WaitFor("-- dialog: No other users");
			app.Phone.Answer("Ok");
			app.Phone.Back();
			Assert.Equal(rows, Regex.Matches(app.Phone.WaitFor("== CHATS =="), "(?m)^#").Count);
		}

		[Fact]
		public void RepeatedHubEventsAddNothingTwice()
		{
			OpenChats();
			// Both the created event and the message are sent twice, with the same ids each time.
			var created = new ChatContainerCreated { UserId = Ben, ParticipatingUserIds = new[] { Ben, Alice }, Timestamp = DateTimeOffset.UtcNow, ChannelId = "chat-u2" };
			var sent = new ChatMessageSent { Id = Guid.NewGuid().ToString(), ContainerId = created.Id, Content = Unique("Twice"), Timestamp = DateTimeOffset.UtcNow, UserId = Ben };
			foreach (var _ in new[] { 1, 2 })
			{
				ben.Send("chat-container-created", created);
				ben.Send("chat-message-sent", sent);
			}
			// Hub messages arrive in order: once a later one shows, both repeats were handled.
			var after = ben.Say(created.Id, Unique("After"));
			Assert.Single(Regex.Matches(app.Phone.WaitFor(after), after));
			// The model holds the repeated message once for that chat, as the screen shows it
			// once.
			Assert.Single(MainLoop.Run(() => AmbientChatModel.AmbientModel.Single(x => x.Container.Id == created.Id).Messages.Where(m => m.Message.Content == sent.Content).ToList()));
		}

		[Fact]
		public void AChatOfOthersStaysOutUntilTheUserIsAddedToIt()
		{
			OpenChats();
			// Sent on alice's own channel, so her app receives both and must leave them out.
			var created = new ChatContainerCreated { UserId = Ben, ParticipatingUserIds = new[] { Ben, Carla }, Timestamp = DateTimeOffset.UtcNow, ChannelId = "chat-u2" };
			// A chat of u2 and u3 sent on u1's channel, so the phone receives events for a chat it
			// must not list.
			ben.Send("chat-container-created", created, "chat-u1");
			var chat = created.Id;
			var text = ben.Say(chat, Unique("Just us"), "chat-u1");
			// Waits until this message is among those the second client received, before checking
			// that the phone's screen leaves it out.
			ben.Await(m => m.Content.Contains(text));
			Assert.DoesNotContain(text, app.Phone.Settle());

			// Once u1 is added, the chat appears with its earlier message.
			ben.Send("chat-participant-added", new ChatParticipantAdded { ContainerId = chat, UserId = Alice });
			Assert.Contains("#0 Ben Baker, Carla Chen & You " + text, app.Phone.WaitFor(text));
		}

		[Fact]
		public void LiveEventsStillReachTheListAfterTheAppIsStartedAgain()
		{
			// Signed in, out and left; Android then starts a new MainActivity in the same process: a new
			// App with its own event aggregator.
			OpenChats();
			app.SignOut();
			app.Phone.Sleep();
			app.Launch();
			OpenChats();
			// A new chat and message sent after the restart must still reach the list.
			var text = ben.Say(ben.Create(Alice), Unique("Still there?"));
			Assert.Contains("#0 Ben Baker & You " + text, app.Phone.WaitFor(text));
		}

		[Fact]
		public void SortedListKeepsOrderAndMovesAnItemWhoseKeyChanges()
		{
			// An item whose message timestamp is the given minute; the tests compare items by that
			// timestamp only.
			ChatMessageWithUser At(int minute) => new ChatMessageWithUser { Message = new ChatMessage { Timestamp = new DateTimeOffset(2025, 1, 1, 0, minute, 0, TimeSpan.Zero) } };
			var list = new ObservableSortedList<ChatMessageWithUser>(4, new ChatMessageWithUser.Comparer(), true);
			var events = new List<NotifyCollectionChangedEventArgs>();
			list.CollectionChanged += (s, e) => events.Add(e);
			var (a, b, c, d) = (At(3), At(1), At(2), At(2));
			// Insert positions, traced: a goes to 0, b (minute 1) to 0 before a, c (minute 2) to
			// 1, and d (also minute 2) to 2 after c.
			foreach (var x in new[] { a, b, c, d }) list.Add(x);

			// Equal keys keep their insertion order.
			Assert.Equal(new[] { b, c, d, a }, list);
			Assert.Equal(new[] { 0, 0, 1, 2 }, events.Select(e => e.NewStartingIndex));

			events.Clear();
			// Changing b's key to minute 5 moves it from the front to the end, raising one Move
			// event from index 0 to index 3.
			b.Message = At(5).Message;
			Assert.Equal(new[] { c, d, a, b }, list);
			var move = Assert.Single(events);
			Assert.Equal((NotifyCollectionChangedAction.Move, 0, 3), (move.Action, move.OldStartingIndex, move.NewStartingIndex));

			// A change that keeps the order moves nothing; a removed item is no longer watched.
			events.Clear();
			// c keeps minute 2 and raises nothing. Removing a raises only a Remove event, and
			// changing a afterwards raises none.
			c.Message = At(2).Message;
			Assert.True(list.Remove(a));
			a.Message = At(0).Message;
			Assert.Equal(new[] { c, d, b }, list);
			Assert.Equal(NotifyCollectionChangedAction.Remove, Assert.Single(events).Action);
		}

		string OpenChats()
		{
			// A launch that lost the sign-in (not saved by a stop first) shows the sign-in page over the
			// last user's state, which the fixture's sign-out then skips.
			if (app.Phone.Settle().Contains("== SignInPage ==") && MainLoop.Run(() => FentadexApp.CurrentUserProvider.CurrentUser) != null)
				MainLoop.Run(() => SignInManager.SignOutAsync());
			// Signs out first, then signs in as u1, so every test starts from a fresh session.
			app.SignIn("alice@northwind.example");
			app.Phone.Tap("menu");
			app.Phone.Tap("Chats");
			app.Phone.WaitFor("== CHATS ==");
			// The page shows its list (or its empty state) once the chats have loaded.
			Until(() => MainLoop.Run(() => Xamarin.Forms.Platform.Android.Platform.ShownPages.OfType<Fentadex.Views.ChatPage>().Last().Content != null));
			// The settled screen text with the chat list shown.
			return app.Phone.Settle();
		}

		// The Chats badge in the menu (0 when none is shown).
		int Badge()
		{
			app.Phone.Tap("menu");
			// Takes the digits after the menu's Chats entry on its line. An empty capture means no
			// badge is shown, which counts as 0.
			var count = Regex.Match(app.Phone.Settle(), @"\] Chats ?(\d*)\r?\n").Groups[1].Value;
			// The second tap closes the menu again, so the next step sees the page behind it.
			app.Phone.Tap("menu");
			app.Phone.Settle();
			return count == "" ? 0 : int.Parse(count);
		}

		/// <summary>
		/// Waits for the text, then returns the row number n from the "#n" line that contains it.
		/// </summary>
		int Row(string text) => int.Parse(Regex.Match(app.Phone.WaitFor(text), @"#(\d+) [^\n]*" + Regex.Escape(text)).Groups[1].Value);

		/// <summary>
		/// The element number of the message editor on the current screen, which the phone's Type
		/// takes as its target.
		/// </summary>
		string Editor() => Regex.Match(app.Phone.Describe(), @"\[(\d+)\] editor").Groups[1].Value;

		/// <summary>
		/// Polls every 100 ms and throws TimeoutException once the deadline (10 s by default) has
		/// passed with the condition still false.
		/// </summary>
		static void Until(Func<bool> condition, int timeoutMs = 10000)
		{
			var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			while (!condition())
			{
				if (DateTime.UtcNow > end) throw new TimeoutException();
				Thread.Sleep(100);
			}
		}

		/// <summary>Ben on a second device: his own token, HTTP calls and hub connection, subscribed to chat-u2.</summary>
		sealed class BenClient
		{
			readonly HttpClient http;
			readonly IHubProxy hub;
			/// <summary>
			/// Every hub message received, appended on the hub's thread and read by the tests, so
			/// both sides lock it.
			/// </summary>
			readonly List<ChannelMessage> received = new List<ChannelMessage>();

			public BenClient(string url)
			{
				http = new HttpClient { BaseAddress = new Uri(url) };
				var form = new FormUrlEncodedContent(new Dictionary<string, string> { ["UserName"] = "ben@northwind.example", ["Password"] = AppFixture.Password });
				// Signs in with a form post and takes the Token field from the JSON reply; the
				// token authorizes both the HTTP calls and the hub connection.
				var token = (string)JObject.Parse(http.PostAsync("/api/auth/sign-in", form).Result.Content.ReadAsStringAsync().Result)["Token"];
				http.DefaultRequestHeaders.Authorization = new AuthenticationHeaderValue("Bearer", token);
				var connection = new HubConnection(url, useDefaultUrl: true);
				connection.Headers.Add("Authorization", "Bearer " + token);
				hub = connection.CreateHubProxy("ChannelsHub");
				hub.On<ChannelMessage>("OnChannelMessage", m => { lock (received) received.Add(m); });
				// Starts the connection, then subscribes to u2's chat channel, blocking on each
				// step so events sent right after construction are not missed.
				connection.Start(new DefaultHttpClient()).Wait();
				hub.Invoke("Subscribe", new SubscribeToChannelsRequest { ChannelIds = new[] { "chat-u2" } }).Wait();
			}

			/// <summary>
			/// Serializes the payload into a channel message of the given kind and waits for the
			/// hub call to finish. Messages go on u2's channel unless another is named.
			/// </summary>
			public void Send(string kind, object payload, string channel = "chat-u2") =>
				hub.Invoke("AddMessage", new ChannelMessage { Discriminator = kind, Content = JsonConvert.SerializeObject(payload), ChannelId = channel }).Wait();

			public string Create(params string[] others)
			{
				// u2 comes first in the participants, followed by the given users.
				var created = new ChatContainerCreated { UserId = Ben, ParticipatingUserIds = others.Prepend(Ben).ToArray(), Timestamp = DateTimeOffset.UtcNow, ChannelId = "chat-u2" };
				Send("chat-container-created", created);
				return created.Id;
			}

			public string Say(string chat, string text, string channel = "chat-u2")
			{
				Send("chat-message-sent", new ChatMessageSent { Id = Guid.NewGuid().ToString(), ContainerId = chat, Content = text, Timestamp = DateTimeOffset.UtcNow, UserId = Ben }, channel);
				// Returns the text so a test can match it on the screen.
				return text;
			}

			// The first hub message so far that matches (waiting for the given number of them).
			public ChannelMessage Await(Func<ChannelMessage, bool> match, int count = 1)
			{
				ChannelMessage[] found = null;
				// Filters under the lock and keeps polling until at least count messages match.
				Until(() => { lock (received) return (found = received.Where(match).ToArray()).Length >= count; });
				return found[0];
			}

			/// <summary>
			/// The chats the server lists for u2, including each chat's participants and last
			/// message.
			/// </summary>
			public JArray Containers() => JArray.Parse(http.GetStringAsync("/api/chat-containers").Result);

			public JArray Messages(string chat) => JArray.Parse(http.GetStringAsync("/api/chat-containers/" + chat + "/messages").Result);
		}
	}
}
