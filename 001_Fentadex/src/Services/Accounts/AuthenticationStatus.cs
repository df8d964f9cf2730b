namespace Fentadex.Services.Accounts
{
    /// <summary>
    /// Authentication status.
    /// <para>
    /// Simple status indicating the group of authentication success, 
    /// the time when the login data cannot be used anymore and primitive data.
    /// </para>
    /// </summary>
    public enum AuthenticationStatus
    {
        /// <summary>
        /// Not authenticated.
        /// </summary>
        NotAuthenticated, 

        /// <summary>
        /// Can renew auth token.
        /// </summary>
        CanRenewAuthToken, 

        /// <summary>
        /// Successfully logged in and authenticated.
        /// </summary>
        Authenticated, 
    }
}
