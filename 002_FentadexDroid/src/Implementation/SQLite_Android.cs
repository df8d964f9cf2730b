using System.IO;
using Fentadex.Services.Data;
using SQLite.Net.Async;
using Xamarin.Forms;

[assembly: Dependency(typeof(Fentadex.Droid.Implementation.SQLite_Android))]

namespace Fentadex.Droid.Implementation
{
    /// <summary>
    /// The app's database, one file in the app's private data folder.
    /// </summary>
    public class SQLite_Android : ISQLite
    {
        public SQLiteAsyncConnection GetConnection()
        {
            var path = Path.Combine(Android.App.Application.Context.FilesDir.AbsolutePath, "Fentadex.db3");
            return new SQLiteAsyncConnection(path);
        }
    }
}
