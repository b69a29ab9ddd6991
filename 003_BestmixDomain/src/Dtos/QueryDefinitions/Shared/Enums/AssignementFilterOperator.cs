/*
 * Defines the two assignment operators a filter can use, assigned and not assigned, each with
 * default display text and a translate token property.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums
{
    public class AssignementFilterOperator : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Assigned")]
        public static AssignementFilterOperator Assigned;

        [DefaultTranslation("Not assigned")]
        public static AssignementFilterOperator NotAssigned;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
