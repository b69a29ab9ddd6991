/*
 * Translatable Percentual/Absolute choice for formula filters, kept as three pairs of members, one
 * pair for each formula kind (recipes, products, rations). The pairs share display texts, so only
 * the member names tell them apart. GetForQueryType picks the pair for a query definition type by
 * comparing its name string, and the three getters each build that pair fresh.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.NorrorelEnums;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;

public class FormulaTypeOperator : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Percentual")]
    public static FormulaTypeOperator PercentualRecipes;

    [DefaultTranslation("Absolute")]
    public static FormulaTypeOperator AbsoluteRecipes;

    /// <summary>
    /// Same display text as PercentualRecipes; a separate member keeps the product context distinct
    /// after translation.
    /// </summary>
    [DefaultTranslation("Percentual")]
    public static FormulaTypeOperator PercentualProducts;

    [DefaultTranslation("Absolute")]
    public static FormulaTypeOperator AbsoluteProducts;

    [DefaultTranslation("Percentual")]
    public static FormulaTypeOperator PercentualRations;

    [DefaultTranslation("Absolute")]
    public static FormulaTypeOperator AbsoluteRations;

    public NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// Compares against the Name of BestmixQueryDefinitionType members, so the argument must be
    /// that exact name string; for example "UsedInRecipeQueryDefinition" gives the recipe pair and
    /// "ComplianceFrameworkQueryDefinition" gives the product pair.
    /// </summary>
    public static List<FormulaTypeOperator> GetForQueryType(string queryDefinitionType)
    {
        if (queryDefinitionType == BestmixQueryDefinitionType.RecipeQueryDefinition.Name 
            || queryDefinitionType == BestmixQueryDefinitionType.UsedInRecipeQueryDefinition.Name)
        {
            return GetRecipeTypes();
        }

        if (queryDefinitionType == BestmixQueryDefinitionType.ProductQueryDefinition.Name
           || queryDefinitionType == BestmixQueryDefinitionType.ComplianceFrameworkQueryDefinition.Name)
        {
            return GetProductTypes();
        }

        if (queryDefinitionType == BestmixQueryDefinitionType.RationQueryDefinition.Name)
        {
            return GetRationTypes();
        }

        // Any other type name, including null, ends here with a NotImplementedException.
        throw new NotImplementedException("Query definition type " + queryDefinitionType + " does not have formula types!");
    }

    /// <summary>
    /// Returns a new two-item list with the percentual member first, so callers may modify it
    /// without affecting later calls.
    /// </summary>
    public static List<FormulaTypeOperator> GetRecipeTypes() => new List<FormulaTypeOperator>()
    {
        PercentualRecipes,
        AbsoluteRecipes,
    };

    public static List<FormulaTypeOperator> GetProductTypes() => new List<FormulaTypeOperator>()
    {
        PercentualProducts,
        AbsoluteProducts,
    };

    public static List<FormulaTypeOperator> GetRationTypes() => new List<FormulaTypeOperator>()
    {
        PercentualRations,
        AbsoluteRations,
    };
}
