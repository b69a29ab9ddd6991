/*
 * Names the composition fields a recipe audit can report as changed; Scrap is the only member,
 * labeled "Scrap" by default.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.AuditTrail.Records.Recipe.Enums
{
    public class AuditRecipeCompositionChangeField : NorrorelEnum, IHasTranslateToken
    {
		[DefaultTranslation("Scrap")]
        public static AuditRecipeCompositionChangeField Scrap;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
