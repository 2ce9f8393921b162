/*
 * Extension helpers that join a sequence into one delimited string and run an async action over
 * every item.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

namespace Dranetia.Phoenix.Common.Extensions
{
    public static class EnumerableExtensions
    {
        public static string ToDelimitedString<T>(this IEnumerable<T> source, string delimiter)
        {
            return string.Join(delimiter, source);
        }

        public static Task ForEachTask<T>(this IEnumerable<T> source, Func<T, Task> action)
        {
            // WhenAll enumerates the sequence, starting every action at once, and its task faults
            // if any one of them faults.
            return Task.WhenAll(source.Select(action));
        }
    }
}
