using System;

namespace BestHTTP.Caching
{
    public sealed class HTTPCacheMaintananceParams
    {
        /// <summary>
        /// The plugin will delete all files that older than this value.
        /// </summary>
        public TimeSpan DeleteOlder { get; private set; }

        /// <summary>
        /// The plugin will delete sorted by last access time files while the total size of cached files are greather than this value.
        /// </summary>
        public UInt64 MaxCacheSize { get; private set; }

        /// <summary>
        /// Both limits are fixed once constructed. MaxCacheSize is unsigned, so it cannot be
        /// negative.
        /// </summary>
        public HTTPCacheMaintananceParams(TimeSpan deleteOlder, UInt64 maxCacheSize)
        {
            this.DeleteOlder = deleteOlder;
            this.MaxCacheSize = maxCacheSize;
        }
    }
}
