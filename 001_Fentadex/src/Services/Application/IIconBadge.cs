namespace Fentadex.Services.Application
{
    /// <summary>
    /// Sets the icon badge
    /// </summary>
    public interface IIconBadge
    {
        /// <summary>
        /// Sets the number to be displayed near the icon.
        /// </summary>
        int Number { get; set; }
    }
}
