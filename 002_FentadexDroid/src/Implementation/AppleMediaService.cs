using Fentadex.Services;
using Plugin.Media;
using Plugin.Media.Abstractions;
using Xamarin.Forms;

[assembly: Dependency(typeof(Fentadex.Droid.Implementation.AppleMediaService))]

namespace Fentadex.Droid.Implementation
{
    /// <summary>
    /// The camera and gallery through Plugin.Media, as on iOS.
    /// </summary>
    public class AppleMediaService : IAppleMediaService
    {
        public IMedia GetMedia()
        {
            return CrossMedia.Current;
        }
    }
}
