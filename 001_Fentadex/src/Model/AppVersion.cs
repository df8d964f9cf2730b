/*
 * Holds an app version's identifier, major, minor and build numbers, and a required flag.
 */
using System;

namespace Fentadex.Model
{
    public class AppVersion
    {
        public AppVersion()
        {
        }

        public string Id { get; set; }

        public int Major { get; set; }

        public int Minor { get; set; }

        public int Build { get; set; }

        public bool IsRequired { get; set; }

        public Version ToVersion()
        {
            // System.Version throws if any of the three numbers is negative.
            return new Version(Major, Minor, Build);
        }
    }
}
