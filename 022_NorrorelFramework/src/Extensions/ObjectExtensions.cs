using System.Reflection;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Exceptions;

namespace Norrorel.Framework.Extensions;

public static class ObjectExtensions
{
    /// <summary>
    /// A null obj fails the type test, so it throws even when T is a reference type.
    /// </summary>
    public static T Cast<T>(this object obj)
    {
        if (!(obj is T))
            throw new NorrorelException(NorrorelExceptionCode.ToRefactor, $"Cannot cast {obj} to {typeof(T).Name}");

        return (T)obj;
    }

    /// <summary>
    /// Soft cast: null when obj is null or not a T.
    /// </summary>
    public static T As<T>(this object obj) where T : class
    {
        return obj as T;
    }

    public static object InvokeGenericMethod(this object obj,  string methodName, Type[] genericTypes, object[] arguments = null)
    {
        // GetMethod looks up public members by name only, so an overloaded name throws
        // AmbiguousMatchException.
        return obj.GetType().GetMethod(methodName)
            .MakeGenericMethod(genericTypes)
            .Invoke(obj, arguments);
    }
    
    /// <summary>
    ///     Checks if currect object equals to one of the items.
    /// </summary>
    public static bool IsIn<T>(this T item, params T[] items)
    {
        // Matching uses the default equality for T.
        return items.Contains(item);
    }

    /// <summary>
    ///     Passes the item to the function and returns its result, so a value can be used inside one expression.
    /// </summary>
    public static TResult Pipe<T, TResult>(this T item, Func<T, TResult> function)
    {
        return function(item);
    }

    public static bool CanSetProperty(this object? obj, string propertyName)
    {
        PropertyInfo? property = obj?.GetType().GetProperty(propertyName);
        // A null object, a missing property or a read-only property all give false.
        bool canSet = property?.CanWrite is true;
        return canSet;
    }

    /// <summary>
    ///     Allows to convert object on the fly as long as predicate condition is met.
    /// </summary>
    public static T Convert<T>(this T item, Predicate<T> condition, Func<T, T> convert)
    {
        // The item is returned unchanged when the condition fails.
        if (!condition(item))
            return item;
        return convert(item);
    }
}
