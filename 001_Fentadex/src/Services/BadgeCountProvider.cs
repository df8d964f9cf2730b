/*
 * Holds a bindable badge count and an activation flag, and raises change notifications so bound
 * views update.
 */
using Xamarin.Forms;
using Prism.Mvvm;

namespace Fentadex.Services
{
    public class BadgeCountProvider : BindableBase, IBadgeCountProvider
    {
        private int badgeCount = 0;
        private bool isActivated = false;

        public BadgeCountProvider()
        {
        }

        public int BadgeCount
        {
            get { return badgeCount; }
            set { this.SetProperty(ref badgeCount, value);}            
        }

        public bool IsActivated
        {
            get { return isActivated; }

            set
            {
                // SetProperty returns true only when the value actually changed, so each real
                // activation toggle also announces BadgeCount and bindings re-read it.
                if (this.SetProperty(ref isActivated, value))
                {
                    this.OnPropertyChanged("BadgeCount");
                }                
            }
        }
    }
}
