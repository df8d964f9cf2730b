// Stand-in for the Fentadex server: the ASP.NET SignalR 2 wire protocol at /signalr for the hub "ChannelsHub"
// (negotiate, connect, reconnect, poll, start, send, abort, ping; transports serverSentEvents and longPolling),
// so the app's unchanged Microsoft.AspNet.SignalR.Client 2.4.2 connects to it.
using System.Collections.Concurrent;
using System.Text.Json;
using System.Text.Json.Nodes;
using Microsoft.AspNetCore.Http.Features;
using Microsoft.AspNetCore.WebUtilities;

namespace Fentadex.Server;

public class ChannelsHub(Store st)
{
	const string HubName = "ChannelsHub";
	static readonly TimeSpan KeepAlive = TimeSpan.FromSeconds(10), PollTimeout = TimeSpan.FromSeconds(30);

	class Connection
	{
		public string Id, Token, UserId;
		public readonly HashSet<string> Channels = new(StringComparer.OrdinalIgnoreCase);
		public readonly List<(long Id, string Json)> Backlog = new();
		/// <summary>
		/// The C value sent to clients is this plain per-connection counter, which the client
		/// echoes back as messageId; SignalR itself sends an opaque string of per-topic cursors.
		/// </summary>
		public long Cursor;
		public TaskCompletionSource Signal = new(TaskCreationOptions.RunContinuationsAsynchronously);
		public bool Aborted;
		public DateTime LastSeen = DateTime.UtcNow;

		public void Enqueue(string json)
		{
			lock (this)
			{
				Backlog.Add((++Cursor, json));
				if (Backlog.Count > 200) Backlog.RemoveAt(0);
				Wake();
			}
		}

		public void Wake()
		{
			var s = Signal;
			Signal = new(TaskCreationOptions.RunContinuationsAsynchronously);
			s.TrySetResult();
		}

		/// <summary>The messages after the given cursor, as one persistent-connection response {C, M}, and a task to wait on.</summary>
		public (string Frame, Task Wait) Take(ref long after, bool init)
		{
			lock (this)
			{
				LastSeen = DateTime.UtcNow;
				var from = after;
				var items = Backlog.Where(b => b.Id > from).ToList();
				after = Math.Max(after, Cursor);
				var frame = items.Count == 0 && !init ? null
					: $"{{\"C\":\"{after}\",{(init ? "\"S\":1," : "")}\"M\":[{string.Join(",", items.Select(i => i.Json))}]}}";
				return (frame, Signal.Task);
			}
		}
	}

	readonly ConcurrentDictionary<string, Connection> connections = new();

	public void Map(WebApplication app)
	{
		string[] verbs = ["GET", "POST"];
		var g = app.MapGroup("/signalr");
		g.MapMethods("/negotiate", verbs, Negotiate);
		g.MapMethods("/connect", verbs, (HttpContext c) => Transport(c, true));
		g.MapMethods("/reconnect", verbs, (HttpContext c) => Transport(c, false));
		g.MapMethods("/poll", verbs, (HttpContext c) => Transport(c, false));
		g.MapMethods("/start", verbs, (HttpContext c) => Find(c) == null ? Results.BadRequest() : Results.Json(new { Response = "started" }));
		g.MapMethods("/ping", verbs, () => Results.Json(new { Response = "pong" }));
		g.MapMethods("/send", verbs, (Delegate)Send);
		g.MapMethods("/abort", verbs, (HttpContext c) =>
		{
			var conn = Find(c);
			if (conn != null && connections.TryRemove(conn.Token, out _)) lock (conn) { conn.Aborted = true; conn.Wake(); }
			return Results.Ok();
		});
	}

	static User Caller(HttpContext c) => (User)c.Items["user"];

	Connection Find(HttpContext c) =>
		connections.TryGetValue(c.Request.Query["connectionToken"].ToString(), out var conn) && conn.UserId == Caller(c).Id ? conn : null;

	IResult Negotiate(HttpContext c)
	{
		// Idle connections are dropped only here, five minutes after their last connect or poll,
		// and no disconnect event is raised, whereas SignalR ends a connection once the announced
		// DisconnectTimeout has passed with no transport open.
		foreach (var stale in connections.Values.Where(x => x.LastSeen < DateTime.UtcNow.AddMinutes(-5)).ToList())
			connections.TryRemove(stale.Token, out _);
		var conn = new Connection { Id = Guid.NewGuid().ToString(), Token = Guid.NewGuid().ToString("N"), UserId = Caller(c).Id };
		connections[conn.Token] = conn;
		return Results.Json(new
		{
			Url = "/signalr", ConnectionToken = conn.Token, ConnectionId = conn.Id, KeepAliveTimeout = 20.0, DisconnectTimeout = 30.0,
			ConnectionTimeout = 110.0, TryWebSockets = false, ProtocolVersion = "1.5", TransportConnectTimeout = 5.0, LongPollDelay = 0.0,
		}, Store.Json);
	}

	async Task Transport(HttpContext c, bool connect)
	{
		var conn = Find(c);
		if (conn == null) { c.Response.StatusCode = 400; return; }
		long.TryParse(c.Request.Query["messageId"], out var after);
		var ct = c.RequestAborted;
		// Only serverSentEvents gets its own loop; any other transport, webSockets and
		// foreverFrame included, falls through to long polling, whereas SignalR serves each of
		// those transports itself.
		if (c.Request.Query["transport"] == "serverSentEvents")
		{
			c.Features.Get<IHttpResponseBodyFeature>()?.DisableBuffering();
			c.Response.ContentType = "text/event-stream";
			c.Response.Headers.CacheControl = "no-cache";
			async Task Write(string data) { await c.Response.WriteAsync($"data: {data}\n\n", ct); await c.Response.Body.FlushAsync(ct); }
			try
			{
				await Write("initialized");
				var init = connect;
				while (!conn.Aborted && !ct.IsCancellationRequested)
				{
					var (frame, wait) = conn.Take(ref after, init);
					init = false;
					if (frame != null) { await Write(frame); continue; }
					if (await Task.WhenAny(wait, Task.Delay(KeepAlive, ct)) != wait) await Write("{}");
				}
			}
			catch (OperationCanceledException) { }
			return;
		}
		// longPolling: connect answers at once with the init message; poll and reconnect wait for messages.
		var deadline = Task.Delay(PollTimeout, ct);
		while (true)
		{
			var (frame, wait) = conn.Take(ref after, connect);
			if (frame != null || conn.Aborted || await Task.WhenAny(wait, deadline) == deadline)
			{
				c.Response.ContentType = "application/json; charset=UTF-8";
				await c.Response.WriteAsync(frame ?? $"{{\"C\":\"{after}\",\"M\":[]}}", CancellationToken.None);
				return;
			}
		}
	}

	async Task<IResult> Send(HttpContext c)
	{
		var conn = Find(c);
		if (conn == null) return Results.BadRequest();
		// The client posts "data=<invocation>" form-encoded, without a Content-Type.
		var form = QueryHelpers.ParseQuery(await new StreamReader(c.Request.Body).ReadToEndAsync());
		var call = JsonNode.Parse(form["data"].ToString());
		var id = call["I"]?.ToString();
		var args = call["A"] as JsonArray;
		T Arg<T>() => args is { Count: > 0 } ? args[0].Deserialize<T>(Store.Json) : default;
		try
		{
			switch (call["M"]?.ToString())
			{
				case "Subscribe":
					var ids = Arg<SubscribeToChannelsRequest>()?.ChannelIds ?? [];
					lock (conn) conn.Channels.UnionWith(ids.Where(x => x != null));
					break;
				case "AddMessage":
					AddMessage(Arg<ChannelMessage>(), Caller(c));
					break;
				default:
					return Results.Json(new { I = id, E = $"'{call["M"]}' method could not be resolved." });
			}
		}
		catch (Exception ex) when (ex is JsonException or InvalidOperationException)
		{
			return Results.Json(new { I = id, E = ex.Message });
		}
		return Results.Json(new { I = id });
	}

	void AddMessage(ChannelMessage m, User sender)
	{
		if (m == null) throw new InvalidOperationException("No message.");
		m.UserId = sender.Id;
		m.Id ??= Guid.NewGuid().ToString();
		if (m.Timestamp == default) m.Timestamp = DateTimeOffset.UtcNow;
		var participants = st.L(() => { st.ChannelMessages.Add(m); return st.Apply(m, sender); });
		Publish(m, participants);
	}

	/// <summary>Sends OnChannelMessage to every connection subscribed to the message's channel and, for a chat event, to
	/// the chat-{userId} channels of the container's participants.</summary>
	public void Publish(ChannelMessage m, IEnumerable<string> participants = null)
	{
		var chats = (participants ?? []).Select(p => "chat-" + p).ToList();
		var json = JsonSerializer.Serialize(new { H = HubName, M = "OnChannelMessage", A = new[] { m } }, Store.Json);
		foreach (var conn in connections.Values)
		{
			bool hit;
			lock (conn) hit = conn.Channels.Contains(m.ChannelId ?? "") || chats.Any(conn.Channels.Contains);
			if (hit) conn.Enqueue(json);
		}
	}
}
