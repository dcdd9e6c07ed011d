/*
 * Matches Uri keys by their safe-unescaped HTTP request URL, compared ordinally.
 */
using System;
using System.Collections.Generic;

namespace BestHTTP.Caching
{
    public sealed class UriComparer : IEqualityComparer<Uri>
    {
        public bool Equals(Uri x, Uri y)
        {
            return Uri.Compare(x, y, UriComponents.HttpRequestUrl, UriFormat.SafeUnescaped, StringComparison.Ordinal) == 0;
        }

        /// <summary>
        /// Hashes the same string that Equals compares, so equal URIs hash alike.
        /// </summary>
        public int GetHashCode(Uri uri)
        {
            return uri.GetComponents(UriComponents.HttpRequestUrl, UriFormat.SafeUnescaped).GetHashCode();
        }
    }
}
