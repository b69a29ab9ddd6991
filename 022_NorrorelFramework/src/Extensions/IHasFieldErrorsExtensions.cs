/*
 * Forwards field-error operations on an entity to its FieldErrors collection, always passing the
 * entity itself as the owner argument.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Norrorel.Framework.Extensions
{
    public static class IHasFieldErrorsExtensions
    {
        public static void AddError(this IHasFieldErrors entity, string field, NorrorelTranslateToken error)
        {
            // Wraps the bare token in a TokenWithParameters so both overloads funnel into the same
            // FieldErrors.AddError call.
            entity.AddError(field, new TokenWithParameters(error));
        }

        public static void AddError(this IHasFieldErrors entity, string field, TokenWithParameters error)
        {
            entity.FieldErrors.AddError(entity, field, error);
        }

        public static DomainObjects.NorrorelFieldErrors GetUniqueErrors(this IHasFieldErrors entity)
        {
            return entity.FieldErrors.GetUniqueErrors(entity);
        }

    }
}
