/*
 * Every general check ends in That, which throws NorrorelException with code Internal. When the
 * caller passes no message, each check supplies its own default, so the exception always gets a
 * text. The Argument checks instead throw the standard argument exceptions, naming the parameter.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Exceptions;

/// <summary>
/// Checks of conditions the code relies on; a failed check throws a NorrorelException with code
/// Internal and the given message.
/// </summary>
public static class Ensure
{
    public static void That(bool condition, string message = null)
    {
        if (!condition)
        {
            // A null message becomes "Condition failed".
            throw new NorrorelException(NorrorelExceptionCode.Internal, message ?? "Condition failed");
        }
    }

    public static void Not(bool condition, string message = null)
    {
        That(!condition, message);
    }

    public static void NotNull(object value, string message = null)
    {
        That(value != null, message ?? "Value must not be null");
    }

    /// <summary>
    /// Runs exactly the same check as NotNull.
    /// </summary>
    public static void IsNotNull(object value, string message = null)
    {
        NotNull(value, message);
    }

    public static void NotNullOrEmpty(string value, string message = null)
    {
        // Both null and "" fail.
        That(!string.IsNullOrEmpty(value), message ?? "Value must not be null or empty");
    }

    public static void Equal<T>(T value, T expected, string message = null)
    {
        // EqualityComparer<T>.Default uses IEquatable<T> where the type implements it. For
        // example, Equal(3, 4) throws with "'3' should equal '4'".
        That(EqualityComparer<T>.Default.Equals(value, expected), message ?? $"'{value}' should equal '{expected}'");
    }

    public static void NotEqual<T>(T value, T notExpected, string message = null)
    {
        That(!EqualityComparer<T>.Default.Equals(value, notExpected), message ?? $"'{value}' should not equal '{notExpected}'");
    }

    /// <summary>
    /// Checks of method arguments; they throw the standard argument exceptions.
    /// </summary>
    public static class Argument
    {
        public static void NotNull(object value, string paramName)
        {
            if (value == null)
            {
                throw new ArgumentNullException(paramName);
            }
        }

        public static void NotNullOrEmpty(string value, string paramName)
        {
            // This check comes first, so a null throws ArgumentNullException before Length is
            // read. Only "" reaches the ArgumentException.
            NotNull(value, paramName);
            if (value.Length == 0)
            {
                throw new ArgumentException("Value must not be empty", paramName);
            }
        }
    }
}
