using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;

namespace Bestmix.Business.Helpers.Formulas
{
    /// <summary>
    /// Resets stored fields on every item of a blob collection.
    /// </summary>
    public static class ClearJsonFieldsExtensions
    {
        /// <summary>
        /// Sets each given property back to its default (null for the nullable values) on every item.
        /// </summary>
        public static void ClearJsonFields<T>(this IEnumerable<T> items, params Expression<Func<T, object?>>[] fields)
        {
            var properties = fields.Select(GetProperty).ToList();
            foreach (var item in items)
            {
                foreach (var property in properties)
                {
                    property.SetValue(item, null);
                }
            }
        }

        private static PropertyInfo GetProperty<T>(Expression<Func<T, object?>> field)
        {
            // A value-type property arrives boxed in a Convert node.
            var body = field.Body is UnaryExpression unary ? unary.Operand : field.Body;
            return (PropertyInfo)((MemberExpression)body).Member;
        }
    }
}
