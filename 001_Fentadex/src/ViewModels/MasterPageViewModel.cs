/*
 * Runs the app's one-time start-up when the master view appears, discarding any exception that
 * start-up throws.
 */
using Prism.Mvvm;
using System.Threading.Tasks;
using Fentadex.Services.Application;

namespace Fentadex.ViewModels
{
    public class MasterPageViewModel : BindableBase
    {
        public async Task NotifyViewAppeared()
        {
            try
            {
                await FentadexApp.StartUpOnceAsync();

            }
            catch
            {

            }
        }
    }
}
