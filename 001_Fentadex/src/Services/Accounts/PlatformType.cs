namespace Fentadex.Services.Accounts
{
    using System.Diagnostics.CodeAnalysis;

    /// <summary>
    /// Platform type.
    /// </summary>
    public enum PlatformType
    {
        /// <summary>
        /// The apple.
        /// </summary>
        Apple, 

        /// <summary>
        /// The google.
        /// </summary>
        Google, 
    }
}
