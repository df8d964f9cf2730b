using Fentadex.Services.Application;
using Xamarin.Forms;

[assembly: Dependency(typeof(Fentadex.Droid.Implementation.IconBadge))]

namespace Fentadex.Droid.Implementation
{
    /// <summary>
    /// The count shown on the launcher icon; stock Android launchers show none, so it is only kept.
    /// </summary>
    public class IconBadge : IIconBadge
    {
        public int Number { get; set; }
    }
}
