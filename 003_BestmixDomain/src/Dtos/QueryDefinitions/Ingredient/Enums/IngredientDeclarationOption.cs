/*
 * Names four declaration aspects an ingredient query can address (ingredient, category, origin and
 * allergen) as NorrorelEnum static fields. The labels come from the DefaultTranslation attributes,
 * which are shorter than the field names for origin and allergen.
 */
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Ingredient.Enums;

public class IngredientDeclarationOption : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Declaration ingredient")] public static IngredientDeclarationOption DeclarationIngredient;
    [DefaultTranslation("Declaration category")] public static IngredientDeclarationOption DeclarationCategory;
    [DefaultTranslation("Origin")] public static IngredientDeclarationOption DeclarationOrigins;
    [DefaultTranslation("Allergen")] public static IngredientDeclarationOption DeclarationAllergens;
    public NorrorelTranslateToken TranslateToken { get; set; }
}
