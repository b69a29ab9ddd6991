/*
 * Defines the recipe audit-trail sub-tabs as translatable values. Several default texts repeat
 * those of the ingredient and production-order sub-tab classes, but they are separate instances of
 * a different class.
 */
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Norrorel.Framework.DomainObjectInterfaces;
using System.Collections.Generic;

namespace Bestmix.Domain.NorrorelEnums;

public class AuditTrailRecipeSubTabs : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("General")]
    public static AuditTrailRecipeSubTabs General;
    [DefaultTranslation("Material constraints")]
    public static AuditTrailRecipeSubTabs MaterialConstraints;
    [DefaultTranslation("Main material constraints")]
    public static AuditTrailRecipeSubTabs MainMaterialConstraints;
    [DefaultTranslation("Consolidated material constraints")]
    public static AuditTrailRecipeSubTabs ConsolidatedMaterialConstraints;
    [DefaultTranslation("Extra material constraints")]
    public static AuditTrailRecipeSubTabs ExtraMaterialConstraints;
    [DefaultTranslation("Analysis")]
    public static AuditTrailRecipeSubTabs Analysis;
    [DefaultTranslation("Nutrient constraints")]
    public static AuditTrailRecipeSubTabs NutrientConstraints;
    [DefaultTranslation("Parameters")]
    public static AuditTrailRecipeSubTabs Parameters;
    /// <summary>
    /// Named ParameterSettings, while its default text is only "Settings", so the field name and
    /// its shown label differ.
    /// </summary>
    [DefaultTranslation("Settings")]
    public static AuditTrailRecipeSubTabs ParameterSettings;
    [DefaultTranslation("Swing")]
    public static AuditTrailRecipeSubTabs Swing;
    /// <summary>
    /// RecipeDeclaration and ListOfIngredients are separate values, with texts "Recipe declaration"
    /// and "List of ingredients".
    /// </summary>
    [DefaultTranslation("Recipe declaration")]
    public static AuditTrailRecipeSubTabs RecipeDeclaration;
    [DefaultTranslation("List of ingredients")]
    public static AuditTrailRecipeSubTabs ListOfIngredients;
    [DefaultTranslation("Production parameters")]
    public static AuditTrailRecipeSubTabs ProductionParameters;
    [DefaultTranslation("Allergens")]
    public static AuditTrailRecipeSubTabs Allergens;
    [DefaultTranslation("Composition")]
    public static AuditTrailRecipeSubTabs Composition;
    [DefaultTranslation("Claims")]
    public static AuditTrailRecipeSubTabs Claims;

    public NorrorelTranslateToken TranslateToken { get; set; }
}
