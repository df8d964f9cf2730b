/*
 * Resolves the platform's device-registration service through the Xamarin.Forms dependency service
 * and returns its registration task for the caller to await.
 */
using System.Threading.Tasks;
using Fentadex.Services.Accounts;
using Xamarin.Forms;

namespace Fentadex.Services.Application
{
    public static class DeviceRegistrationStartupTask
    {
        public static Task RunAsync()
        {
            var deviceRegistration = DependencyService.Get<IDeviceRegistration>();

            return deviceRegistration.RegisterDevice();
        }
    }
}
