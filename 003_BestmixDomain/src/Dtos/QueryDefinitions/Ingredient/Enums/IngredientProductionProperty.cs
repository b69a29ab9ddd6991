using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;

/// <summary>
/// Availability is the only option, and it is declared as the base NorrorelEnum type.
/// </summary>
public class IngredientProductionProperty : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Availability")] public static NorrorelEnum Availability;
    public NorrorelTranslateToken TranslateToken { get; set; }
}
