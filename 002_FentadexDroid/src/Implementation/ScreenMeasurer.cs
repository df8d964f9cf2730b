/*
 * Reports the screen size from the display metrics, either in raw pixels or divided by the
 * density.
 */
using Fentadex.Services.Application;
using Xamarin.Forms;

[assembly: Dependency(typeof(Fentadex.Droid.Implementation.ScreenMeasurer))]

namespace Fentadex.Droid.Implementation
{
    /// <summary>
    /// Screen size in pixels (GetSize) and in Forms units (GetNonNativeSize).
    /// </summary>
    public class ScreenMeasurer : IScreenMeasurer
    {
        public Size GetSize()
        {
            var metrics = Android.App.Application.Context.Resources.DisplayMetrics;
            return new Size(metrics.WidthPixels, metrics.HeightPixels);
        }

        public Size GetNonNativeSize()
        {
            var metrics = Android.App.Application.Context.Resources.DisplayMetrics;
            // Dividing by the density gives density-independent units; for example, 1080x1920
            // pixels at density 3 gives 360x640.
            return new Size(metrics.WidthPixels / metrics.Density, metrics.HeightPixels / metrics.Density);
        }
    }
}
