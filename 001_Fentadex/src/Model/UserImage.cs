namespace Fentadex.Model
{
    /// <summary>
    /// Plain data holder. PostAsync fills only Id and FileName, so the other properties keep their
    /// defaults (null, zero or false) until something else sets them.
    /// </summary>
    public class UserImage
    {
        /// <summary>
        /// Gets or sets the Id of the user image.
        /// </summary>
        public string Id { get; set; }

        /// <summary>
        /// Gets or sets the FileName of the user image.
        /// </summary>
        public string FileName { get; set; }

        /// <summary>
        /// Gets or sets if the user image is the original or the rendered image.
        /// </summary>        
        public bool IsOriginal { get; set; }

        /// <summary>
        /// Gets or sets the width of the user image.
        /// </summary>
        public int Width { get; set; }

        /// <summary>
        /// Gets or sets the height of the user image.
        /// </summary>
        public int Height { get; set; }

        /// <summary>
        /// Gets or sets the blob name of the user image.
        /// </summary>
        public string BlobName { get; set; }

        /// <summary>
        /// Gets or sets the rendered blob URL for the user image.
        /// </summary>
        public string RenderedBlobUrl { get; set; }
    }
}
