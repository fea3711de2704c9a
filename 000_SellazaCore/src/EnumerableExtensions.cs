/*
 * Wraps one value as a lazy sequence that yields it once.
 */
using System.Collections.Generic;

namespace Sellaza.Core;

public static class EnumerableExtensions
{
    public static IEnumerable<T> ToSingleItemEnumerable<T>(this T item)
    {
        yield return item;
    }
}
