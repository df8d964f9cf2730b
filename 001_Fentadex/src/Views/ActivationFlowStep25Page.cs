using Prism.Mvvm;
using Xamarin.Forms;

namespace Fentadex.Views
{
    /// <summary>
    /// Activation step for an employee who has no account yet: shows the employee's name and the
    /// contacts on record.
    /// </summary>
    public class ActivationFlowStep25Page : ContentPageBase
    {
        public ActivationFlowStep25Page()
        {
            Title = "ACTIVATE ACCOUNT";
            var name = new Label { FontFamily = "Lato-Regular", FontSize = 18 };
            name.SetBinding(Label.TextProperty, "Employee.FullName");
            var contacts = new ListView();
            contacts.SetBinding(ListView.ItemsSourceProperty, "EmployeeContacts");
            Content = new StackLayout { Padding = new Thickness(15), Children = { name, contacts } };
            ViewModelLocator.SetAutowireViewModel(this, true);
        }
    }
}
