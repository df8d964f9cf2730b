namespace Fentadex.Services.Text
{
    /// <summary>
    /// Document.
    /// </summary>
    public interface IDocument
    {
        /// <summary>
        /// Gets the content.
        /// </summary>
        /// <returns>The content.</returns>
        string GetContent();
    }
}
