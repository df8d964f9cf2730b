// Stand-in for the Fentadex server: the app's /api calls (JSON), its news/... calls (protobuf-net bodies), media and
// photo uploads, and the SignalR 2 hub at /signalr, all computed from in-memory state loaded from seed.json.
// Run: dotnet run --project stubs/Server -- --urls http://127.0.0.1:5080
using System.IO.Compression;
using System.Text.Json;
using Fentadex.Server;
using ProtoBuf;
using ProtoBuf.Meta;

var builder = WebApplication.CreateBuilder(args);
if (builder.Configuration["urls"] == null) builder.WebHost.UseUrls("http://127.0.0.1:5080");
builder.Logging.SetMinimumLevel(LogLevel.Warning).AddFilter("Microsoft.Hosting.Lifetime", LogLevel.Information);
builder.Services.ConfigureHttpJsonOptions(o => { o.SerializerOptions.PropertyNamingPolicy = null; o.SerializerOptions.PropertyNameCaseInsensitive = true; });
RuntimeTypeModel.Default.Add(typeof(DateTimeOffset), false).SetSurrogate(typeof(DateTimeOffsetSurrogate));

var st = Store.Load(Path.Combine(AppContext.BaseDirectory, "seed.json"));
var hub = new ChannelsHub(st);
var app = builder.Build();

// The SMS gateway stand-in sends each seeded user who is not yet activated an activation link.
foreach (var u in st.Data.Users.Where(u => !u.Activated))
	st.SendCode(u, TimeSpan.FromDays(7), "activate Fentadex at fentadex://activate?userName={1}&code={0}");

// Every call needs a valid bearer token except these, and stored images (served like a CDN).
var open = new HashSet<string>(StringComparer.OrdinalIgnoreCase)
{
	"/api/auth/latest-version", "/api/auth/sign-in", "/api/auth/send-reset-password-code",
	"/api/auth/verify-reset-password-code", "/api/auth/complete-sms-activation-flow", "/api/auth/find-account",
};
app.Use(async (c, next) =>
{
	var path = c.Request.Path.Value?.TrimEnd('/') ?? "";
	if (!open.Contains(path) && !(HttpMethods.IsGet(c.Request.Method) && (path.StartsWith("/photos/") || path.StartsWith("/media/"))))
	{
		var user = st.L(() => st.FromAuthorization(c.Request.Headers.Authorization));
		if (user == null) { c.Response.StatusCode = 401; return; }
		c.Items["user"] = user;
	}
	await next();
});

static User Me(HttpContext c) => (User)c.Items["user"];
static string F(HttpContext c, string key) => c.Request.Form[key].ToString();

// ---- auth ----
var auth = app.MapGroup("/api/auth");
auth.MapGet("/latest-version", () => st.Data.LatestVersion);
// Publishing a release: the version the app's start-up check then compares itself with.
auth.MapPut("/latest-version", (AppVersion v) => st.L(() => st.Data.LatestVersion = v));
auth.MapPost("/sign-in", (HttpContext c) => st.L(() =>
{
	var u = st.FindUser(F(c, "UserName"));
	return u != null && u.Activated && u.Password != null && u.Password == F(c, "Password") ? Results.Ok(st.Issue(u)) : Results.BadRequest();
}));
auth.MapPost("/send-reset-password-code", (HttpContext c) => st.L(() =>
{
	var u = st.FindUser(F(c, "UserName"));
	if (u == null) return Results.NotFound();
	st.SendCode(u, TimeSpan.FromHours(1), "code {0}");
	return Results.Ok();
}));
auth.MapPost("/verify-reset-password-code", (HttpContext c) => st.L(() =>
	Results.Ok(new { IsValid = st.IsCodeValid(st.FindUser(F(c, "UserName")), F(c, "Code")) })));
auth.MapPost("/complete-sms-activation-flow", (HttpContext c) => st.L(() =>
{
	var u = st.FindUser(F(c, "UserName"));
	var password = F(c, "Password");
	var ok = st.IsCodeValid(u, F(c, "Code")) && password.Length > 0 && password == F(c, "ConfirmPassword");
	if (ok)
	{
		st.ConsumeCode(u);
		u.Password = password;
		u.Activated = true;
		u.ModifiedOn = DateTimeOffset.UtcNow;
	}
	return Results.Ok(new { Succeeded = ok });
}));
auth.MapGet("/find-account", (string userName) => st.L(() =>
	st.FindUser(userName) is { } u ? Results.Ok(st.Info(u)) : Results.NotFound()));
auth.MapPost("/register-device", (HttpContext c) => st.L(() =>
{
	var u = Me(c);
	u.Devices.RemoveAll(d => d.DeviceToken == F(c, "DeviceToken"));
	u.Devices.Add(new Device { Platform = F(c, "Platform"), DeviceToken = F(c, "DeviceToken"), Session = c.Request.Headers.Authorization });
	Console.WriteLine($"Push: registered {F(c, "Platform")} device {F(c, "DeviceToken")} of {u.FullName}");
	return Results.Ok();
}));
// The app signs out with the token "Ignored": the device its session registered is the one that goes.
auth.MapPost("/unregister-device", (HttpContext c) => st.L(() =>
{
	foreach (var d in Me(c).Devices.Where(d => d.DeviceToken == F(c, "DeviceToken") || d.Session == c.Request.Headers.Authorization).ToList())
	{
		Me(c).Devices.Remove(d);
		Console.WriteLine($"Push: unregistered {d.Platform} device {d.DeviceToken} of {Me(c).FullName}");
	}
	return Results.Ok();
}));
auth.MapPost("/upload-profile-photo", async (HttpContext c) =>
{
	var file = (await c.Request.ReadFormAsync()).Files.FirstOrDefault();
	if (file == null) return Results.BadRequest();
	var image = new MemoryStream();
	using (var gzip = new GZipStream(file.OpenReadStream(), CompressionMode.Decompress)) await gzip.CopyToAsync(image);
	var name = Path.GetFileNameWithoutExtension(file.FileName);
	var url = $"{c.Request.Scheme}://{c.Request.Host}/photos/{Keep(image.ToArray(), name)}";
	return st.L(() =>
	{
		Me(c).PictureUrl = url;
		Me(c).ModifiedOn = DateTimeOffset.UtcNow;
		return Results.Ok(new { PhotoUrl = url });
	});
});

// ---- users, start-up, channels ----
app.MapGet("/api/mobile/start-up", (HttpContext c, string lastUserSyncTimestamp) => st.L(() =>
	new StartupData(st.Channels(Me(c)), st.UsersSince(lastUserSyncTimestamp), st.Info(Me(c)))));
app.MapGet("/api/users", (string since) => st.L(() => st.UsersSince(since)));
app.MapGet("/api/users/profile", (HttpContext c, string userId) => st.L(() =>
	st.Info(string.IsNullOrEmpty(userId) ? Me(c) : st.UserById(userId)) is { } u ? Results.Ok(u) : Results.NotFound()));
app.MapPut("/api/users/agree-to-terms-of-service", (HttpContext c, AgreeToTerms body) => st.L(() =>
{
	if (body?.UserId != null && body.UserId != Me(c).Id) return Results.StatusCode(403);
	Me(c).MustAgreeToTerms = false;
	Me(c).ModifiedOn = DateTimeOffset.UtcNow;
	return Results.Ok();
}));
app.MapGet("/api/channels", (HttpContext c) => st.L(() => st.Channels(Me(c))));
app.MapPost("/api/channels", (HttpContext c) => st.L(() =>
{
	var id = F(c, "id");
	if (id.Length == 0) return Results.BadRequest();
	if (!Me(c).Channels.Contains(id)) Me(c).Channels.Add(id);
	return Results.Ok();
}));

// ---- surveys ----
app.MapGet("/api/surveys", (HttpContext c) => st.L(() => st.SurveysFor(Me(c))));
app.MapPut("/api/surveys", (HttpContext c, SurveyResponse body) => st.L(() =>
	st.SaveResponse(Me(c), body) ? Results.Ok() : Results.NotFound()));

// ---- chat ----
app.MapGet("/api/chat-containers", (HttpContext c) => st.L(() => st.ContainersFor(Me(c))));
app.MapGet("/api/chat-containers/{id}/messages", (HttpContext c, string id) => st.L(() =>
{
	var box = st.Container(id);
	if (box == null || !box.ParticipantIds.Contains(Me(c).Id)) return Results.NotFound();
	return Results.Ok(box.Messages.OrderBy(m => m.Timestamp).Select(m => st.View(box, m, Me(c))).ToArray());
}));
app.MapPost("/api/chat-containers/suggestion-box", (HttpContext c) =>
{
	var text = F(c, "Message");
	if (text.Length == 0) return Results.BadRequest();
	var (box, message) = st.L(() => st.Suggest(Me(c), text, bool.TryParse(F(c, "Anonymous"), out var a) && a));
	var created = new ChatContainerCreated { Id = box.Id, UserId = box.OwnerId, ParticipatingUserIds = box.ParticipantIds.ToArray(), Timestamp = box.Timestamp, ChannelId = box.ChannelId };
	var sent = new ChatMessageSent { Id = message.Id, ContainerId = box.Id, Content = message.Content, Timestamp = message.Timestamp, UserId = message.UserId };
	foreach (var (kind, payload) in new (string, object)[] { ("chat-container-created", created), ("chat-message-sent", sent) })
		hub.Publish(new ChannelMessage
		{
			Id = Guid.NewGuid().ToString(), CorrelationId = box.Id, Discriminator = kind, Content = JsonSerializer.Serialize(payload, Store.Json),
			Timestamp = DateTimeOffset.UtcNow, ChannelId = box.ChannelId, UserId = Me(c).Id,
		}, box.ParticipantIds);
	return Results.Ok();
});

// ---- news (protobuf bodies) ----
var news = app.MapGroup("/news");
news.MapPost("/get-posts", (HttpContext c) => Proto<GetStreamPostsQuery>(c, q => st.GetPosts(Me(c), q)));
news.MapPost("/add-like", (HttpContext c) => Proto<AddLikeCommand>(c, cmd =>
{
	var p = st.FindPost(Me(c), cmd.PostKey);
	if (p == null) return null;
	if (p.Likes.All(l => l.UserId != Me(c).Id))
		p.Likes.Add(new LikeState { UserId = Me(c).Id, Timestamp = cmd.Timestamp == default ? DateTimeOffset.UtcNow : cmd.Timestamp });
	return "";
}));
news.MapPost("/remove-like", (HttpContext c) => Proto<RemoveLikeCommand>(c, cmd =>
{
	var p = st.FindPost(Me(c), cmd.PostKey);
	p?.Likes.RemoveAll(l => l.UserId == Me(c).Id);
	return p == null ? null : "";
}));
news.MapPost("/add-comment", (HttpContext c) => Proto<AddCommentCommand>(c, cmd =>
{
	var p = st.FindPost(Me(c), cmd.PostKey);
	if (p == null || string.IsNullOrEmpty(cmd.ContentWithMarkup)) return null;
	var id = cmd.CommentId ?? Guid.NewGuid().ToString();
	if (p.Comments.All(x => x.Id != id))
		p.Comments.Add(new CommentState { Id = id, UserId = Me(c).Id, ContentWithMarkup = cmd.ContentWithMarkup, Timestamp = cmd.Timestamp == default ? DateTimeOffset.UtcNow : cmd.Timestamp });
	return "";
}));
news.MapPost("/schedule-targetable-post", (HttpContext c) => Proto<ScheduleTargetablePostCommand>(c, cmd => st.Schedule(Me(c), cmd)));
news.MapPost("/add-quick-poll-selection", (HttpContext c) => Proto<AddQuickPollSelectionCommand>(c, cmd =>
{
	var poll = st.FindPost(Me(c), cmd.PostKey)?.QuickPoll;
	if (poll == null || poll.Choices.All(x => x.Id != cmd.ChoiceId)) return null;
	poll.Selections[Me(c).Id] = cmd.ChoiceId;
	return new AddQuickPollSelectionResult { Results = Store.PollResults(poll) };
}));

// ---- images ----
app.MapPost("/media", async (HttpContext c) =>
{
	var file = (await c.Request.ReadFormAsync()).Files.FirstOrDefault();
	if (file == null) return Results.BadRequest();
	var image = new MemoryStream();
	await file.CopyToAsync(image);
	var id = Keep(image.ToArray(), file.FileName);
	c.Response.Headers["x-zumo-id"] = id;
	return Results.Ok(new { Id = id, FileName = file.FileName });
});
app.MapGet("/media/{id}", (string id) => Image(id));
app.MapGet("/photos/{id}", (string id) => Image(id));

hub.Map(app);
app.Run();

string Keep(byte[] bytes, string fileName)
{
	var id = Guid.NewGuid().ToString("N");
	var type = Path.GetExtension(fileName ?? "").ToLowerInvariant() switch { ".png" => "image/png", ".gif" => "image/gif", _ => "image/jpeg" };
	st.L(() => st.Images[id] = (bytes, type));
	return id;
}

IResult Image(string id) => st.L(() => st.Images.TryGetValue(id, out var i) ? Results.Bytes(i.Bytes, i.ContentType) : Results.NotFound());

/// <summary>Reads a protobuf-net body, runs the handler under the state lock and answers its result as protobuf
/// (a string result: an empty 200; null: 404).</summary>
async Task Proto<T>(HttpContext c, Func<T, object> handle) => await (await ProtoResult(c, handle)).ExecuteAsync(c);

async Task<IResult> ProtoResult<T>(HttpContext c, Func<T, object> handle)
{
	var body = new MemoryStream();
	await c.Request.Body.CopyToAsync(body);
	body.Position = 0;
	var result = st.L(() => handle(Serializer.Deserialize<T>(body)));
	if (result == null) return Results.NotFound();
	if (result is string) return Results.Ok();
	var output = new MemoryStream();
	Serializer.NonGeneric.Serialize(output, result);
	return Results.Bytes(output.ToArray(), "application/x-protobuf");
}
