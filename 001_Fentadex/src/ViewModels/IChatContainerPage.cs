using System.Threading.Tasks;

namespace Fentadex.ViewModels
{
    using Fentadex.Model;

    /// <summary>
    /// Chat container page.
    /// </summary>
    public interface IChatContainerPage
    {
        /// <summary>
        /// Notifies that data is loaded.
        /// </summary>
        /// <returns>The data loaded async.</returns>
        Task NotifyDataLoadedAsync();
    }
}
