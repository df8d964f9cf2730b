/*
 * Checks a password against configurable length and character-class rules. It returns a single
 * IdentityResult whose one error string joins every rule that failed. Character classes are tested
 * against ASCII ranges only.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Resources;
using System.Globalization;

namespace Fentadex.Services.Accounts
{
    public class PasswordValidator
    {
        public PasswordValidator()
        {
        }

        public int RequiredLength { get; set; }

        public bool RequireNonLetterOrDigit { get; set; }

        public bool RequireLowercase { get; set; }

        public bool RequireUppercase { get; set; }

        public bool RequireDigit { get; set; }

        /// <summary>
        ///     Validates a password.
        /// </summary>
        /// <param name="item">The password to validate.</param>
        /// <returns>An <see cref="IdentityResult"/> describing the outcome.</returns>
        public IdentityResult Validate(string item)
        {
            if (item == null)
            {
                throw new ArgumentNullException("item");
            }
            var errors = new List<string>();
            // RequiredLength defaults to 0, so by default only empty or all-whitespace passwords
            // fail here. For example, with RequiredLength 8 and "abc", the error reads "Password
            // must be at least 8 characters."
            if (string.IsNullOrWhiteSpace(item) || item.Length < RequiredLength)
            {
                errors.Add(string.Format(CultureInfo.CurrentCulture, "Password must be at least {0} characters.", RequiredLength));
            }
            // The checks below still run after a length failure, so all problems are reported at
            // once.
            var chars = item.ToCharArray();
            // All returns true on an empty array, so an empty password also fails every enabled
            // class rule. An accented letter such as 'é' counts as a non-letter-or-digit here.
            if (RequireNonLetterOrDigit && chars.All(IsLetterOrDigit))
            {
                errors.Add("Passwords must have at least one non letter or digit character.");
            }
            if (RequireDigit && chars.All(c => !IsDigit(c)))
            {
                errors.Add("Passwords must have at least one digit (0-9).");
            }
            if (RequireLowercase && chars.All(c => !IsLower(c)))
            {
                errors.Add("Passwords must have at least one lowercase (a-z).");
            }
            if (RequireUppercase && chars.All(c => !IsUpper(c)))
            {
                errors.Add("Passwords must have at least one uppercase (A-Z)");
            }
            if (errors.Count == 0)
                return IdentityResult.Success;

            // The messages are joined with spaces, so Errors holds one combined string rather than
            // one entry per rule.
            return IdentityResult.Failed(string.Join(" ", errors));
        }
        public bool IsDigit(char c)
        {
            return c >= '0' && c <= '9';
        }

        public bool IsLower(char c)
        {
            return c >= 'a' && c <= 'z';
        }

        public bool IsUpper(char c)
        {
            return c >= 'A' && c <= 'Z';
        }

        /// <summary>
        /// Only the ranges A-Z, a-z and 0-9 count, unlike char.IsLetterOrDigit.
        /// </summary>
        public bool IsLetterOrDigit(char c)
        {
            return IsUpper(c) || IsLower(c) || IsDigit(c);
        }
    }
}
