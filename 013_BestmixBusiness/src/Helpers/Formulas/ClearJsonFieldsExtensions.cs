using System;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using Norrorel.Framework.Extensions;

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
            var properties = fields.Select(field => field.PropertyInfo()).ToList();
            foreach (var item in items)
            {
                foreach (var property in properties)
                {
                    property.SetValue(item, null);
                }
            }
        }
    }
}
