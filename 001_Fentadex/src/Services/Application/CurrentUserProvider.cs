using Fentadex.Model;
using Prism.Mvvm;

namespace Fentadex.Services.Application
{
    /// <summary>
    /// Holds the signed-in user's profile; bindings see each change. Reads and writes take the
    /// lock handed in by the owner.
    /// </summary>
    public class CurrentUserProvider : BindableBase
    {
        private readonly object sync;
        private MinimumUserInfo currentUser;

        public CurrentUserProvider(object sync)
        {
            this.sync = sync;
        }

        public MinimumUserInfo CurrentUser
        {
            get
            {
                lock (sync)
                {
                    return currentUser;
                }
            }
            set
            {
                lock (sync)
                {
                    SetProperty(ref currentUser, value);
                }
            }
        }
    }
}
