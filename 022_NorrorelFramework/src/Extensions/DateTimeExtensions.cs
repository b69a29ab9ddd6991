/*
 * Parses an object's text as a DateTime; null or unparsable input gives null.
 */
using System;

namespace Norrorel.Framework.Extensions
{
    public static class DateTimeExtensions
    {
        public static DateTime? ToNullableDateTime(this object value) =>
            DateTime.TryParse(value?.ToString(), out DateTime parsed) ? parsed: null;

    }
}
