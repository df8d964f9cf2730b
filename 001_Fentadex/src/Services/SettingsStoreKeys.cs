using System;

namespace Fentadex.Services
{
    /// <summary>
    /// Key names under which values are kept in the settings store.
    /// </summary>
    public static class SettingsStoreKeys
    {
        /// <summary>
        /// Every key shares the "Fentadex." prefix; renaming one makes stored values unreachable.
        /// </summary>
        public const String AuthToken = "Fentadex.AuthToken";

        public const String LastUserSyncTimestamp = "Fentadex.LastUserSyncTimestamp";

        public const string ActivationFlowCompleted = "Fentadex.ActivationFlowCompleted";
    }
}
