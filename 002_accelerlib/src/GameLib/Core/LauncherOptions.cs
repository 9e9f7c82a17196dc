using System;

namespace accelerlib.GameLib.Core {
    /// <summary>
    /// Options passed to the game launcher.
    /// </summary>
    public class LauncherOptions {

        /// <summary>
        /// The time before a query to the Web API times out.
        /// </summary>
        /// <remarks>
        /// Note web have not currently implemented this API.
        /// </remarks>
        public TimeSpan? OnlineQueryTimeout { get; init; }

        /// <summary>
        /// Whether the launcher should load locally cached game metadata.
        /// </summary>
        /// <remarks>
        /// This value defaults to true, so this MUST be set to false if you do not want to use the game caches.
        /// </remarks>
        public bool LoadLocalCatalogData { get; init; } = true;

        /// <summary>
        /// Whether the launcher should search the game configuration store.
        /// </summary>
        /// <remarks>
        /// This value defaults to true, so this MUST be set to false if you do not want to load games from the configuration store.
        /// At least this, or <see cref="SearchExecutables"/> must be true.
        /// </remarks>
        public bool SearchGameConfigStore { get; init; } = true;

        /// <summary>
        /// Whether the launcher should query Web for game metadata.
        /// </summary>
        /// <remarks>
        /// This value defaults to true, so this MUST be set to false if you do not want to use web data.
        /// </remarks>
        public bool QueryOnlineData { get; init; } = true;

        /// <summary>
        /// Whether the launcher should search the game directories.
        /// </summary>
        /// <remarks>
        /// This value defaults to true, so this MUST be set to false if you do not want to detect games based on executables.
        /// At least this, or <see cref="SearchGameConfigStore"/> must be true.
        /// </remarks>
        public bool SearchExecutables { get; init; } = true;
    }
}
