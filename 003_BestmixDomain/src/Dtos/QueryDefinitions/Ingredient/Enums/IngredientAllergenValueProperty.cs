/*
 * Lists the allergen value properties as static fields of a NorrorelEnum subclass, each tagged
 * with the default translation used as its label. They run from presence and percentage through
 * cross-contamination to particulate amounts.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;

public class IngredientAllergenValueProperty : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Present")] public static IngredientAllergenValueProperty Present;
    [DefaultTranslation("%")] public static IngredientAllergenValueProperty Percentage;
    [DefaultTranslation("Value")] public static IngredientAllergenValueProperty Value;
    [DefaultTranslation("Cross-contamination (CC)")] public static IngredientAllergenValueProperty CrossContamination;
    [DefaultTranslation("Max CC value")] public static IngredientAllergenValueProperty MaxCCValue;
    [DefaultTranslation("Particulate %")] public static IngredientAllergenValueProperty ParticulatePercentage; 
    [DefaultTranslation("Particulate value (g)")] public static IngredientAllergenValueProperty ParticulateValue;
    /// <summary>
    /// Instance-level token exposed through IHasTranslateToken; it is separate from the static
    /// DefaultTranslation texts above.
    /// </summary>
    public NorrorelTranslateToken TranslateToken { get; set; }
}
