using Xamarin.Forms;

namespace Fentadex.Services.Application
{
    /// <summary>
    /// Screen measurer service.
    /// </summary>
    public interface IScreenMeasurer
    {
        /// <summary>
        /// Gets the size.
        /// </summary>
        /// <returns>The size.</returns>
        Size GetSize();

        /// <summary>
        /// Gets the size of the non-native screen.
        /// </summary>
        /// <returns>The non native size.</returns>
        Size GetNonNativeSize();
    }
}
