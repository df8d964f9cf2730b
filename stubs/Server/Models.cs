// Stand-in for the Fentadex server: the wire types it exchanges with the app (JSON uses these property
// names; the news types carry the protobuf tags of the app's Model/News) and the state it keeps, as read from seed.json.
using System.Text.Json.Nodes;
using ProtoBuf;

namespace Fentadex.Server;

// ---- state (seed.json has the same shape) ----

public class Seed
{
	public Company Company { get; set; }
	public AppVersion LatestVersion { get; set; }
	public List<string> SuggestionBoxUserIds { get; set; } = new();
	/// <summary>Channel ids every user has; {CompanyId} and {UserId} are filled in.</summary>
	public List<string> Channels { get; set; } = new();
	public List<User> Users { get; set; } = new();
	public List<PostState> Posts { get; set; } = new();
	public List<SurveyState> Surveys { get; set; } = new();
	public List<ContainerState> ChatContainers { get; set; } = new();
}

public class Company { public string Id { get; set; } public string Name { get; set; } }

public class AppVersion
{
	public string Id { get; set; }
	public int Major { get; set; }
	public int Minor { get; set; }
	public int Build { get; set; }
	public bool IsRequired { get; set; }
}

public class User
{
	public string Id { get; set; }
	public string FullName { get; set; }
	public string Email { get; set; }
	public string Phone { get; set; }
	public string Password { get; set; }
	public string PictureUrl { get; set; }
	public DateTimeOffset? StartedOn { get; set; }
	public DateTimeOffset? LockoutEnd { get; set; }
	public bool MustAgreeToTerms { get; set; }
	public bool Activated { get; set; } = true;
	public DateTimeOffset ModifiedOn { get; set; }
	public List<Device> Devices { get; set; } = new();
	public List<string> Channels { get; set; } = new();
}

public class Device { public string Platform { get; set; } public string DeviceToken { get; set; } public string Session { get; set; } }

public class PostState
{
	public string PostKey { get; set; }
	public string NewsFeedId { get; set; }
	public PostType PostType { get; set; }
	public string TitleWithMarkup { get; set; }
	public string ContentWithMarkup { get; set; }
	public DateTimeOffset PublishedOn { get; set; }
	public DateTimeOffset? DoNotSendBefore { get; set; }
	public string PublishingUserId { get; set; }
	public List<string> ImageFileNames { get; set; } = new();
	public List<PostAttachment> Attachments { get; set; } = new();
	public List<PostLink> Links { get; set; } = new();
	/// <summary>Seed shorthand: each id likes the post a minute apart after it was published.</summary>
	public List<string> LikerIds { get; set; } = new();
	public List<LikeState> Likes { get; set; } = new();
	public List<CommentState> Comments { get; set; } = new();
	public PollState QuickPoll { get; set; }
}

public class LikeState { public string UserId { get; set; } public DateTimeOffset Timestamp { get; set; } }

public class CommentState
{
	public string Id { get; set; }
	public string UserId { get; set; }
	public string ContentWithMarkup { get; set; }
	public DateTimeOffset Timestamp { get; set; }
}

public class PollState
{
	public string QuestionText { get; set; }
	public List<QuickPollChoice> Choices { get; set; } = new();
	/// <summary>User id -> chosen choice id.</summary>
	public Dictionary<string, string> Selections { get; set; } = new();
}

public class SurveyState
{
	public string Id { get; set; }
	public string Name { get; set; }
	public DateTimeOffset Timestamp { get; set; }
	public DateTimeOffset? StartedOn { get; set; }
	public DateTimeOffset EndedOn { get; set; }
	public DateTimeOffset? ScheduledTimestamp { get; set; }
	public bool IsAnonymous { get; set; }
	/// <summary>The SurveyDefinition: {TargetedUserIds, Questions: [{Id, Type, Text, SortOrder, Choices: [{Id, Text, SortOrder}]}]}.</summary>
	public JsonObject Definition { get; set; }
}

public class ContainerState
{
	public string Id { get; set; }
	public ChatContainerType Type { get; set; }
	public string OwnerId { get; set; }
	public string ChannelId { get; set; }
	public DateTimeOffset Timestamp { get; set; }
	public List<string> ParticipantIds { get; set; } = new();
	public List<MessageState> Messages { get; set; } = new();
}

public class MessageState
{
	public string Id { get; set; }
	public string UserId { get; set; }
	public string Content { get; set; }
	public DateTimeOffset Timestamp { get; set; }
	public Dictionary<string, DateTimeOffset> ReadBy { get; set; } = new();
}

public enum ChatContainerType { InterUser, Suggestion, Anonymous }

public enum PostType { User = 0, NewsFlash = 1, QuickPoll = 2 }

// ---- JSON wire types (/api) ----

public record AuthToken(string Token, DateTime Expires);
public record StartupData(Channel[] Channels, MinimumUserInfo[] Users, MinimumUserInfo Profile);
public record Channel(string Id);
public record ChatContainer(string Id, ChatContainerType Type, DateTimeOffset Timestamp, string LastMessageId, string OwnerId, string ChannelId);
public record ChatMessage(string Id, string ChatContainerId, string UserId, string Content, DateTimeOffset Timestamp, string ReadTimestamps);
public record ChatMessageWithUser(ChatMessage Message, MinimumUserInfo User);
public record ChatContainerContext(ChatContainer Container, ChatMessageWithUser LastMessage, MinimumUserInfo[] ParticipatingUsers);
public record Survey(string Definition, string Id, string CompanyId, string Name, DateTimeOffset Timestamp, DateTimeOffset? StartedOn,
	DateTimeOffset EndedOn, DateTimeOffset? ScheduledTimestamp, bool IsAnonymous);
public record SurveyWithResponse(Survey Survey, SurveyResponse Response);
public record AgreeToTerms(string UserId);

public class SurveyResponse
{
	public string Id { get; set; }
	public string SurveyId { get; set; }
	public string UserId { get; set; }
	public string Responses { get; set; } = "[]";
	public DateTimeOffset? StartedOn { get; set; }
	public DateTimeOffset? CompletedOn { get; set; }
}

/// <summary>JSON: every member; protobuf: tags 1-6 as WIRE.md sets for the app's MinimumUserInfo/MinimumUserData.</summary>
[ProtoContract]
public class MinimumUserInfo
{
	[ProtoMember(1)] public string Id { get; set; }
	[ProtoMember(2)] public string FullName { get; set; }
	[ProtoMember(3)] public string Email { get; set; }
	[ProtoMember(4)] public string PictureUrl { get; set; }
	public DateTimeOffset? StartedOn { get; set; }
	[ProtoMember(5)] public string CompanyName { get; set; }
	[ProtoMember(6)] public string CompanyId { get; set; }
	public DateTimeOffset? LockoutEnd { get; set; }
	public bool MustAgreeToTerms { get; set; }
}

// ---- SignalR payloads ----

public class ChannelMessage
{
	public string Id { get; set; }
	public string CorrelationId { get; set; }
	public string Discriminator { get; set; }
	public string Content { get; set; }
	public DateTimeOffset Timestamp { get; set; }
	public string ChannelId { get; set; }
	public string UserId { get; set; }
}

public class SubscribeToChannelsRequest { public string[] ChannelIds { get; set; } }
public class ChatContainerCreated { public string Id { get; set; } public string UserId { get; set; } public string[] ParticipatingUserIds { get; set; } public DateTimeOffset Timestamp { get; set; } public string ChannelId { get; set; } }
public class ChatMessageSent { public string Id { get; set; } public string ContainerId { get; set; } public string Content { get; set; } public DateTimeOffset Timestamp { get; set; } public string UserId { get; set; } }
public class ChatParticipantAdded { public string ContainerId { get; set; } public string UserId { get; set; } public DateTimeOffset Timestamp { get; set; } }
public class IdOnly { public string Id { get; set; } }

// ---- protobuf wire types (news/...), tags as in the app's Model/News ----

/// <summary>DateTimeOffset on the wire: {1 UtcTicks, 2 OffsetMinutes} (WIRE.md).</summary>
[ProtoContract]
public class DateTimeOffsetSurrogate
{
	[ProtoMember(1)] public long UtcTicks { get; set; }
	[ProtoMember(2)] public int OffsetMinutes { get; set; }

	public static implicit operator DateTimeOffsetSurrogate(DateTimeOffset v) =>
		new() { UtcTicks = v.UtcTicks, OffsetMinutes = (int)v.Offset.TotalMinutes };

	public static implicit operator DateTimeOffset(DateTimeOffsetSurrogate s) => s == null ? default :
		new DateTimeOffset(s.UtcTicks + s.OffsetMinutes * TimeSpan.TicksPerMinute, TimeSpan.FromMinutes(s.OffsetMinutes));
}

[ProtoContract]
public class Post
{
	[ProtoMember(1)] public string PostKey { get; set; }
	[ProtoMember(2)] public string NewsFeedId { get; set; }
	[ProtoMember(3)] public PostType PostType { get; set; }
	[ProtoMember(4)] public string TitleWithMarkup { get; set; }
	[ProtoMember(5)] public string ContentWithMarkup { get; set; }
	[ProtoMember(6)] public DateTimeOffset PublishedOn { get; set; }
	[ProtoMember(7)] public DateTimeOffset DoNotSendBefore { get; set; }
	[ProtoMember(8)] public MinimumUserInfo PublishingUser { get; set; }
	[ProtoMember(9)] public int NumberOfLikes { get; set; }
	[ProtoMember(10)] public int NumberOfComments { get; set; }
	[ProtoMember(11)] public List<string> ImageFileNames { get; set; } = new();
	[ProtoMember(12)] public List<PostLike> Likes { get; set; } = new();
	[ProtoMember(13)] public List<PostComment> Comments { get; set; } = new();
	[ProtoMember(14)] public List<PostAttachment> Attachments { get; set; } = new();
	[ProtoMember(15)] public List<PostLink> Links { get; set; } = new();
	[ProtoMember(16)] public QuickPollContext QuickPoll { get; set; }
}

[ProtoContract]
public class PostLike
{
	[ProtoMember(1)] public string LikerUserId { get; set; }
	[ProtoMember(2)] public DateTimeOffset Timestamp { get; set; }
	[ProtoMember(3)] public MinimumUserInfo Liker { get; set; }
}

[ProtoContract]
public class PostComment
{
	[ProtoMember(1)] public string Id { get; set; }
	[ProtoMember(2)] public string ContentWithMarkup { get; set; }
	[ProtoMember(3)] public DateTimeOffset Timestamp { get; set; }
	[ProtoMember(4)] public MinimumUserInfo Commenter { get; set; }
}

[ProtoContract]
public class PostAttachment
{
	[ProtoMember(1)] public string BlobUrl { get; set; }
	[ProtoMember(2)] public string OriginalFileName { get; set; }
	[ProtoMember(3)] public string FontAwesomeText { get; set; }
	[ProtoMember(4)] public string FontAwesomeColor { get; set; }
}

[ProtoContract]
public class PostLink
{
	[ProtoMember(1)] public string Url { get; set; }
	[ProtoMember(2)] public string ImageUrl { get; set; }
	[ProtoMember(3)] public string Title { get; set; }
	[ProtoMember(4)] public string Description { get; set; }
}

[ProtoContract]
public class QuickPollContext
{
	[ProtoMember(1)] public QuickPollDefinition Definition { get; set; }
	[ProtoMember(2)] public bool HasUserResponded { get; set; }
	[ProtoMember(3)] public QuickPollResults Results { get; set; }
}

[ProtoContract]
public class QuickPollDefinition
{
	[ProtoMember(1)] public string QuestionText { get; set; }
	[ProtoMember(2)] public List<QuickPollChoice> Choices { get; set; } = new();
}

[ProtoContract]
public class QuickPollChoice
{
	[ProtoMember(1)] public string Id { get; set; }
	[ProtoMember(2)] public string Text { get; set; }
}

[ProtoContract]
public class QuickPollResults
{
	[ProtoMember(1)] public Dictionary<string, int> CountsByChoiceId { get; set; } = new();
}

[ProtoContract]
public class GetStreamPostsQuery
{
	[ProtoMember(1)] public DateTimeOffset Boundary { get; set; }
	[ProtoMember(2)] public int Count { get; set; }
	[ProtoMember(3)] public string RequestingUserId { get; set; }
}

[ProtoContract]
public class GetPostsResult
{
	[ProtoMember(1)] public List<Post> Posts { get; set; } = new();
	[ProtoMember(2)] public string NextPostKey { get; set; }
}

[ProtoContract]
public class AddLikeCommand
{
	[ProtoMember(1)] public string LikerUserId { get; set; }
	[ProtoMember(2)] public string PostKey { get; set; }
	[ProtoMember(3)] public string NewsFeedId { get; set; }
	[ProtoMember(4)] public DateTimeOffset Timestamp { get; set; }
	[ProtoMember(5)] public string CorrelationId { get; set; }
	[ProtoMember(6)] public string RequestingUserId { get; set; }
}

[ProtoContract]
public class RemoveLikeCommand
{
	[ProtoMember(1)] public string LikerUserId { get; set; }
	[ProtoMember(2)] public string PostKey { get; set; }
	[ProtoMember(3)] public string NewsFeedId { get; set; }
	[ProtoMember(4)] public string CorrelationId { get; set; }
	[ProtoMember(5)] public string RequestingUserId { get; set; }
}

[ProtoContract]
public class AddCommentCommand
{
	[ProtoMember(1)] public string CommenterUserId { get; set; }
	[ProtoMember(2)] public string CommentId { get; set; }
	[ProtoMember(3)] public string PostKey { get; set; }
	[ProtoMember(4)] public string NewsFeedId { get; set; }
	[ProtoMember(5)] public string ContentWithMarkup { get; set; }
	[ProtoMember(6)] public DateTimeOffset Timestamp { get; set; }
	[ProtoMember(7)] public string CorrelationId { get; set; }
	[ProtoMember(8)] public string RequestingUserId { get; set; }
}

[ProtoContract]
public class ScheduleTargetablePostCommand
{
	[ProtoMember(1)] public string CorrelationId { get; set; }
	[ProtoMember(2)] public string RequestingUserId { get; set; }
	[ProtoMember(3)] public string TitleWithMarkup { get; set; }
	[ProtoMember(4)] public string ContentWithMarkup { get; set; }
	[ProtoMember(5)] public DateTimeOffset PublishedOn { get; set; }
	[ProtoMember(6)] public List<string> TargetedNewsFeedIds { get; set; } = new();
	[ProtoMember(7)] public DateTimeOffset DoNotSendBefore { get; set; }
	[ProtoMember(8)] public string PostType { get; set; }
	[ProtoMember(9)] public List<string> ImageFileNames { get; set; } = new();
	[ProtoMember(10)] public List<PostAttachment> Attachments { get; set; } = new();
	[ProtoMember(11)] public List<PostLink> Links { get; set; } = new();
	[ProtoMember(12)] public bool SendPushNotification { get; set; }
	[ProtoMember(13)] public QuickPollDefinition QuickPollDefinition { get; set; }
	[ProtoMember(14)] public string LegacyId { get; set; }
}

[ProtoContract]
public class ScheduleTargetablePostResult
{
	[ProtoMember(1)] public string PostKey { get; set; }
	[ProtoMember(2)] public DateTimeOffset PublishedOn { get; set; }
	[ProtoMember(3)] public string NewsFeedId { get; set; }
}

[ProtoContract]
public class AddQuickPollSelectionCommand
{
	[ProtoMember(1)] public string NewsFeedId { get; set; }
	[ProtoMember(2)] public string PostKey { get; set; }
	[ProtoMember(3)] public string ChoiceId { get; set; }
	[ProtoMember(4)] public string CorrelationId { get; set; }
	[ProtoMember(5)] public string RequestingUserId { get; set; }
}

[ProtoContract]
public class AddQuickPollSelectionResult
{
	[ProtoMember(1)] public QuickPollResults Results { get; set; }
}
