/*
 * Declares a single-method service that hands out a Plugin.Media IMedia implementation.
 */
using Plugin.Media.Abstractions;

namespace Fentadex.Services
{
    public interface IAppleMediaService
    {
        IMedia GetMedia();
    }
}
