/*
 * Converts an audit timestamp to local time, but for an object flagged BlockedBySecurity it
 * returns the current NorrorelDateTime.UtcNow instead of the given value.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;
using System;

namespace Norrorel.Framework.Extensions
{
    public static class IHasAuditFieldsExtensions
    {
        public static DateTime ToLocalDateTimeSecure(this IHasAuditFields auditableObject, DateTime dateTime)
        {
            if (auditableObject is ICanBeBlockedBySecurity securedObject && securedObject.BlockedBySecurity)
                return NorrorelDateTime.UtcNow;

            return dateTime.ToLocalTime();
        }
    }
}
