using System.Threading.Tasks;

namespace Fentadex.Views
{
    /// <summary>
    /// Comment and like view.
    /// </summary>
    public interface ICommentAndLikeView
    {
        /// <summary>
        /// Initiates the comment.
        /// </summary>
        /// <returns>The comment asynchronous.</returns>
        Task InitiateCommentAsync();
    }
}
