/*
 * Gives the string a Uri was built from, or null when the Uri is null.
 */
using System;

namespace Dranetia.Phoenix.Common.Extensions
{
    public static class UriExtensions
    {
        public static string ToUncorruptedString(this Uri uri)
        {
            return uri?.OriginalString;
        }
    }
}
