/*
 * Enumerates the kinds of material a recipe composition entry can refer to: ingredient, recipe or
 * product master. Each value has a default translation text and a settable TranslateToken.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;

public class RecipeCompositionMaterialType : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Ingredient")]
    public static RecipeCompositionMaterialType Ingredient;

    [DefaultTranslation("Recipe")]
    public static RecipeCompositionMaterialType Recipe;

    [DefaultTranslation("Product master")]
    public static RecipeCompositionMaterialType ProductMaster;

    public NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// Returns a new instance that carries this value's TranslateToken and Name, so a caller can
    /// change the clone's TranslateToken without altering the shared static value.
    /// </summary>
    public RecipeCompositionMaterialType ToNonStaticCloneForTranslation()
    {
        RecipeCompositionMaterialType clone = new RecipeCompositionMaterialType()
        {
            TranslateToken = TranslateToken
        };

        clone.InternalSetName(Name);
        return clone;
    }
}
