/*
 * Enumerates whether a recipe is used as a main recipe or as a sub recipe, each with a default
 * translation text and a settable TranslateToken.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;

public class RecipeUsedAs : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Main recipe")] public static RecipeUsedAs MainRecipe;
    [DefaultTranslation("Sub recipe")] public static RecipeUsedAs SubRecipe;

    public NorrorelTranslateToken TranslateToken { get; set; }
}
