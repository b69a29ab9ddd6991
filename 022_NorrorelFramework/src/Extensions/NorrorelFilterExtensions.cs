/*
 * Wraps an existing filter in AND nodes that also hide entities whose BlockedBySecurity is not
 * false, entities whose HasReadPermission is not true, and entities with Id -1 or -2. The generic
 * overload applies both security conditions. The Type overload applies each one only when itemType
 * implements the matching interface, so it can return the input filter unchanged. Each helper
 * returns a new filter with the incoming filter as its first operand.
 */
using System;
using System.Linq.Expressions;
using Norrorel.Framework.DomainObjectInterfaces;
using Norrorel.Framework.DynamicQueries;

namespace Norrorel.Framework.Extensions
{
    public static class NorrorelFilterExtensions
    {
        public static NorrorelFilter<T> WithEntitiesBlockedBySecurityHidden<T>(this NorrorelFilter<T> filter)
            where T : ISecurityItem, ICanBeBlockedBySecurity
        {
            // Applying the blocked check first gives the shape And(And(filter, notBlocked),
            // hasReadPermission).
            filter = ApplyCanBeBlockedBySecurity<T>(filter);
            filter = ApplySecurityItem<T>(filter);
            return filter;
        }

        public static INorrorelFilter WithEntitiesBlockedBySecurityHidden(this INorrorelFilter filter, Type itemType)
        {
            if (itemType.Is<ICanBeBlockedBySecurity>())
            {
                filter = ApplyCanBeBlockedBySecurity<ICanBeBlockedBySecurity>(filter);
            }

            if (itemType.Is<ISecurityItem>())
            {
                filter = ApplySecurityItem<ISecurityItem>(filter);
            }

            return filter;
        }

        private static NorrorelFilter<T> ApplyCanBeBlockedBySecurity<T>(INorrorelFilter filter)
            where T : ICanBeBlockedBySecurity
        {
            var param = Expression.Parameter(typeof(T), "x");

            // The property access is built by hand. The parameter is cast to
            // ICanBeBlockedBySecurity and the result is boxed to object, so the lambda is a
            // Func<T, object> for any T, including the interface itself when called from the Type
            // overload.
            var blockedBySecurityExpression = new NorrorelFilter<T>(
                    Expression.Lambda<Func<T, object>>(
                        Expression.Convert(
                            Expression.Property(Expression.Convert(param, typeof(ICanBeBlockedBySecurity)),
                                typeof(ICanBeBlockedBySecurity).GetProperty(nameof(ICanBeBlockedBySecurity.BlockedBySecurity)).GetMethod),
                            typeof(object)),
                        param),
                    NorrorelFilterOperator.Equals, false);

            return new NorrorelFilter<T>(NorrorelBooleanOperator.And, filter, blockedBySecurityExpression);
        }

        private static NorrorelFilter<T> ApplySecurityItem<T>(INorrorelFilter filter)
            where T : ISecurityItem
        {
            // The condition is typed on ISecurityItem, while the AND node that wraps it is typed
            // on T.
            var securityItemFilter = new NorrorelFilter<ISecurityItem>(x => x.HasReadPermission, NorrorelFilterOperator.Equals, true);
            return new NorrorelFilter<T>(NorrorelBooleanOperator.And, filter, securityItemFilter);
        }

        public static INorrorelFilter WithSystemEntitiesHidden(this INorrorelFilter filter)
        {
            var condition1 = new NorrorelFilter<IHasId>(x => x.Id, NorrorelFilterOperator.NotEquals, -1);
            var condition2 = new NorrorelFilter<IHasId>(x => x.Id, NorrorelFilterOperator.NotEquals, -2);
            return new NorrorelFilter<IHasId>(NorrorelBooleanOperator.And, filter, condition1, condition2);
        }
    }
}
