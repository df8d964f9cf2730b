/*
 * Holds one app-wide, in-memory news feed. A map keyed by news feed id and post key stores the
 * bindable posts, and an observable list of summary view models is what the UI binds to. Each load
 * first polls until a current user exists, then fetches posts and merges them through
 * AddOrUpdateContext. After that it recomputes the oldest published time, which becomes the
 * boundary for the next page. Like, comment and post actions change the local objects before
 * sending the matching command. NotifySleep trims the feed and NotifySignOut resets all of it.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Threading.Tasks;
using Fentadex.Model.News;
using Fentadex.ViewModels;
using Fentadex.Services.Application;
using Fentadex.Model;
using Xamarin.Forms;
using Fentadex.Services;

namespace Fentadex.Services.NewsFeed
{
	public static class AmbientNewsFeedModel
	{
		/// <summary>
		/// Maps a context and its post id to a specific post
		/// </summary>
		static readonly IDictionary<Tuple<string, string>, BindableNewsPost> contextMap = new Dictionary<Tuple<string, string>, BindableNewsPost> ();

		/// <summary>
		/// A list of contexts in sequence
		/// </summary>
		static readonly ObservableCollection<NewsSummaryViewModel> contexts = new ObservableCollection<NewsSummaryViewModel> ();

		/// <summary>
		/// Context-specific container of valueable data such as like/comment counts.
		/// </summary>
		static readonly BadgeCountProvider badgeCountProvider = new BadgeCountProvider ();

		/// <summary>
		/// Context-specific container of valuable data such as if there are more news feed items available.
		/// </summary>
		static readonly NewsFeedStateProvider newsFeedStateProvider = new NewsFeedStateProvider ();

		/// <summary>
		/// Oldest PublishedOn among mapped posts, sent as the Boundary of the next
		/// LoadMorePostsAsync; null when the map is empty, so paging restarts from the current
		/// time.
		/// </summary>
		static DateTimeOffset? currentBoundary = null;

		/// <summary>
		/// Set by the first InitializeOnceAsync and cleared only by NotifySignOut.
		/// </summary>
		static bool initialized = false;

		/// <summary>
		/// A short delay that yields to the UI; longer on Android.
		/// </summary>
		/// <value>The yield.</value>
		public static Task UiYieldingTask {
			get {
				// Each get creates a new delay starting at that moment; the first argument applies
				// on iOS, the second on Android and the third on Windows Phone.
				return Device.OnPlatform (Task.Delay (1),
					               Task.Delay (500),
					               Task.Delay (1));
			}
		}

		/// <summary>
		/// The in-memory posts that are in the context of the user's current company.
		/// </summary>
		/// <value>The ambient posts.</value>
		public static ObservableCollection<NewsSummaryViewModel> AmbientModel {
			get { return contexts; }
		}

		public static NewsFeedStateProvider NewsFeedState {
			get { return newsFeedStateProvider; }
		}

		public static IBadgeCountProvider BadgeCountProvider {
			get { return badgeCountProvider; }
		}

        public async static Task InitializeOnceAsync()
        {
            // Later calls do not fetch. They rebuild the view list from the cached map after
            // yielding to the UI, newest post first as the feed shows them.
            if (initialized)
            {
                await UiYieldingTask;

                contexts.Clear();
                // The map holds every merged post, including ones added while no summaries were
                // being created, so this rebuild can show posts the list lacked.
                foreach (var entry in contextMap.OrderByDescending(p => p.Value.Post.PublishedOn))
                {
                    contexts.Add(new NewsSummaryViewModel(entry.Value));
                }
                return;
            }

            // Set before the first await, so a second call made while the first load runs takes
            // the rebuild path instead of loading again.
            initialized = true;

            await LoadMorePostsAsync();
            SetCurrentBoundary();
        }

		static async Task WaitForUserSet ()
		{
			// Polls every 100 ms with no timeout, so callers wait until a user is signed in.
			while (FentadexApp.CurrentUserProvider?.CurrentUser == null)
			{
				await Task.Delay (100);
			}
		}

		public async static Task LoadNewPostsAsync ()
		{
			await WaitForUserSet ();

			//We'll probably not try to "catch up"	
			var response = await NewsFeedApi.GetPostsAsync (new GetStreamPostsQuery {
				Boundary = DateTimeOffset.Now,
				Count = 10,
				RequestingUserId = FentadexApp.CurrentUserProvider.CurrentUser.Id
			});

			// A refresh replaces everything with at most 10 of the newest posts; earlier pages are
			// dropped and must be paged in again.
			contexts.Clear();
			contextMap.Clear ();
			AddContexts(response.Posts, false);
			// More are assumed only when the server returned a key for a following page.
			NewsFeedState.AreMoreAvailable = null != response.NextPostKey;
			SetCurrentBoundary ();
		}

		public async static Task LoadMorePostsAsync ()
		{
			await WaitForUserSet ();

			var response = await NewsFeedApi.GetPostsAsync (new GetStreamPostsQuery {
				Boundary = currentBoundary ?? DateTimeOffset.Now,
				Count = 10,
				RequestingUserId = FentadexApp.CurrentUserProvider.CurrentUser.Id
			});

			// Older pages go to the end of the list, below what is already shown.
			AddContexts (response.Posts, true);
			NewsFeedState.AreMoreAvailable = null != response.NextPostKey;
			SetCurrentBoundary ();
		}

		public static void NotifySleep ()
		{
			// When 10 or fewer views remain, nothing is trimmed and AreMoreAvailable keeps what
			// the last load found.
			if (contexts.Count <= 10) {
				return;
			}

			// The trimmed posts can be fetched again, so paging is re-enabled.
			NewsFeedState.AreMoreAvailable = true;

			// Removes from the end until 10 remain: with 25 views, indexes 24 down to 10 are
			// removed, 15 in all, along with their map entries.
			for (var i = contexts.Count - 1; contexts.Count > 10 && i >= 0; i--) {
				var removed = contexts [i];
				var key = Tuple.Create (removed.Model.Post.NewsFeedId, removed.Model.Post.PostKey);
				contexts.RemoveAt (i);
				contextMap.Remove (key);
			}

			// The boundary moves up to the oldest remaining post, so the next LoadMorePostsAsync
			// fetches the trimmed range again.
			SetCurrentBoundary ();
		}

		public async static Task AddLikeAsync (BindableNewsPost context)
		{
			if (context == null)
				throw new ArgumentNullException ("context");

			// The count and like list change before the request, so the UI updates without waiting
			// for the server.
			context.Post.NumberOfLikes++;
			context.AddLike (FentadexApp.CurrentUserProvider.CurrentUser);

			await NewsFeedApi.AddLikeAsync (new AddLikeCommand () {
				LikerUserId = FentadexApp.CurrentUserProvider.CurrentUser.Id,
				PostKey = context.Post.PostKey,
				NewsFeedId = context.Post.NewsFeedId,
				Timestamp = DateTimeOffset.Now,
				RequestingUserId = FentadexApp.CurrentUserProvider.CurrentUser.Id
			});
		}

		public async static Task RemoveLikeAsync (BindableNewsPost context)
		{
			if (context == null)
				throw new ArgumentNullException ("context");

			context.Post.NumberOfLikes--;
			context.RemoveLike (FentadexApp.CurrentUserProvider.CurrentUser);

			await NewsFeedApi.RemoveLikeAsync (new RemoveLikeCommand () {
				LikerUserId = FentadexApp.CurrentUserProvider.CurrentUser.Id,
				PostKey = context.Post.PostKey,
				NewsFeedId = context.Post.NewsFeedId,
				RequestingUserId = FentadexApp.CurrentUserProvider.CurrentUser.Id
			});
		}

		public async static Task AddCommentAsync (BindableNewsPost context, string content)
		{
			if (context == null)
				throw new ArgumentNullException ("context");

			if (content == null)
				throw new ArgumentNullException ("content");

			context.Post.NumberOfComments++;

			// The id is made on the client, so the local comment and the command carry the same
			// id.
			var comment = new PostComment {
				Id = Guid.NewGuid ().ToString (),
				ContentWithMarkup = content,
				Timestamp = DateTimeOffset.Now,
				Commenter = FentadexApp.CurrentUserProvider.CurrentUser
			};

			context.AddComment (comment);

			await NewsFeedApi.AddCommentAsync (new AddCommentCommand () {
				CommenterUserId = comment.Commenter.Id,
				CommentId = comment.Id,
				PostKey = context.Post.PostKey,
				NewsFeedId = context.Post.NewsFeedId,
				ContentWithMarkup = content,
				Timestamp = comment.Timestamp,
				RequestingUserId = FentadexApp.CurrentUserProvider.CurrentUser.Id
			});
		}

		/// <summary>
		/// Creates a new post.
		/// </summary>
		/// <returns>The news post async.</returns>
		/// <param name="content">Content.</param>
		public async static Task AddNewsPostAsync (string content, string imageFileName)
		{
			if (content == null)
				throw new ArgumentNullException ("content");

			// The target feed is derived from the user's company id, formatted with the invariant
			// culture.
			var newsFeedId = string.Format (CultureInfo.InvariantCulture, "news-{0}", FentadexApp.CurrentUserProvider.CurrentUser.CompanyId);
			var publishTime = DateTimeOffset.Now;
            var command = new ScheduleTargetablePostCommand
            {
                RequestingUserId = FentadexApp.CurrentUserProvider.CurrentUser.Id,
                ContentWithMarkup = content,
                PublishedOn = publishTime,
            };
            command.TargetedNewsFeedIds.Add(newsFeedId);

            if (imageFileName != null)
            {
                command.ImageFileNames.Add(imageFileName);
            }

            command.DoNotSendBefore = publishTime;
            command.PostType = PostType.User.ToString();

			var response = await NewsFeedApi.ScheduleTargetablePostAsync(command); 

			// The key and feed id come from the server response, so a later load of this post
			// updates this entry instead of adding a duplicate.
			var newPost = new Post () {
				PostKey = response.PostKey,
				NewsFeedId = response.NewsFeedId,
				PostType = PostType.User,
				ContentWithMarkup = content,
				PublishedOn = publishTime,
				PublishingUser = FentadexApp.CurrentUserProvider.CurrentUser,
                DoNotSendBefore = publishTime,
			};
            if (imageFileName != null)
                newPost.ImageFileNames.Add(imageFileName);
 
            // Placed at the top of the list, as the newest post.
            AddOrUpdateContext(newPost, false);
                
		}

		public static void NotifySignOut ()
		{
			// Clearing the initialized flag and the boundary makes the next InitializeOnceAsync
			// fetch from the current time again.
			contextMap.Clear ();
			contexts.Clear ();
			initialized = false;
			currentBoundary = null;
			badgeCountProvider.BadgeCount = 0;
			badgeCountProvider.IsActivated = false;
			newsFeedStateProvider.AreMoreAvailable = false;
		}

		static void AddContexts (
			PostCollection posts,
			bool addAtEnd)
		{
			if (posts.Count == 0)
				return;

			// Each post is then inserted at index 0, so reversing first keeps the response's
			// order: [A,B,C] becomes [C,B,A], and inserting C, B, A at the top gives A,B,C.
			if (!addAtEnd)
				posts.Reverse ();

			foreach (var post in posts) {
				AddOrUpdateContext (post, addAtEnd);
			}
		}

		static void AddOrUpdateContext (Post post, bool addAtEnd)
		{
			var key = Tuple.Create (post.NewsFeedId, post.PostKey);

			BindableNewsPost bindable;

			// A known post only has its data replaced on the existing bindable, so views bound to
			// it update in place; its position and summary stay as they were.
			if (contextMap.TryGetValue (key, out bindable))
				bindable.Post = post;
			else {
				contextMap [key] = bindable = new BindableNewsPost {
					Post = post
				};

				// While the badge provider is inactive, posts only go into the map;
				// InitializeOnceAsync later builds summaries for them from the map.
				if (badgeCountProvider.IsActivated) {
					var summary = new NewsSummaryViewModel (bindable);

					if (addAtEnd)
						contexts.Add (summary);
					else
						contexts.Insert (0, summary);
				}
			}
		}


		static void SetCurrentBoundary ()
		{
			// For posts published at 09:00, 08:30 and 10:15, the boundary is 08:30.
			currentBoundary = contextMap.Count == 0 ?  (DateTimeOffset?)null : contextMap.Values.Min (x => x.Post.PublishedOn);
		}
	}
}
