using System;
using Optional;

namespace Sellaza.Core;

/// <summary>
/// Calls an observer and hands back what it threw instead of letting it unwind the caller.
/// </summary>
public static class ObserverExtensions
{
    public static Option<Exception> OnNextSafe<T>(this IObserver<T> observer, T value)
    {
        try
        {
            observer.OnNext(value);
            return Option.None<Exception>();
        }
        catch (Exception e)
        {
            return Option.Some(e);
        }
    }

    public static Option<Exception> OnCompletedSafe<T>(this IObserver<T> observer)
    {
        try
        {
            observer.OnCompleted();
            return Option.None<Exception>();
        }
        catch (Exception e)
        {
            return Option.Some(e);
        }
    }
}
