namespace Fentadex.Views
{
    /// <summary>
    /// Menu page item type.
    /// </summary>
    public enum MenuPageItemType
    {
        /// <summary>
        /// Regular.
        /// </summary>
        Regular, 

        /// <summary>
        /// Small.
        /// </summary>
        Small, 
    }
}
