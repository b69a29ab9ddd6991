/*
 * Names the two claim fields a recipe audit record can report as changed, declaration status and
 * calculated status, each labeled through DefaultTranslation and carrying a translate token.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe.Enums
{
    public class AuditRecipeClaimChangeField : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Declaration status")]
        public static AuditRecipeClaimChangeField DeclarationStatus;

        [DefaultTranslation("Calculated status")]
        public static AuditRecipeClaimChangeField CalculatedStatus;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
