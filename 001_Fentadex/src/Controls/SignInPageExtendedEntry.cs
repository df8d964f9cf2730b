/*
 * Declares an entry type that adds nothing of its own and inherits everything from FormattedEntry.
 */
using Xamarin.Forms;

namespace Fentadex.Controls
{
    public class SignInPageExtendedEntry : FormattedEntry
    {
    }
}
