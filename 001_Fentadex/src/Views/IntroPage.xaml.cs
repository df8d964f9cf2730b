/*
 * Xamarin.Forms code-behind whose constructor only loads the matching XAML layout through
 * InitializeComponent.
 */
using System.Diagnostics.CodeAnalysis;
using Xamarin.Forms;

namespace Fentadex.Views
{
    [SuppressMessage("ReSharper", "RedundantResolveBindingName")]
    public partial class IntroPage
    {
        public IntroPage ()
        {
            InitializeComponent ();
        }
    }
}
