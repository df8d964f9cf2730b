/*
 * Vibrates the device for a given time through the Android vibrator system service.
 */
using Android.Content;
using Android.OS;
using Fentadex.Services;
using Xamarin.Forms;

namespace Fentadex.Droid.Implementation
{
    /// <summary>
    /// Vibrates the phone through its vibrator service.
    /// </summary>
    public class Vibrate : IVibrate
    {
        /// <summary>
        /// This class has no Dependency attribute, so Init must run before DependencyService can
        /// resolve IVibrate.
        /// </summary>
        public static void Init()
        {
            DependencyService.Register<IVibrate, Vibrate>();
        }

        public void Vibration(int milliseconds = 500)
        {
            var vibrator = (Vibrator)Android.App.Application.Context.GetSystemService(Context.VibratorService);
            // When no length is given, the default of 500 milliseconds is used.
            vibrator.Vibrate(milliseconds);
        }
    }
}
