// Stand-in for the Fentadex server: the in-memory state, loaded from seed.json at start, and every operation on it.
using System.Globalization;
using System.Security.Cryptography;
using System.Text.Json;
using System.Text.Json.Nodes;
using System.Text.Json.Serialization;

namespace Fentadex.Server;

public class Store
{
	public static readonly JsonSerializerOptions Json = new() { PropertyNamingPolicy = null, PropertyNameCaseInsensitive = true };
	static readonly MinimumUserInfo Anonymous = new() { Id = "anonymous", FullName = "Anonymous" };

	public readonly object Sync = new();
	public Seed Data;
	readonly Dictionary<string, (string UserId, DateTime Expires)> tokens = new();
	readonly Dictionary<string, (string Code, DateTime Expires)> codes = new();
	readonly Dictionary<(string UserId, string SurveyId), SurveyResponse> responses = new();
	public readonly Dictionary<string, (byte[] Bytes, string ContentType)> Images = new();
	public readonly List<ChannelMessage> ChannelMessages = new();

	public T L<T>(Func<T> f) { lock (Sync) return f(); }

	public static Store Load(string path)
	{
		var options = new JsonSerializerOptions(Json) { ReadCommentHandling = JsonCommentHandling.Skip, AllowTrailingCommas = true };
		options.Converters.Add(new JsonStringEnumConverter());
		var seed = JsonSerializer.Deserialize<Seed>(File.ReadAllText(path), options);
		var now = DateTimeOffset.UtcNow;
		seed.Users.ForEach(u => u.ModifiedOn = now);
		foreach (var p in seed.Posts)
			p.Likes.AddRange(p.LikerIds.Select((id, i) => new LikeState { UserId = id, Timestamp = p.PublishedOn.AddMinutes(i + 1) }));
		return new Store { Data = seed };
	}

	// ---- users, tokens, codes ----

	public User FindUser(string name)
	{
		name = name?.Trim();
		if (string.IsNullOrEmpty(name)) return null;
		var digits = new string(name.Where(char.IsDigit).ToArray());
		return Data.Users.FirstOrDefault(u => string.Equals(u.Email, name, StringComparison.OrdinalIgnoreCase)
			|| (!name.Contains('@') && digits.Length > 0 && u.Phone != null && new string(u.Phone.Where(char.IsDigit).ToArray()) == digits));
	}

	public User UserById(string id) => Data.Users.FirstOrDefault(u => u.Id == id);

	public MinimumUserInfo Info(User u) => u == null ? null : new MinimumUserInfo
	{
		Id = u.Id, FullName = u.FullName, Email = u.Email, PictureUrl = u.PictureUrl, StartedOn = u.StartedOn,
		CompanyName = Data.Company.Name, CompanyId = Data.Company.Id, LockoutEnd = u.LockoutEnd, MustAgreeToTerms = u.MustAgreeToTerms
	};

	public AuthToken Issue(User u)
	{
		var token = new AuthToken(Convert.ToHexString(RandomNumberGenerator.GetBytes(24)).ToLowerInvariant(), DateTime.UtcNow.AddDays(14));
		tokens[token.Token] = (u.Id, token.Expires);
		return token;
	}

	public User FromAuthorization(string header)
	{
		if (header == null || !header.StartsWith("Bearer ", StringComparison.OrdinalIgnoreCase)) return null;
		return tokens.TryGetValue(header.Substring(7).Trim(), out var t) && t.Expires > DateTime.UtcNow ? UserById(t.UserId) : null;
	}

	/// <summary>Makes a new 6-digit code for the user and hands it to the SMS gateway (the console).</summary>
	public string SendCode(User u, TimeSpan validFor, string text)
	{
		var code = RandomNumberGenerator.GetInt32(0, 1000000).ToString("D6", CultureInfo.InvariantCulture);
		codes[u.Id] = (code, DateTime.UtcNow + validFor);
		Console.WriteLine($"SMS to {u.Phone ?? u.Email} ({u.FullName}): {string.Format(text, code, u.Email ?? u.Phone)}");
		return code;
	}

	public bool IsCodeValid(User u, string code) =>
		u != null && codes.TryGetValue(u.Id, out var c) && c.Code == code?.Trim() && c.Expires > DateTime.UtcNow;

	public void ConsumeCode(User u) => codes.Remove(u.Id);

	public Channel[] Channels(User u) => Data.Channels
		.Select(c => c.Replace("{CompanyId}", Data.Company.Id).Replace("{UserId}", u.Id))
		.Concat(u.Channels).Distinct().Select(id => new Channel(id)).ToArray();

	/// <summary>The users changed after the given time, as the app wrote it (current culture); none or unreadable: all.</summary>
	public MinimumUserInfo[] UsersSince(string since)
	{
		var from = ParseLenient(since);
		return Data.Users.Where(u => from == null || u.ModifiedOn > from).Select(Info).ToArray();
	}

	static DateTimeOffset? ParseLenient(string s)
	{
		if (string.IsNullOrWhiteSpace(s)) return null;
		var cultures = new[] { CultureInfo.CurrentCulture, CultureInfo.InvariantCulture }.Concat(CultureInfo.GetCultures(CultureTypes.SpecificCultures));
		foreach (var c in cultures)
			if (DateTimeOffset.TryParse(s, c, DateTimeStyles.AllowWhiteSpaces | DateTimeStyles.AssumeUniversal, out var v)) return v;
		return null;
	}

	// ---- news ----

	bool InFeedOf(PostState p, User u) => // one company: every user reads its feed
		p.NewsFeedId == "news-" + Data.Company.Id || p.NewsFeedId == "news-company-" + Data.Company.Id;

	public PostState FindPost(User u, string key) => Data.Posts.FirstOrDefault(p => p.PostKey == key && InFeedOf(p, u));

	public GetPostsResult GetPosts(User u, GetStreamPostsQuery q)
	{
		var now = DateTimeOffset.UtcNow;
		var older = Data.Posts.Where(p => InFeedOf(p, u) && p.PublishedOn < q.Boundary && p.PublishedOn <= now)
			.OrderByDescending(p => p.PublishedOn).ToList();
		var count = q.Count > 0 ? q.Count : 10;
		var result = new GetPostsResult { NextPostKey = older.Skip(count).FirstOrDefault()?.PostKey };
		result.Posts.AddRange(older.Take(count).Select(p => View(p, u)));
		return result;
	}

	public Post View(PostState p, User viewer)
	{
		var post = new Post
		{
			PostKey = p.PostKey, NewsFeedId = p.NewsFeedId, PostType = p.PostType, TitleWithMarkup = p.TitleWithMarkup,
			ContentWithMarkup = p.ContentWithMarkup, PublishedOn = p.PublishedOn, DoNotSendBefore = p.DoNotSendBefore ?? p.PublishedOn,
			PublishingUser = Info(UserById(p.PublishingUserId)), NumberOfLikes = p.Likes.Count, NumberOfComments = p.Comments.Count,
			ImageFileNames = p.ImageFileNames, Attachments = p.Attachments, Links = p.Links,
			Likes = p.Likes.Select(l => new PostLike { LikerUserId = l.UserId, Timestamp = l.Timestamp, Liker = Info(UserById(l.UserId)) }).ToList(),
			Comments = p.Comments.OrderBy(c => c.Timestamp).Select(c => new PostComment
				{ Id = c.Id, ContentWithMarkup = c.ContentWithMarkup, Timestamp = c.Timestamp, Commenter = Info(UserById(c.UserId)) }).ToList(),
		};
		if (p.QuickPoll != null)
			post.QuickPoll = new QuickPollContext
			{
				Definition = new QuickPollDefinition { QuestionText = p.QuickPoll.QuestionText, Choices = p.QuickPoll.Choices },
				HasUserResponded = p.QuickPoll.Selections.ContainsKey(viewer.Id),
				Results = PollResults(p.QuickPoll),
			};
		return post;
	}

	public static QuickPollResults PollResults(PollState poll) => new()
	{
		CountsByChoiceId = poll.Choices.ToDictionary(c => c.Id, c => poll.Selections.Values.Count(v => v == c.Id))
	};

	public ScheduleTargetablePostResult Schedule(User u, ScheduleTargetablePostCommand cmd)
	{
		var published = cmd.PublishedOn == default ? DateTimeOffset.UtcNow : cmd.PublishedOn;
		var feeds = cmd.TargetedNewsFeedIds.Count > 0 ? cmd.TargetedNewsFeedIds.Distinct().ToList() : new List<string> { "news-" + Data.Company.Id };
		var type = Enum.TryParse<PostType>(cmd.PostType, true, out var t) ? t : cmd.QuickPollDefinition != null ? PostType.QuickPoll : PostType.User;
		var created = feeds.Select(feed => new PostState
		{
			PostKey = Guid.NewGuid().ToString("N"), NewsFeedId = feed, PostType = type, TitleWithMarkup = cmd.TitleWithMarkup,
			ContentWithMarkup = cmd.ContentWithMarkup, PublishedOn = published,
			DoNotSendBefore = cmd.DoNotSendBefore == default ? published : cmd.DoNotSendBefore, PublishingUserId = u.Id,
			ImageFileNames = cmd.ImageFileNames, Attachments = cmd.Attachments, Links = cmd.Links,
			QuickPoll = cmd.QuickPollDefinition == null ? null : new PollState { QuestionText = cmd.QuickPollDefinition.QuestionText, Choices = cmd.QuickPollDefinition.Choices },
		}).ToList();
		Data.Posts.AddRange(created);
		return new ScheduleTargetablePostResult { PostKey = created[0].PostKey, PublishedOn = published, NewsFeedId = created[0].NewsFeedId };
	}

	// ---- surveys ----

	public SurveyWithResponse[] SurveysFor(User u)
	{
		var now = DateTimeOffset.UtcNow;
		return Data.Surveys
			.Where(s => (s.StartedOn ?? s.Timestamp) <= now && s.EndedOn > now && IsTargeted(s, u))
			.Select(s => (s, r: ResponseOf(u, s.Id)))
			.Where(x => x.r.CompletedOn == null)
			.Select(x => new SurveyWithResponse(new Survey(x.s.Definition.ToJsonString(), x.s.Id, Data.Company.Id, x.s.Name, x.s.Timestamp,
				x.s.StartedOn, x.s.EndedOn, x.s.ScheduledTimestamp, x.s.IsAnonymous), x.r))
			.ToArray();
	}

	static bool IsTargeted(SurveyState s, User u) =>
		s.Definition["TargetedUserIds"] is not JsonArray ids || ids.Count == 0 || ids.Any(i => (string)i == u.Id);

	SurveyResponse ResponseOf(User u, string surveyId)
	{
		if (!responses.TryGetValue((u.Id, surveyId), out var r))
			responses[(u.Id, surveyId)] = r = new SurveyResponse { Id = Guid.NewGuid().ToString(), SurveyId = surveyId, UserId = u.Id };
		return r;
	}

	public bool SaveResponse(User u, SurveyResponse r)
	{
		if (r?.SurveyId == null || Data.Surveys.All(s => s.Id != r.SurveyId)) return false;
		r.UserId = u.Id;
		r.Id ??= ResponseOf(u, r.SurveyId).Id;
		responses[(u.Id, r.SurveyId)] = r;
		return true;
	}

	// ---- chat ----

	public ContainerState Container(string id) => Data.ChatContainers.FirstOrDefault(c => c.Id == id);

	static bool Hidden(ContainerState c, string userId, User viewer) =>
		c.Type == ChatContainerType.Anonymous && userId == c.OwnerId && viewer.Id != c.OwnerId;

	MinimumUserInfo Shown(ContainerState c, string userId, User viewer) => Hidden(c, userId, viewer) ? Anonymous : Info(UserById(userId));

	public ChatMessageWithUser View(ContainerState c, MessageState m, User viewer) => new(
		new ChatMessage(m.Id, c.Id, Hidden(c, m.UserId, viewer) ? Anonymous.Id : m.UserId, m.Content, m.Timestamp, JsonSerializer.Serialize(m.ReadBy)),
		Shown(c, m.UserId, viewer));

	public ChatContainerContext[] ContainersFor(User u) => Data.ChatContainers
		.Where(c => c.ParticipantIds.Contains(u.Id))
		.Select(c => (c, last: c.Messages.OrderBy(m => m.Timestamp).LastOrDefault()))
		.OrderByDescending(x => x.last?.Timestamp ?? x.c.Timestamp)
		.Select(x => new ChatContainerContext(
			new ChatContainer(x.c.Id, x.c.Type, x.c.Timestamp, x.last?.Id, Hidden(x.c, x.c.OwnerId, u) ? Anonymous.Id : x.c.OwnerId, x.c.ChannelId),
			x.last == null ? null : View(x.c, x.last, u),
			x.c.ParticipantIds.Select(id => Shown(x.c, id, u)).Where(i => i != null).ToArray()))
		.ToArray();

	/// <summary>Applies a chat event sent through the hub; returns the participants of the container it concerns, if known.</summary>
	public List<string> Apply(ChannelMessage m, User sender) => ApplyTo(m, sender)?.ParticipantIds.ToList();

	ContainerState ApplyTo(ChannelMessage m, User sender)
	{
		T Payload<T>() => JsonSerializer.Deserialize<T>(m.Content ?? "null", Json);
		switch (m.Discriminator)
		{
			case "chat-container-created":
			{
				var e = Payload<ChatContainerCreated>();
				if (e?.Id == null) return null;
				var c = Container(e.Id);
				if (c != null) return c;
				c = new ContainerState
				{
					Id = e.Id, Type = ChatContainerType.InterUser, OwnerId = e.UserId ?? sender.Id, ChannelId = e.ChannelId ?? m.ChannelId,
					Timestamp = e.Timestamp == default ? DateTimeOffset.UtcNow : e.Timestamp,
				};
				c.ParticipantIds.AddRange((e.ParticipatingUserIds ?? []).Append(c.OwnerId).Where(id => UserById(id) != null).Distinct());
				Data.ChatContainers.Add(c);
				return c;
			}
			case "chat-message-sent":
			{
				var e = Payload<ChatMessageSent>();
				var c = Container(e?.ContainerId);
				if (c != null && c.Messages.All(x => x.Id != e.Id))
				{
					var ts = e.Timestamp == default ? DateTimeOffset.UtcNow : e.Timestamp;
					var userId = e.UserId ?? sender.Id;
					c.Messages.Add(new MessageState { Id = e.Id, UserId = userId, Content = e.Content, Timestamp = ts, ReadBy = { [userId] = ts } });
				}
				return c;
			}
			case "chat-participant-added":
			{
				var e = Payload<ChatParticipantAdded>();
				var c = Container(e?.ContainerId);
				if (c != null && UserById(e.UserId) != null && !c.ParticipantIds.Contains(e.UserId)) c.ParticipantIds.Add(e.UserId);
				return c;
			}
			case "chat-message-read":
			{
				var e = Payload<IdOnly>();
				var c = Data.ChatContainers.FirstOrDefault(x => x.Messages.Any(y => y.Id == e?.Id));
				if (c != null) c.Messages.First(y => y.Id == e.Id).ReadBy[sender.Id] = DateTimeOffset.UtcNow;
				return c;
			}
			case "chat-container-deleted":
			{
				var c = Container(Payload<IdOnly>()?.Id);
				if (c == null) return null;
				var relayTo = new ContainerState { ParticipantIds = c.ParticipantIds.ToList() };
				c.ParticipantIds.Remove(sender.Id);
				if (c.ParticipantIds.Count == 0) Data.ChatContainers.Remove(c);
				return relayTo;
			}
		}
		return null;
	}

	/// <summary>A suggestion-box message: a new container for the company's suggestion-box users, with its first message.</summary>
	public (ContainerState Container, MessageState Message) Suggest(User u, string message, bool anonymous)
	{
		var now = DateTimeOffset.UtcNow;
		var c = new ContainerState
		{
			Id = Guid.NewGuid().ToString(), Type = anonymous ? ChatContainerType.Anonymous : ChatContainerType.Suggestion,
			OwnerId = u.Id, ChannelId = "chat-" + u.Id, Timestamp = now,
		};
		c.ParticipantIds.AddRange(Data.SuggestionBoxUserIds.Prepend(u.Id).Distinct());
		var m = new MessageState { Id = Guid.NewGuid().ToString(), UserId = u.Id, Content = message, Timestamp = now, ReadBy = { [u.Id] = now } };
		c.Messages.Add(m);
		Data.ChatContainers.Add(c);
		return (c, m);
	}
}
