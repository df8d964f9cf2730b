/*
 * Returns a task that has already finished, without doing any initialization work.
 */
using Unity;
using Prism.Unity;
using System.Threading.Tasks;

using Xamarin.Forms;

namespace Fentadex.Services.Application
{
    public static class InitializeAmbientNotificationsModelTask
    {
        public static Task RunAsync()
        {
            return Task.FromResult(0);
        }
    }
}
