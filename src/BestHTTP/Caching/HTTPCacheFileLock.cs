using System;

namespace BestHTTP.Caching
{
    // These are internal class so we don't have to lock to global lock object
    // inside the HTTPCacheService. The goal is that any thread should be blocked
    // only when they want to access the same resource, others should not waste their time.
    internal sealed class HTTPCacheFileLock
    {
        static System.Collections.Generic.Dictionary<Uri, object> FileLocks = new System.Collections.Generic.Dictionary<Uri, object>();
        static object SyncRoot = new object();

        /// <summary>
        /// Returns the same object for a Uri until Remove or Clear is called, and creates it on
        /// first request. Callers lock on it to serialize access to that one cache entry.
        /// </summary>
        internal static object Acquire(Uri uri)
        {
            lock (SyncRoot)
            {
                object locker;
                if (!FileLocks.TryGetValue(uri, out locker))
                    FileLocks.Add(uri, locker = new object());

                return locker;
            }
        }

        internal static void Remove(Uri uri)
        {
            lock (SyncRoot)
            {
                // Removing a Uri with no lock is a no-op.
                if (FileLocks.ContainsKey(uri))
                    FileLocks.Remove(uri);
            }
        }

        internal static void Clear()
        {
            lock (SyncRoot)
                FileLocks.Clear();
        }
    }
}
