/*
 * Lists the kinds of file a task definition can import as static fields of a NorrorelEnum subtype,
 * each with DefaultTranslation display text, and carries a settable TranslateToken for
 * IHasTranslateToken. Compared with TaskDefinitionExportType, it adds forecast lists, lots,
 * products, samples and stock lists. It lacks rations, ration projects, recipe projects and recipe
 * price lists.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums;

/// <summary>
/// Determines the type of file that is imported with an <see cref="TaskDefinition"> when it is executed
/// </summary>
public class TaskDefinitionImportType : NorrorelEnum, IHasTranslateToken
{
    /// <summary>
    /// The fields are declared without initializers and are ordered alphabetically by their default
    /// text.
    /// </summary>
    [DefaultTranslation("Coefficient sets")]
    public static TaskDefinitionImportType CoefficientSets;

    [DefaultTranslation("Compendium rules")]
    public static TaskDefinitionImportType CompendiumRules;

    [DefaultTranslation("Equations")]
    public static TaskDefinitionImportType Equations;

    [DefaultTranslation("Forecast lists")]
    public static TaskDefinitionImportType ForecastLists;

    [DefaultTranslation("Ingredient price lists")]
    public static TaskDefinitionImportType IngredientPriceLists;

    [DefaultTranslation("Ingredients")]
    public static TaskDefinitionImportType Ingredients;

    [DefaultTranslation("Lots")]
    public static TaskDefinitionImportType Lots;

    [DefaultTranslation("Production orders")]
    public static TaskDefinitionImportType ProductionOrders;

    [DefaultTranslation("Products")]
    public static TaskDefinitionImportType Products;

    [DefaultTranslation("Ration templates")]
    public static TaskDefinitionImportType RationTemplates;

    [DefaultTranslation("Recipes")]
    public static TaskDefinitionImportType Recipes;

    [DefaultTranslation("Report definitions")]
    public static TaskDefinitionImportType ReportDefinitions;

    [DefaultTranslation("Samples")]
    public static TaskDefinitionImportType Samples;

    [DefaultTranslation("Stock lists")]
    public static TaskDefinitionImportType StockLists;

    /// <summary>
    /// This is a per-instance value, separate from the static DefaultTranslation text on each
    /// field.
    /// </summary>
    public NorrorelTranslateToken TranslateToken { get; set; }
}
