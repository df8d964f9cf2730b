using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using Fentadex.Services.Accounts;

namespace Fentadex.Helpers
{
    public static class EmployeeHelper
    {
        /// <summary>
        /// Looks the email address or phone number up on the server; an unknown one fails with an
        /// HttpRequestException (404). The server only says that the account exists, so no employee
        /// record still waiting for its account comes back: Item1 is null, and activation goes on
        /// with the code from the welcome message.
        /// </summary>
        public static async Task<Tuple<Employee, IList<string>>> CheckIfEmployeeExists(string emailOrPhoneNumber)
        {
            await AuthApi.FindAccountAsync(emailOrPhoneNumber);
            return Tuple.Create<Employee, IList<string>>(null, null);
        }
    }

    /// <summary>
    /// A company employee; AccountStatus is null while the employee has no account yet.
    /// </summary>
    public class Employee
    {
        public string FullName { get; set; }

        public string AccountStatus { get; set; }
    }
}
