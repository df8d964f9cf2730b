/*
 * A view model that copies two navigation parameters into bindable properties when its page is
 * entered; leaving the page changes nothing.
 */
using System.Collections.Generic;
using Prism.Mvvm;
using Prism.Navigation;
using Fentadex.Helpers;

namespace Fentadex.ViewModels
{
    /// <summary>
    /// Shows the employee found by activation step 1 ("employee") and the contacts on record for
    /// them ("employeecontacts").
    /// </summary>
    public class ActivationFlowStep25PageViewModel : BindableBase, INavigationAware
    {
        private Employee employee;
        private IList<string> employeeContacts;

        public Employee Employee
        {
            get { return this.employee; }
            // SetProperty raises PropertyChanged only when the new value differs from the stored
            // one.
            set { this.SetProperty(ref this.employee, value); }
        }

        public IList<string> EmployeeContacts
        {
            get { return this.employeeContacts; }
            set { this.SetProperty(ref this.employeeContacts, value); }
        }

        public void OnNavigatedTo(NavigationParameters parameters)
        {
            // A value of another type makes either cast throw InvalidCastException; a null value
            // is cast to null and clears the property.
            this.Employee = (Employee)parameters["employee"];
            this.EmployeeContacts = (IList<string>)parameters["employeecontacts"];
        }

        public void OnNavigatedFrom(NavigationParameters parameters)
        {
        }
    }
}
