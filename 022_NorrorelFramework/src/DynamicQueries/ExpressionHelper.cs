using System;
using System.Linq.Expressions;
using Norrorel.Framework.Extensions;

namespace Norrorel.Framework.DynamicQueries
{
    /// <summary>
    /// Builds a filter on a list type from a property of an interface the list type implements, for example
    /// CreateFilter&lt;TList, bool, ISecurityItem&gt;(x =&gt; x.HasReadPermission, NorrorelFilterOperator.Equal, true).
    /// </summary>
    public static class ExpressionHelper
    {
        public static INorrorelFilter CreateFilter<T, TValue, TInterface>(Expression<Func<TInterface, TValue>> filterProperty, NorrorelFilterOperator operation, TValue filterValue)
        {
            var filter = new NorrorelFilter<T>();
            // The property is taken by its path, so it resolves on T like a name.
            filter.AddFilterField(NorrorelBooleanOperator.And, filterProperty.PropertyPath(), operation, filterValue);
            return filter;
        }
    }
}
