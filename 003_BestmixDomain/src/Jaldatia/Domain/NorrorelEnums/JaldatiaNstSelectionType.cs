using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Jaldatia.Domain.NorrorelEnums
{
    /// <summary>
    /// Selection scopes. There are no typed lookup helpers here, so callers use the base methods.
    /// </summary>
    public class JaldatiaNstSelectionType : NorrorelEnum, IHasTranslateToken
    {
        [DefaultTranslation("Per nutrient selection table")]
        public static JaldatiaNstSelectionType PerNutrientSelectionTable;        

        [DefaultTranslation("Per folder")]
        public static JaldatiaNstSelectionType PerFolder;

        public NorrorelTranslateToken TranslateToken { get; set; }
    }
}
