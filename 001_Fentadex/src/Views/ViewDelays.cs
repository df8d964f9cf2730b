/*
 * Gives a delay before starting a comment: 1100 ms on iOS, 1 ms elsewhere.
 */
using System.Threading.Tasks;
using Xamarin.Forms;

namespace Fentadex.Views
{
    public static class ViewDelays
    {
        public static Task InitiateComment { get { return Device.OnPlatform(Task.Delay(1100), Task.Delay(1), Task.Delay(1)); } }
    }
}
