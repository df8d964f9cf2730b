/*
 * Thin static wrappers over NewApiBase for news-feed endpoints; every call is a POST to a relative
 * "news/..." route, returning either a typed result or a bare task.
 */
using System.Net.Http;
using System.Threading.Tasks;
using Fentadex.Model.News;
using Fentadex.Services.Http;

namespace Fentadex.Services.NewsFeed 
{
    public static class NewsFeedApi
    {
        /// <summary>
        /// These methods return NewApiBase's task directly without async/await, so no extra state
        /// machine wraps the call.
        /// </summary>
        public static Task<AddQuickPollSelectionResult> AddQuickPollSelectionAsync(AddQuickPollSelectionCommand command)
        {
            return NewApiBase.PostAndGetResult<AddQuickPollSelectionCommand,AddQuickPollSelectionResult>("news/add-quick-poll-selection", command);
        }

        /// <summary>
        /// Even this read goes through PostAndGetResult, sending the query object and reading back
        /// a GetPostsResult.
        /// </summary>
        public static Task<GetPostsResult> GetPostsAsync(GetStreamPostsQuery query)
        {
            return NewApiBase.PostAndGetResult<GetStreamPostsQuery, GetPostsResult>("news/get-posts", query);
        }

        public static Task RemoveLikeAsync(RemoveLikeCommand command)
        {
            // Returns a task that carries no result, only completion.
            return NewApiBase.PostWithNoResultAsync("news/remove-like", command);
        }

        public static Task AddLikeAsync(AddLikeCommand command)
        {
            return NewApiBase.PostWithNoResultAsync("news/add-like", command);
        }
        
        public static Task AddCommentAsync(AddCommentCommand command)
        {
            return NewApiBase.PostWithNoResultAsync("news/add-comment", command);
        }

        public static Task<ScheduleTargetablePostResult> ScheduleTargetablePostAsync(ScheduleTargetablePostCommand command)
        {
            return NewApiBase.PostAndGetResult<ScheduleTargetablePostCommand, ScheduleTargetablePostResult>("news/schedule-targetable-post", command);
        }
    }
}
