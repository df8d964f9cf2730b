/*
 * Holds the fixed user-facing texts of the activation pages as string constants, grouped by role
 * into nested classes for page titles, messages, message titles and buttons.
 */
namespace Fentadex
{
    /// <summary>
    /// Texts shown by the activation pages.
    /// </summary>
    public static class Resources
    {
        /// <summary>
        /// Being const, each string is copied into its callers when they compile, so a changed text
        /// reaches other assemblies only after they are rebuilt.
        /// </summary>
        public static class PageTitles
        {
            public const string Working = "Working...";
        }

        public static class Messages
        {
            public const string DuplicateNameExceptionMessage = "More than one account matches this email address or phone number. Please contact your administrator.";

            public const string ExceptionMessage = "We couldn't find your account. Please check your email address or phone number and try again.";
        }

        public static class MessageTitles
        {
            public const string Oops = "Oops";
        }

        public static class Buttons
        {
            public const string OK = "OK";
        }
    }
}
