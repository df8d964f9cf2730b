/*
 * Reports the outcome of an account operation as a success flag plus a list of error messages.
 * Failure results never have a null list, and success results have an empty one. Callers read
 * Succeeded first and show Errors only when it is false.
 */
using System.Collections.Generic;

namespace Fentadex.Services.Accounts
{
    public class IdentityResult
    {
        private static readonly IdentityResult success = new IdentityResult(true);
        /// <summary>
        /// The cast is needed to pick the IEnumerable overload. Without it, a string[] argument
        /// would bind back to this same params constructor.
        /// </summary>
        public IdentityResult(params string[] errors) : this((IEnumerable<string>)errors)
        {
        }

        public IdentityResult(IEnumerable<string> errors)
        {
            // A null list is swapped for a generic message, so Errors is never null on a failure.
            if (errors == null)
            {
                errors = new[] { "An unknown failure has occurred." };
            }
            Succeeded = false;
            Errors = errors;
        }

        public IdentityResult(bool success)
        {
            Succeeded = success;
            Errors = new string[0];
        }

        public bool Succeeded { get; private set; }

        public IEnumerable<string> Errors { get; private set; }

        /// <summary>
        /// Every success shares this one instance.
        /// </summary>
        public static IdentityResult Success => success;

        public static IdentityResult Failed(params string[] errors)
        {
            return new IdentityResult(errors);
        }
    }
}
