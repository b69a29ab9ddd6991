/*
 * Translatable choice of where an ingredient is used (recipe, active product, any product,
 * ration), limited by query definition type. GetForType defines the allowed options,
 * GetDefaultForType takes the first of them, and the IsDropdownVisible overloads show a picker
 * only when more than one option exists and the material is an ingredient.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Dtos.QueryDefinitions.Recipe.Enums;
using Bestmix.Domain.Dtos.QueryDefinitions.Ration.Enums;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;

public class UsageFilterOperator : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("In recipe")]
    public static UsageFilterOperator Recipe;

    [DefaultTranslation("In active product")]
    public static UsageFilterOperator ActiveProduct;

    [DefaultTranslation("In any product")]
    public static UsageFilterOperator AnyProduct;

    [DefaultTranslation("In ration")]
    public static UsageFilterOperator Ration;

    public NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// Recipe and used-in-recipe types get three options and rations get one; any other name throws
    /// ArgumentException, and so does every method below that calls this one.
    /// </summary>
    public static List<UsageFilterOperator> GetForType(BestmixQueryDefinitionType queryType)
    {
        return queryType.Name switch
        {
            "RecipeQueryDefinition" => new List<UsageFilterOperator>() { Recipe, ActiveProduct, AnyProduct },
            "RationQueryDefinition" => new List<UsageFilterOperator>() { Ration },
            "UsedInRecipeQueryDefinition" => new List<UsageFilterOperator>() { Recipe, ActiveProduct, AnyProduct },
            _ => throw new ArgumentException()
        };
    }

    /// <summary>
    /// Takes the list order as the default: Recipe for recipe types and Ration for rations.
    /// </summary>
    public static UsageFilterOperator GetDefaultForType(BestmixQueryDefinitionType queryType)
    {
        return GetForType(queryType).First();
    }

    /// <summary>
    /// True only for an ingredient material under a recipe-based type, where three options exist; a
    /// ration type gives one option and so false.
    /// </summary>
    public static bool IsDropdownVisible(BestmixQueryDefinitionType queryType, RecipeCompositionMaterialType materialType)
    {
        return GetForType(queryType).Count > 1 && materialType.Name == RecipeCompositionMaterialType.Ingredient.Name;
    }

    /// <summary>
    /// With RationQueryDefinition the option count is 1, so this returns false even for an
    /// ingredient; it can be true only when a recipe-based type is passed.
    /// </summary>
    public static bool IsDropdownVisible(BestmixQueryDefinitionType queryType, RationCompositionMaterialType materialType)
    {
        return GetForType(queryType).Count > 1 && materialType.Name == RationCompositionMaterialType.Ingredient.Name;
    }
}
