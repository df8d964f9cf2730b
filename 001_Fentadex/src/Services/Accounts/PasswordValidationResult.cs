using System;

namespace Fentadex.Services.Accounts
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Password validation result.
    /// </summary>
    [SuppressMessage("Microsoft.Design", "CA1714:FlagsEnumsShouldHavePluralNames")]
    [Flags]
    public enum PasswordValidationResult
    {
        /// <summary>
        /// The length not met.
        /// </summary>
        [SuppressMessage("Microsoft.Naming", "CA1709:IdentifiersShouldBeCasedCorrectly", MessageId = "LengthNotMet")]
        LengthNotMet = 1, 

        /// <summary>
        /// The one nonletterordigit.
        /// </summary>
        OneNonLetterOrDigitCharacter = 2, 

        /// <summary>
        /// The one digit.
        /// </summary>
        AtLeastOneDigit = 4, 

        /// <summary>
        /// The atleastonelowercase.
        /// </summary>
        AtLeastOneLowercase = 8, 
    }
}
