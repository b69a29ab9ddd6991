/*
 * Enumerates the reports a task definition can produce as static fields of a sealed NorrorelEnum
 * subtype. Within the Static reports region, the prefix of each field's default text groups it as
 * an item, overview, list or flash report. Besides the translate token, the class adds typed
 * GetByName and GetAll wrappers over the base class's generic lookups. Callers therefore get
 * TaskDefinitionReportType values without naming the type argument. Being sealed, the class cannot
 * be subclassed.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums;

/// <summary>
/// Defines report types for use with <see cref="TaskDefinition"></see>
/// </summary>
public sealed class TaskDefinitionReportType : NorrorelEnum, IHasTranslateToken
{
    #region Static reports

    /// <summary>
    /// The item report group has eight kinds, one for each subject named after the dash, from
    /// ingredients through production order projects.
    /// </summary>
    [DefaultTranslation("Item report - Ingredients")]
    public static TaskDefinitionReportType ItemReportIngredients;

    [DefaultTranslation("Item report - Recipes")]
    public static TaskDefinitionReportType ItemReportRecipes;

    [DefaultTranslation("Item report - Rations")]
    public static TaskDefinitionReportType ItemReportRations;

    [DefaultTranslation("Item report - Recipe projects")]
    public static TaskDefinitionReportType ItemReportRecipeProjects;

    [DefaultTranslation("Item report - Ration projects")]
    public static TaskDefinitionReportType ItemReportRationProjects;

    [DefaultTranslation("Item report - Products")]
    public static TaskDefinitionReportType ItemReportProducts;

    [DefaultTranslation("Item report - Production orders")]
    public static TaskDefinitionReportType ItemReportProductionOrders;

    [DefaultTranslation("Item report - Production order projects")]
    public static TaskDefinitionReportType ItemReportProductionOrderProjects;

    /// <summary>
    /// Overview reports exist only for ingredients, recipes and rations, a subset of the item
    /// report subjects.
    /// </summary>
    [DefaultTranslation("Overview report - Ingredients")]
    public static TaskDefinitionReportType OverviewReportIngredients;

    [DefaultTranslation("Overview report - Recipes")]
    public static TaskDefinitionReportType OverviewReportRecipes;

    [DefaultTranslation("Overview report - Rations")]
    public static TaskDefinitionReportType OverviewReportRations;

    /// <summary>
    /// The list report group holds twelve kinds: price lists, comparisons, declarations and
    /// analysis values for different subjects.
    /// </summary>
    [DefaultTranslation("List report - Recipe material consumption")]
    public static TaskDefinitionReportType ListReportRecipeMaterialConsumption;

    [DefaultTranslation("List report - Ingredient analysis values")]
    public static TaskDefinitionReportType ListReportIngredientAnalysisValues;

    [DefaultTranslation("List report - Product compare")]
    public static TaskDefinitionReportType ListReportProductCompare;

    [DefaultTranslation("List report - Recipe compare")]
    public static TaskDefinitionReportType ListReportRecipeCompare;

    [DefaultTranslation("List report - Ration compare")]
    public static TaskDefinitionReportType ListReportRationCompare;

    [DefaultTranslation("List report - Recipe prices")]
    public static TaskDefinitionReportType ListReportRecipePrices;

    [DefaultTranslation("List report - Product prices")]
    public static TaskDefinitionReportType ListReportProductPrices;

    [DefaultTranslation("List report - Ingredient prices ")]
    public static TaskDefinitionReportType ListReportIngredientPrices;

    [DefaultTranslation("List report - Forecast list compare")]
    public static TaskDefinitionReportType ListReportForecastListCompare;

    [DefaultTranslation("List report - Ingredient declaration")]
    public static TaskDefinitionReportType ListReportIngredientDeclaration;

    /// <summary>
    /// The display text names both allergens and claims, which is wider than the field name.
    /// </summary>
    [DefaultTranslation("List report - Ingredient allergens and claims")]
    public static TaskDefinitionReportType ListReportIngredientAllergenValues;

    [DefaultTranslation("List report - Recipe nutrient deviation")]
    public static TaskDefinitionReportType ListRecipeNutrientDeviation;

    /// <summary>
    /// The flash report group has a single member, for recipes.
    /// </summary>
    [DefaultTranslation("Flash report - Recipes")]
    public static TaskDefinitionReportType FlashReportRecipes;

    #endregion Static reports

    /// <summary>
    /// This is a per-instance token, independent of the static DefaultTranslation text on each
    /// field.
    /// </summary>
    public NorrorelTranslateToken TranslateToken { get; set; }

    /// <summary>
    /// Typed wrapper, so callers do not have to repeat the generic argument. What it returns for an
    /// unknown name depends on the base NorrorelEnum.
    /// </summary>
    public static TaskDefinitionReportType GetByName(string name) => GetByName<TaskDefinitionReportType>(name);

    /// <summary>
    /// Returns every report type declared in this class through the base NorrorelEnum lookup. A new
    /// static field is picked up without any other change.
    /// </summary>
    public static List<TaskDefinitionReportType> GetAll() => GetAll<TaskDefinitionReportType>();
}
