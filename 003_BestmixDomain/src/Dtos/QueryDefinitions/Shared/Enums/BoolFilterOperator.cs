/*
 * Defines the equality and inequality operators for boolean filters, each with default display
 * text, and a helper that lists both.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums
{
    public class BoolFilterOperator : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Equals")]
        public static BoolFilterOperator EqualsBoolean;

        [DefaultTranslation("Does not equal")]
        public static BoolFilterOperator DoesNotEqual;

        public NorrorelTranslateToken TranslateToken { get; set; }

        /// <summary>
        /// Builds a new list each call, with equals first and then does-not-equal, so callers can
        /// change it without touching the static fields.
        /// </summary>
        public static List<BoolFilterOperator> GetBooleanOperators()
        {
            return new List<BoolFilterOperator>()
            {
                EqualsBoolean,
                DoesNotEqual,
            };
        }
    }
}
