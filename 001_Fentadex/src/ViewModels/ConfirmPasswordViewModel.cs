/*
 * A bindable view model that adds no state or commands to BindableBase.
 */
using Prism.Mvvm;

namespace Fentadex.ViewModels
{
    public class ConfirmPasswordViewModel : BindableBase
    {
        public ConfirmPasswordViewModel()
        {
        }
    }
}
