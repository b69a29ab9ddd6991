using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.NorrorelEnums;

/// <summary>
/// Determines which type of record is exported from an <see cref="TaskDefinition"> when it is executed
/// </summary>
public class TaskDefinitionExportType : NorrorelEnum, IHasTranslateToken
{
    /// <summary>
    /// Each field is a static instance of the NorrorelEnum, and its attribute text is only the
    /// default display text. Translations are resolved through TranslateToken.
    /// </summary>
    [DefaultTranslation("Coefficient sets")]
    public static TaskDefinitionExportType CoefficientSets;

    [DefaultTranslation("Compendium rules")]
    public static TaskDefinitionExportType CompendiumRules;

    [DefaultTranslation("Equations")]
    public static TaskDefinitionExportType Equations;

    [DefaultTranslation("Ingredients")]
    public static TaskDefinitionExportType Ingredients;

    [DefaultTranslation("Ration projects")]
    public static TaskDefinitionExportType RationProjects;

    [DefaultTranslation("Rations")]
    public static TaskDefinitionExportType Rations;

    [DefaultTranslation("Recipe price lists")]
    public static TaskDefinitionExportType RecipePriceLists;

    [DefaultTranslation("Recipe projects")]
    public static TaskDefinitionExportType RecipeProjects;

    [DefaultTranslation("Recipes")]
    public static TaskDefinitionExportType Recipes;

    [DefaultTranslation("Report definitions")]
    public static TaskDefinitionExportType ReportDefinitions;

    /// <summary>
    /// Ingredient price lists and the entries after them do not follow alphabetical order. Do not
    /// assume the declaration order is sorted.
    /// </summary>
    [DefaultTranslation("Ingredient price lists")]
    public static TaskDefinitionExportType IngredientPriceLists;

    [DefaultTranslation("Ration templates")]
    public static TaskDefinitionExportType RationTemplates;

    [DefaultTranslation("Production orders")]
    public static TaskDefinitionExportType ProductionOrders;

    /// <summary>
    /// Settable token used to look up the translated display text, in place of the default text
    /// given by each attribute.
    /// </summary>
    public NorrorelTranslateToken TranslateToken { get; set; }
}
