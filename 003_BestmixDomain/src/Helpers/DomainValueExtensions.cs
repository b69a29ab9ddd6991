using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Linq.Expressions;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjects;
using Norrorel.Framework.NorrorelEnums;

namespace Norrorel.Framework.Extensions
{
    /// <summary>
    /// Comparison and setter helpers the domain objects call in extension form.
    /// </summary>
    public static class DomainValueExtensions
    {
        public static bool EqualsIgnoreCase(this string value, string other) =>
            string.Equals(value, other, StringComparison.OrdinalIgnoreCase);

        /// <summary>
        /// Two nulls are equal; a null never equals a value.
        /// </summary>
        public static bool NullableEquals<T>(this T? value, T? other) where T : struct =>
            Nullable.Equals(value, other);

        /// <summary>
        /// Removes trailing white space; leading white space stays.
        /// </summary>
        public static string TrimRight(this string value) => value.TrimEnd();

        public static double? AsNullableDouble(this int? value) => value;

        public static double? AsNullableDouble(this int value) => value;

        /// <summary>
        /// Stores the value and notifies the named property, unless the value is unchanged.
        /// </summary>
        public static void SetAndNotifyIfChanged<T>(this OverwritableObject target, string propertyName, ref T field, T value)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            target.NotifyOfPropertyChange(propertyName);
        }

        /// <summary>
        /// Stores the value and notifies the calling property, unless the value is unchanged.
        /// </summary>
        public static void SetAndNotifyIfDifferent<T>(this OverwritableObject target, ref T field, T value, [CallerMemberName] string propertyName = null)
        {
            if (EqualityComparer<T>.Default.Equals(field, value)) return;
            field = value;
            target.NotifyOfPropertyChange(propertyName);
        }

        /// <summary>
        /// Strings compare ordinally, so a change in casing alone is stored and notified.
        /// </summary>
        public static void SetAndNotifyIfDifferentString(this OverwritableObject target, ref string field, string value, [CallerMemberName] string propertyName = null)
        {
            if (string.Equals(field, value, StringComparison.Ordinal)) return;
            field = value;
            target.NotifyOfPropertyChange(propertyName);
        }

        /// <summary>
        /// Adds an error for the property the expression selects on the entity.
        /// </summary>
        public static void AddError<T>(this NorrorelFieldErrors errors, T entity, Expression<Func<T, object>> field, NorrorelTranslateToken error)
        {
            var body = field.Body is UnaryExpression unary ? unary.Operand : field.Body;
            errors.AddError(entity, ((MemberExpression)body).Member.Name, error);
        }

        /// <summary>
        /// Reads a stored setting written as the given data type; a missing value gives null.
        /// </summary>
        public static T? FromJson<T>(this string json, NorrorelDataType type) where T : struct
        {
            var value = json.FromJson(type);
            return value == null ? null : (T)Convert.ChangeType(value, typeof(T), System.Globalization.CultureInfo.InvariantCulture);
        }
    }
}
