using System.Threading.Tasks;
using Android.Gms.Gcm;
using Android.Gms.Gcm.Iid;
using Fentadex.Services.Accounts;
using Xamarin.Forms;

[assembly: Dependency(typeof(Fentadex.Droid.Implementation.DeviceRegistration))]

namespace Fentadex.Droid.Implementation
{
    /// <summary>
    /// Gets this installation's GCM token and registers it with the server, as MyIntentService does
    /// for a GCM registration intent.
    /// </summary>
    public class DeviceRegistration : IDeviceRegistration
    {
        const string SenderId = "YOUR_GCM_SENDER_ID";

        public async Task RegisterDevice()
        {
            var token = await Task.Run(() => InstanceID.GetInstance(Android.App.Application.Context).GetToken(SenderId, GoogleCloudMessaging.InstanceIdScope));
            await AuthApi.RegisterDeviceAsync(PlatformType.Google, token);
        }
    }
}
