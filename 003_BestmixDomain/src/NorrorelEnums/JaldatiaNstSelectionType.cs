/*
 * Declares two selection modes with default display texts and a translate token. No typed wrappers
 * exist here, so lookups go through the generic NorrorelEnum.GetByName and GetAll forms with this
 * type as argument.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums
{
    public class BestmixNstSelectionType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Per nutrient selection table")]
        public static BestmixNstSelectionType PerNutrientSelectionTable;        

        [DefaultTranslation("Per folder")]
        public static BestmixNstSelectionType PerFolder;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
