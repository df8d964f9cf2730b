using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

namespace Fentadex.Services
{
    /// <summary>
    /// The one place the app reports usage events and errors; written to the debug output.
    /// </summary>
    public static class AnalyticsFacade
    {
        public static void Track(string trackIdentifier, IDictionary<string, string> table = null)
        {
            Debug.WriteLine("Track: {0} {1}", trackIdentifier,
                table == null ? string.Empty : string.Join(", ", table.Select(x => x.Key + "=" + x.Value)));
        }

        public static void ReportException(Exception exception)
        {
            Debug.WriteLine("Exception: {0}", exception);
        }
    }
}
