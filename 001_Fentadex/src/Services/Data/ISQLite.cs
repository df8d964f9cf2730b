using SQLite.Net.Async;

namespace Fentadex.Services.Data
{
    /// <summary>
    /// SQLite service.
    /// </summary>
    public interface ISQLite
    {
        /// <summary>
        /// Gets the connection.
        /// </summary>
        /// <returns>The async server connection.</returns>
        SQLiteAsyncConnection GetConnection();
    }
}
