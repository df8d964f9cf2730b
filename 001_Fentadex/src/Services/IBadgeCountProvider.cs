using System;
using System.ComponentModel;

namespace Fentadex.Services
{
    /// <summary>
    /// Defines a interface for badge count changed event raised by sevice.
    /// </summary>
    public interface IBadgeCountProvider : INotifyPropertyChanged
    {
        /// <summary>
        /// Gets or sets a value indicating whether this instance is badge count activated.
        /// </summary>
        /// <value><c>true</c> if this instance is badge count activated; otherwise, <c>false</c>.</value>
        Boolean IsActivated {
            // Whether badge counting is active for this provider.
            get;
            set;
        }

        /// <summary>
        /// Gets or sets the badge count.
        /// </summary>
        /// <value>The badge count.</value>
        Int32 BadgeCount {
            // Changes are announced through INotifyPropertyChanged, so listeners can update the
            // shown badge.
            get;
            set;
        }
    }
}
