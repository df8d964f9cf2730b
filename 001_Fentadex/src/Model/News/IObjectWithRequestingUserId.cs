namespace Fentadex.Model.News
{
    /// <summary>
    /// Type that is equipped with a property to record the requesting user id.
    /// </summary>
    public interface IObjectWithRequestingUserId
    {
        /// <summary>
        /// Gets or sets the requesting user id.
        /// </summary>
        string RequestingUserId { get; set; }
    }
}
