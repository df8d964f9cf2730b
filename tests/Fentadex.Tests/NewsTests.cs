/*
 * Works the news feed as a user would through the shared app: paging, likes, comments, details
 * pages, quick polls, composing with photos, links, and sleep and resume. Each outcome is checked
 * both on the phone's screen description and on the server. The server is read through NewsFeedApi
 * or, for another account's post, sent to over HTTP. Wait polls UI state on the main loop and
 * Until polls off it, since the app shows likes and comments before the server has them. Most
 * tests call SignIn first, which waits for a full first page and an idle news page.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Net.Http;
using System.Text.RegularExpressions;
using System.Threading;
using System.Threading.Tasks;
using Acr.UserDialogs;
using Android.OS;
using Fentadex.Controls;
using Fentadex.Model;
using Fentadex.Model.News;
using Fentadex.Services.Application;
using Fentadex.Services.NewsFeed;
using Fentadex.ViewModels;
using Fentadex.Views;
using Newtonsoft.Json.Linq;
using Xamarin.Forms;
using Xamarin.Forms.Platform.Android;
using Xunit;
using Screen = Xamarin.Forms.Platform.Android.Platform;

namespace Fentadex.Tests
{
	/// <summary>The news jobs as ines works them on the phone, checked against the stand-in server.</summary>
	[Collection("app")]
	public class NewsTests
	{
		const string User = "ines@northwind.example";
		readonly AppFixture app;

		public NewsTests(AppFixture app)
		{
			this.app = app;
		}

		Launcher.Phone Phone => app.Phone;

		[Fact]
		public void FeedLoadsPageByPageUntilNoneRemainWithATemplatePerPostType()
		{
			SignIn();
			// The first page holds 10 posts.
			Assert.Equal(10, Feed().Count);

			var total = LoadAll();
			// Every post the server returns for the user ends up in the feed.
			Assert.Equal(ServerPosts().Count, total);
			// Load more is disabled once no posts remain.
			Assert.Contains("button Load more posts (disabled)", Phone.Settle());
			MainLoop.Run(() =>
			{
				// The post views are the children of the RepeaterView whose StyleId is
				// PostsListView.
				var items = All(Shown<NewsPage>()).OfType<RepeaterView>().Single(r => r.StyleId == "PostsListView").Children;
				// The item view expected for each post type.
				var types = new Dictionary<PostType, Type> { [PostType.NewsFlash] = typeof(NewsFlashItem), [PostType.User] = typeof(UserGeneratedItem), [PostType.QuickPoll] = typeof(QuickPollItem) };
				// The seeded feed must hold all three types, so the next check covers each
				// template.
				Assert.Equal(3, items.Select(i => ((NewsSummaryViewModel)i.BindingContext).Model.Post.PostType).Distinct().Count());
				// Each item's view type must match its post's type; a type missing from the
				// dictionary throws.
				Assert.All(items, i => Assert.IsType(types[((NewsSummaryViewModel)i.BindingContext).Model.Post.PostType], i));
			});
		}

		[Fact]
		public void NewPostsComeInAtTheTopOnResume()
		{
			SignIn();
			// Clears any pending prevent, so this resume refreshes.
			App.CheckIfShouldRefreshThenReset();
			Phone.Sleep();
			var text = "Kira's post " + Guid.NewGuid().ToString("N");
			// Another account posts while the app sleeps.
			PostAs("kira@northwind.example", text);
			Phone.Resume();

			Phone.WaitFor(text);
			// After the resume, the new post is first in the feed.
			Assert.Equal(text, Feed()[0].Post.ContentWithMarkup);
		}

		[Fact]
		public void LikeAndUnlikeFromTheFeedAndFromTheDetailsPage()
		{
			SignIn();
			// The feed's model for p11, and its like count before the tap.
			var post = Feed().Single(p => p.Post.PostKey == "p11");
			var count = post.Post.NumberOfLikes;

			// Taps the first LIKE below the line showing the post's title, i.e. that post's own
			// button.
			Phone.Tap(Target(Phone.Settle(), "LIKE", "The coffee machine"));
			// The feed model updates at once; the server is polled separately because it may lag.
			Wait(() => post.HasUserLiked && post.Post.NumberOfLikes == count + 1);
			Assert.Contains((count + 1) + " Likes", Phone.Settle());
			// Until, not Wait: the server is queried off the main thread.
			Until(() => ServerPost("p11").Likes.Any(l => l.LikerUserId == Me));

			Phone.Tap("The coffee machine");
			Phone.WaitFor("== POST ==");
			Phone.Tap(Target(Phone.Settle(), "LIKE"));
			// Unliking on the details page must update the same model object the feed holds.
			Wait(() => !post.HasUserLiked && post.Post.NumberOfLikes == count);
			Until(() => ServerPost("p11").Likes.All(l => l.LikerUserId != Me));
			Phone.Back();
		}

		[Fact]
		public void TappingAPostOpensTheDetailsPageOfItsTypeWithItsComments()
		{
			SignIn();
			LoadAll();
			// Each tuple is the text tapped, the page title, the details page type and the post
			// key. Loading all posts first makes the older posts tappable.
			foreach (var (text, title, page, key) in new[] { ("Quarterly results", "== NEWS FLASH ==", typeof(NewsFlashDetailsPage), "p06"),
				("Welcome to our new colleague Kira!", "== POST ==", typeof(UserGeneratedItemDetailsPage), "p09"), ("Summer party", "== QUICK POLL ==", typeof(QuickPollDetailsPage), "p03") })
			{
				Phone.Tap(text);
				Phone.WaitFor(title);
				var shown = MainLoop.Run(() => Screen.ShownPages.Last());
				Assert.IsType(page, shown);
				// A NewsFlashDetailsPageViewModel binding context gives its Model; any other must
				// be a QuickPollDetailsPageViewModel.
				var model = shown.BindingContext is NewsFlashDetailsPageViewModel n ? n.Model : ((QuickPollDetailsPageViewModel)shown.BindingContext).Model;
				Assert.Equal(key, model.Post.PostKey);
				Phone.Back();
				Phone.WaitFor("== NEWS ==");
			}
			Phone.Tap("Welcome to our new colleague Kira!");
			// The post's comment appears on its details page with its author.
			Assert.Contains("KIRA KING", Phone.WaitFor("Thank you!"));
			Phone.Back();
		}

		[Fact]
		public void CommentInTheFeedFocusesTheEditorAndANewCommentIsStoredButNoEmptyOne()
		{
			SignIn();
			Phone.Tap(Target(Phone.Settle(), "COMMENT", "Flu shots"));
			Phone.WaitFor("== NEWS FLASH ==");
			var editor = MainLoop.Run(() => Shown<NewsFlashDetailsPage>().FindByName<Editor>("AddCommentEditor"));
			// Tapping COMMENT in the feed opens the details page with the comment editor focused.
			Wait(() => editor.IsFocused);

			var before = ServerPost("p10").Comments.Count;
			// Whitespace alone counts as empty: POST stays disabled, and tapping it stores
			// nothing.
			Phone.Type("AddCommentEditor", "   ");
			Assert.Contains("button POST (disabled)", Phone.Settle());
			Phone.Tap("POST");
			var text = "See you there " + Guid.NewGuid().ToString("N");
			Phone.Type("AddCommentEditor", text);
			Phone.Tap("POST");

			// The new comment shows in the app as "Just now", before the server is checked.
			Phone.WaitFor("INES ITO Just now " + text);
			Until(() => ServerPost("p10").Comments.Any(c => c.ContentWithMarkup == text));
			var comments = ServerPost("p10").Comments;
			// Exactly one comment was added, and it is the last.
			Assert.Equal(before + 1, comments.Count);
			Assert.Equal(text, comments.Last().ContentWithMarkup);
			Phone.Back();
		}

		[Fact]
		public void LikersPageListsWhoLikedAPostWithMoreThanTenLikes()
		{
			SignIn();
			LoadAll();
			Phone.Tap("Welcome to Fentadex");
			Phone.WaitFor("== NEWS FLASH ==");
			// The welcome post's like count, eleven.
			Phone.Tap(Target(Phone.Settle(), "11 Likes"));

			var screen = Phone.WaitFor("== LIKERS ==");
			// Counts the likers' lines, each beginning with # and a number.
			Assert.Equal(11, Regex.Matches(screen, @"^#\d+ ", RegexOptions.Multiline).Count);
			Assert.Contains("Ines Ito ines@northwind.example", screen);
			Assert.Contains("Alice Archer alice@northwind.example", screen);
			Phone.Back();
			Phone.Back();
		}

		[Fact]
		public void QuickPollResultsShowAfterAVoteOnThePollAndInTheFeedWithEveryVoteCounted()
		{
			// Seeded: two votes for By the lake, one for In the city park.
			foreach (var (user, choice, results) in new[] { (User, "In the city park", new[] { "By the lake: 2 (50%)", "In the city park: 2 (50%)", "On a boat: 0 (0%)" }),
				("alice@northwind.example", "On a boat", new[] { "By the lake: 2 (40%)", "In the city park: 2 (40%)", "On a boat: 1 (20%)" }) })
			{
				// Each pass signs in another user, votes, and checks the results on the details
				// page and in the feed.
				SignIn(user);
				LoadAll();
				Phone.Tap("Summer party");
				// SUBMIT stays disabled until a choice is made.
				Assert.Contains("button SUBMIT YOUR VOTE (disabled)", Phone.WaitFor("== QUICK POLL =="));
				// One choice at a time: the last one tapped is the vote.
				Phone.Tap("By the lake");
				// First pass: park replaces lake, giving lake 2, park 2, boat 0 of 4 votes,
				// 50/50/0 percent. Second pass adds boat: 2, 2, 1 of 5, 40/40/20 percent.
				Phone.Tap(choice);
				// The poll object, read on the main loop; HasUserResponded is watched on it below.
				var poll = MainLoop.Run(() => ((QuickPollDetailsPageViewModel)Shown<QuickPollDetailsPage>().BindingContext).Model.Post.QuickPoll);
				Phone.Tap("SUBMIT YOUR VOTE");

				// HasUserResponded turns true once the vote is taken in.
				Wait(() => poll.HasUserResponded);
				var page = Phone.Describe();
				Phone.Back();
				Wait(() => Screen.ShownPages.Last() is NewsPage);
				var feed = Phone.Describe();
				// Each result line must appear both on the details page and in the feed.
				Assert.All(results, r => { Assert.Contains(r, page); Assert.Contains(r, feed); });
			}
			// Who voted before sees the results on signing in.
			SignIn();
			LoadAll();
			// The first voter sees the final results, including the later vote.
			Phone.WaitFor("On a boat: 1 (20%)");
		}

		[Fact]
		public void ComposedPostWithAPhotoGoesToTheTopOfTheFeedAndToTheServerButNoEmptyOne()
		{
			SignIn();
			Phone.Tap("New");
			Phone.WaitFor("== COMPOSE POST ==");
			// Post with no text keeps the compose page.
			Phone.Tap("Post");
			Assert.Contains("== COMPOSE POST ==", Phone.Settle());

			var text = "Bake sale on Friday " + Guid.NewGuid().ToString("N");
			Phone.Type("Editor", text);
			AttachPhoto("Take a photo", "take");
			// The photo's remove control; answering Yes brings back Attach a photo.
			Phone.Tap(Target(Phone.Settle(), "{f05c}"));
			Phone.Answer("Yes");
			Phone.WaitFor("button Attach a photo");
			AttachPhoto("Choose an existing photo", "pick");
			var busy = new List<string>();
			// Collects each busy title as DialogHost changes, to check the upload was shown.
			Action changed = () => { lock (busy) busy.Add(DialogHost.BusyTitle); };
			DialogHost.Changed += changed;
			// A quick double tap: the second finds the post already being sent.
			var post = Target(Phone.Settle(), "toolbar Post");
			// Both taps hit the same target before any wait, and the test expects a single stored
			// post; the handler is removed in finally.
			try { Phone.Tap(post); Phone.Tap(post); Phone.WaitFor("== NEWS =="); }
			finally { DialogHost.Changed -= changed; }

			Phone.WaitFor(text);
			Assert.Equal(text, Feed()[0].Post.ContentWithMarkup);
			// The busy titles included the upload.
			Assert.Contains("Uploading photo...", busy);
			var stored = ServerPosts().Single(p => p.ContentWithMarkup == text);
			// Stored with the current user as publisher and with one image, the one from the
			// second attach.
			Assert.Equal(Me, stored.PublishingUser.Id);
			Assert.Single(stored.ImageFileNames);

			// Shown again from the menu, the feed is built anew from the posts it holds, newest first.
			var shown = MainLoop.Run(() => Shown<NewsPage>());
			// Switching to Chat and back builds a new news page.
			foreach (var section in new[] { "Chat", "News" })
			{
				Phone.Tap("menu");
				Phone.Tap(section);
			}
			// A different NewsPage from before, and idle.
			Wait(() => Screen.ShownPages.LastOrDefault() is NewsPage page && page != shown && Idle());
			Assert.Equal(text, Feed()[0].Post.ContentWithMarkup);
		}

		[Fact]
		public void AttachmentsAndLinksAskThenOpenTheirAddress()
		{
			SignIn();
			LoadAll();
			var link = "https://intranet.northwind.example/handbook";
			// The last address opened before the test, to compare against after cancelling.
			var opened = HeadlessPlatform.LastOpenedUri;
			Phone.Tap(Target(Phone.Settle(), link));
			Assert.Contains("Open external link", Phone.WaitFor("-- dialog"));
			Phone.Answer("Cancel");
			Phone.Settle();
			// Cancel opens nothing.
			Assert.Equal(opened, HeadlessPlatform.LastOpenedUri);

			// Each target with the address it must open: the attachment opens its file address,
			// the link opens itself.
			foreach (var (target, address) in new[] { ("handbook.pdf", "https://files.northwind.example/handbook.pdf"), (link, link) })
			{
				Phone.Tap(Target(Phone.Settle(), target));
				Phone.WaitFor("-- dialog");
				Phone.Answer("Ok");
				Wait(() => HeadlessPlatform.LastOpenedUri?.ToString() == address);
			}
			// The browser comes back to the app, which does not reload the feed for it.
			Phone.Sleep();
			// The feed before the resume, kept for comparing objects after it.
			var kept = Feed();
			Phone.Resume();
			Phone.Settle();
			// Same object: the resume did not rebuild the feed.
			Assert.Same(kept[0], Feed()[0]);
		}

		// ---- rules the jobs rest on ----

		[Fact]
		public void LoadMoreIsOfferedAgainAfterTheFeedIsCutOnSleepAndReloadedOnResume()
		{
			SignIn();
			// The full count to reach again after the cut.
			var total = LoadAll();
			// Clears any pending prevent, so the resume reloads.
			App.CheckIfShouldRefreshThenReset();
			Phone.Sleep();
			// Sleep trims the feed to 10.
			Assert.Equal(10, Feed().Count);
			Phone.Resume();
			Wait(Idle);
			// The line ends right after the label, so the button is enabled, not marked disabled.
			Assert.Contains("button Load more posts\n", Phone.Describe());

			// Paging again reaches the same total.
			Assert.Equal(total, LoadAll());
			// No post appears twice after the pages are loaded again.
			Assert.Equal(total, Feed().Select(p => p.Post.PostKey).Distinct().Count());
		}

		[Fact]
		public void LoadMoreStaysOfferedWhenTheAppComesBackWithoutReloadingAFullFirstPage()
		{
			SignIn();
			// As before the camera, the gallery or a browser opens.
			App.PreventRefreshOnResume(TargetPlatform.Android);
			Phone.Sleep();
			Phone.Resume();

			// The skipped refresh still leaves Load more enabled, and loading goes past the first
			// 10.
			Assert.Contains("button Load more posts\n", Phone.Settle());
			Assert.True(LoadAll() > 10);
		}

		// ---- helpers ----

		// Signs in and waits for the feed to hold its first page.
		void SignIn(string user = User)
		{
			app.SignIn(user);
			// Polls on the main loop until FirstPageShown holds.
			Wait(FirstPageShown);
		}

		// The news page is neither loading posts nor refreshing on a resume.
		static bool Idle() => Shown<NewsPage>() is var page && !page.IsBusy && !((NewsPageViewModel)page.BindingContext).IsInitializing;

		// The feed holds its first page and the news page is idle (read on the main thread).
		internal static bool FirstPageShown() => AmbientNewsFeedModel.AmbientModel.Count >= 10 && Idle();

		/// <summary>
		/// The current user's id, used for server queries and for checking likes and publishers.
		/// </summary>
		static string Me => FentadexApp.CurrentUserProvider.CurrentUser.Id;

		/// <summary>
		/// Copies the feed's models on the main loop, so the list stays fixed while it is compared.
		/// </summary>
		static List<BindableNewsPost> Feed() => MainLoop.Run(() => AmbientNewsFeedModel.AmbientModel.Select(c => c.Model).ToList());

		/// <summary>
		/// The topmost shown page of type T; Last throws if none is shown.
		/// </summary>
		static T Shown<T>() where T : Page => Screen.ShownPages.OfType<T>().Last();

		/// <summary>
		/// Logical children only; list cells are not walked.
		/// </summary>
		static IEnumerable<Element> All(Element e) => new[] { e }.Concat(((IElementController)e).LogicalChildren.SelectMany(All));

		/// <summary>
		/// Queries the server for up to 1000 posts before a boundary one minute ahead, so posts
		/// just created are included; it runs on the pool and blocks on the result.
		/// </summary>
		static List<Post> ServerPosts() => Task.Run(() => NewsFeedApi.GetPostsAsync(new GetStreamPostsQuery
			{ Boundary = DateTimeOffset.Now.AddMinutes(1), Count = 1000, RequestingUserId = Me })).Result.Posts;

		/// <summary>
		/// Single throws unless exactly one post has the key.
		/// </summary>
		static Post ServerPost(string key) => ServerPosts().Single(p => p.PostKey == key);

		/// <summary>
		/// Runs the condition on the main loop at each poll, for reading UI state.
		/// </summary>
		static void Wait(Func<bool> condition, int timeoutMs = 10000) => Until(() => MainLoop.Run(condition), timeoutMs);

		// Waits off the main thread, as for the server's state: the app shows likes and comments before it sends them.
		static void Until(Func<bool> condition, int timeoutMs = 10000)
		{
			// Polls every 50 ms and fails with "timed out" after timeoutMs, 10 s by default.
			var end = DateTime.UtcNow.AddMilliseconds(timeoutMs);
			while (!condition())
			{
				Assert.True(DateTime.UtcNow < end, "timed out");
				Thread.Sleep(50);
			}
		}

		// Taps Load more posts until the server has no more; returns the number of posts in the feed.
		int LoadAll()
		{
			// Waits first, so a load in progress is not taken for the final state.
			Wait(Idle);
			// Taps until the screen shows the button disabled, waiting for each page to load.
			while (!Phone.Describe().Contains("button Load more posts (disabled)"))
			{
				Phone.Tap("Load more posts");
				Wait(Idle);
			}
			return Feed().Count;
		}

		// The number of the first target whose line ends with the text, below the line showing `below` when given.
		static string Target(string screen, string text, string below = null)
		{
			// Splits the description into lines with any trailing \r removed.
			var lines = screen.Split('\n').Select(l => l.TrimEnd('\r')).ToList();
			var from = below == null ? 0 : lines.FindIndex(l => l.Contains(below)) + 1;
			// A target line is optional spaces, "[n] " and text; the first whose text ends with
			// the wanted text gives n. First throws if none matches.
			return lines.Skip(from).Select(l => Regex.Match(l, @"^\s*\[(\d+)\] (.*)$"))
				.First(m => m.Success && m.Groups[2].Value.EndsWith(text)).Groups[1].Value;
		}

		// The photo flow: attach, pick the source, leave for the camera or gallery, come back with an image.
		void AttachPhoto(string source, string kind)
		{
			Phone.Tap("Attach a photo");
			Phone.WaitFor("-- dialog: Add a photo");
			Phone.Answer(source);
			// Waits for the app to ask for a camera shot or a gallery pick, matching kind.
			Wait(() => Phone.PhotoRequest == kind);
			// Sleep and resume as when the camera or gallery covers the app, before the image is
			// handed back.
			Phone.Sleep();
			Phone.Resume();
			var file = Path.Combine(Path.GetTempPath(), "news-photo.png");
			// The image bytes come from the base64 literal.
			File.WriteAllBytes(file, Convert.FromBase64String("iVBORw0KGgoAAAANSUhEUgAAAAEAAAABCAYAAAAfFcSJAAAADUlEQVR42mP8z8BQDwAEhQGAhKmMIQAAAABJRU5ErkJggg=="));
			Phone.Photo(file);
			// The attached photo's control appears once the image is taken in.
			Phone.WaitFor("{f05c}");
		}

		// Another user posts to the company feed from elsewhere.
		void PostAs(string user, string text)
		{
			using (var http = new HttpClient { BaseAddress = new Uri(app.Server.Url) })
			{
				// Signs in with the shared password and reads Token from the JSON answer.
				var signIn = http.PostAsync("/api/auth/sign-in", new FormUrlEncodedContent(new Dictionary<string, string> { ["UserName"] = user, ["Password"] = AppFixture.Password })).Result;
				var token = (string)JObject.Parse(signIn.EnsureSuccessStatusCode().Content.ReadAsStringAsync().Result)["Token"];
				// The command is protobuf-serialised into the body and targeted at feed news-c1.
				var body = new MemoryStream();
				var command = new ScheduleTargetablePostCommand { ContentWithMarkup = text, PublishedOn = DateTimeOffset.Now, PostType = "User" };
				command.TargetedNewsFeedIds.Add("news-c1");
				ProtoBuf.Serializer.Serialize(body, command);
				// A relative path, resolved against BaseAddress.
				var request = new HttpRequestMessage(HttpMethod.Post, "news/schedule-targetable-post") { Content = new ByteArrayContent(body.ToArray()) };
				request.Headers.Authorization = new System.Net.Http.Headers.AuthenticationHeaderValue("Bearer", token);
				http.SendAsync(request).Result.EnsureSuccessStatusCode();
			}
		}
	}
}
