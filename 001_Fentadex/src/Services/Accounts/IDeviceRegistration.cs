using System.Threading.Tasks;

namespace Fentadex.Services.Accounts
{
    /// <summary>
    /// Device registration.
    /// </summary>
    public interface IDeviceRegistration
    {
        /// <summary>
        /// Registers the device.
        /// </summary>
        /// <returns>The device.</returns>
        Task RegisterDevice();
    }
}
