/*
 * Lists the properties a saved search may filter on and chooses which apply to each query
 * definition type. GetAllForType switches on the type's name string and builds a fresh list. It
 * then adds or removes entries according to ApplicationSettings flags, the current user's feature
 * permissions and the caller's flags, so two calls with the same type can differ.
 */
using System.Collections.Generic;
using Norrorel.Framework.NorrorelEnums;
using Norrorel.Framework.Attributes.EnumFieldAttributes;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Helpers;
using Norrorel.Framework.Security;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.DomainObjectInterfaces;
using System;

namespace Bestmix.Domain.Dtos.QueryDefinitions.Shared.Enums;

/// <summary>
/// Property a saved search can filter on. Ingredient, Product and ProductMaster are typed as
/// NorrorelEnum, not QueryProperty, so they are never part of these property lists.
/// </summary>
public class QueryProperty : NorrorelEnum, IHasTranslateToken
{
    [DefaultTranslation("Code")]
    public static QueryProperty Code;

    [DefaultTranslation("Description")]
    public static QueryProperty Description;

    [DefaultTranslation("Extended description")]
    public static QueryProperty ExtendedDescription;

    [DefaultTranslation("Folder")]
    public static QueryProperty Folder;

    [DefaultTranslation("Recipe folder")]
    public static QueryProperty RecipeFolder;

    [DefaultTranslation("Site")]
    public static QueryProperty Site;

    [DefaultTranslation("Type")]
    public static QueryProperty Type;

    [DefaultTranslation("Status")]
    public static QueryProperty Status;

    [DefaultTranslation("Animal type")]
    public static QueryProperty AnimalType;

    [DefaultTranslation("Inclusion rate")]
    public static QueryProperty InclusionRate;

    [DefaultTranslation("Composition")]
    public static QueryProperty Composition;

    [DefaultTranslation("Composition basis")]
    public static QueryProperty CompositionBasis;

    [DefaultTranslation("Composition concentrate")]
    public static QueryProperty CompositionConcentrate;

    [DefaultTranslation("Consolidated composition")]
    public static QueryProperty ConsolidatedComposition;

    [DefaultTranslation("Recipe used as")]
    public static QueryProperty RecipeUsedAs;

    [DefaultTranslation("Consolidated composition basis")]
    public static QueryProperty ConsolidatedCompositionBasis;

    [DefaultTranslation("Consolidated composition concentrate")]
    public static QueryProperty ConsolidatedCompositionConcentrate;

    [DefaultTranslation("General analysis")]
    public static QueryProperty BaseAnalysis;

    [DefaultTranslation("Site analysis")]
    public static QueryProperty SiteAnalysis;

    [DefaultTranslation("Customer analysis")]
    public static QueryProperty CustomerAnalysis;

    [DefaultTranslation("Analysis")]
    public static QueryProperty Analysis;

    [DefaultTranslation("Recipe")]
    public static QueryProperty Recipe;

    [DefaultTranslation("Active product")]
    public static QueryProperty ActiveProduct;

    [DefaultTranslation("Ration")]
    public static QueryProperty Ration;

    [DefaultTranslation("Customer")]
    public static QueryProperty Customer;

    [DefaultTranslation("Availability")]
    public static QueryProperty Availability;

    [DefaultTranslation("Forecast")]
    public static QueryProperty Forecast;

    [DefaultTranslation("Selection")]
    public static QueryProperty Selection;

    [DefaultTranslation("Parameters")]
    public static QueryProperty Parameters;

    [DefaultTranslation("Library")]
    public static QueryProperty Library;

    [DefaultTranslation("GHS")]
    public static QueryProperty Ghs;

    [DefaultTranslation("Compendium rule")]
    public static QueryProperty CompendiumRule;

    [DefaultTranslation("Ingredient")]
    public static NorrorelEnum Ingredient;

    [DefaultTranslation("Product")]
    public static NorrorelEnum Product;

    [DefaultTranslation("Product master")]
    public static NorrorelEnum ProductMaster;

    [DefaultTranslation("Declaration")]
    public static QueryProperty Declaration;

    [DefaultTranslation("Recipe to approve by")]
    public static QueryProperty RecipeToApproveBy;

    [DefaultTranslation("Allergen")]
    public static QueryProperty AllergenValue;

    [DefaultTranslation("Claim")]
    public static QueryProperty ClaimValue;

    public NorrorelTranslateToken TranslateToken { get; set; }
    /// <summary>
    /// Typed shortcut over the base lookup by name.
    /// </summary>
    public static QueryProperty GetByName(string name) => GetByName<QueryProperty>(name);
    /// <summary>
    /// Typed shortcut over the base enumeration of members.
    /// </summary>
    public static List<QueryProperty> GetAll() => GetAll<QueryProperty>();

    /// <summary>
    /// Every call builds a new list, so callers can edit the result;
    /// isSettingsQueryDefinitionControl only matters for compliance frameworks and
    /// buildFilterForCompendium only for products.
    /// </summary>
    public static List<QueryProperty> GetAllForType(BestmixQueryDefinitionType queryType, ApplicationSettings applicationSettings, bool isSettingsQueryDefinitionControl, bool buildFilterForCompendium = false)
    {
        // Each case string must equal queryType.Name exactly, or the call falls through to the
        // throwing default.
        switch (queryType.Name)
        {
            case "IngredientQueryDefinition":
                var ingredientProperties = new List<QueryProperty> { Code, Description, ExtendedDescription, Folder, BaseAnalysis, SiteAnalysis, CustomerAnalysis, AllergenValue, Recipe, ActiveProduct, Ration, Customer, Availability, Declaration };
                // Reads the ambient PermissionSet.Current, so the result depends on who is signed
                // in; for example, without the Feed feature and with UseStatuses on, the 14 base
                // entries lose Ration and gain Status, giving 14.
                if (!PermissionSet.Current.HasFeature(BestmixFeature.Feed))
                {
                    ingredientProperties.Remove(Ration);
                }
                if (applicationSettings.UseStatuses)
                {
                    // Status is positioned relative to Folder with InsertBelow rather than
                    // appended, so its place depends on Folder being in the list.
                    ingredientProperties.InsertBelow(Folder, Status);
                }
                return  ingredientProperties;
            case "RecipeQueryDefinition":
                var recipeProperties = new List<QueryProperty> { Code, Description, ExtendedDescription, Folder, Site, Customer, Type, AnimalType, InclusionRate, Composition, ConsolidatedComposition, RecipeUsedAs, Analysis, Forecast, Selection, Parameters, Library};
                // The recipe list of 17 grows to 18 here; RecipeToApproveBy goes to the end,
                // before Status is inserted.
                if (applicationSettings.UseApprovalRoles) { recipeProperties.Add(RecipeToApproveBy); }
                // Recipe-based types check UseRecipeStatuses, unlike ingredients, products and
                // rations, which check UseStatuses; with both flags on, the recipe list has 19
                // entries.
                if (applicationSettings.UseRecipeStatuses)
                {
                    recipeProperties.InsertBelow(AnimalType, Status);
                }
                return recipeProperties;
            case "UsedInRecipeQueryDefinition":
                // Same entries and rules as the recipe case, so edits to one list usually need the
                // same edit here.
                var usedInRecipeProperties = new List<QueryProperty> { Code, Description, ExtendedDescription, Folder, Site, Customer, Type, AnimalType, InclusionRate, Composition, ConsolidatedComposition, RecipeUsedAs, Analysis, Forecast, Selection, Parameters, Library};
                if (applicationSettings.UseApprovalRoles) { usedInRecipeProperties.Add(RecipeToApproveBy); }
                if (applicationSettings.UseRecipeStatuses)
                {
                    usedInRecipeProperties.InsertBelow(AnimalType, Status);
                }
                return usedInRecipeProperties;
            case "ProductQueryDefinition":
                var productProperties = new List<QueryProperty> { Code, Description, ExtendedDescription, Folder, RecipeFolder, Site, ClaimValue, Type, AnimalType, InclusionRate, Composition, ConsolidatedComposition, Analysis, Parameters, Library, AllergenValue };

                // for filtering compendium data for compendium table, this properties should not be present
                if (!buildFilterForCompendium)
                {
                    // GHS and compendium rule properties are appended only outside compendium
                    // filtering, and each is further gated by the GHS feature or the
                    // UseCompendiumRules setting.
                    if (PermissionSet.Current.HasFeature(BestmixFeature.GHS)) { productProperties.Add(Ghs); }
                    if (applicationSettings.UseCompendiumRules) { productProperties.Add(CompendiumRule); }
                }

                // Runs after the appends, so Status lands after AnimalType whether or not Ghs or
                // CompendiumRule were added.
                if (applicationSettings.UseStatuses)
                {
                    productProperties.InsertBelow(AnimalType, Status);
                }
                return productProperties;   
            case "FormulaPushPullFrameworkQueryDefinition":
                return new List<QueryProperty> { Code, Folder, Site, AnimalType, Parameters };
            case "IngredientPushPullFrameworkQueryDefinition":
                return new List<QueryProperty> { Code, Folder, Customer };
            case "ComplianceFrameworkQueryDefinition":
                // The settings control gets eight properties, including composition and analysis;
                // otherwise six are returned, including Type.
                if (isSettingsQueryDefinitionControl)
                {
                    return new List<QueryProperty> { Code, Site, AnimalType, InclusionRate, Composition, ConsolidatedComposition, Analysis, Parameters };
                }
                
                return new List<QueryProperty> { Code, Site, Type, AnimalType, InclusionRate, Parameters };

            case "RationQueryDefinition":
                var rationProperties = new List<QueryProperty>
                {
                    Code, Description, ExtendedDescription, Folder, Site, Type, AnimalType, Composition, CompositionBasis, CompositionConcentrate, ConsolidatedComposition, ConsolidatedCompositionBasis, ConsolidatedCompositionConcentrate, Analysis, Selection, Parameters
                };

                if (applicationSettings.UseStatuses)
                {
                    rationProperties.InsertBelow(AnimalType, Status);
                }
                return rationProperties;

            // The case string must match the name exactly as queryType.Name reports it.
            case "RecipeWorkflowQueryDefintion":
                return new List<QueryProperty> { Code, Folder, Site, Customer, AnimalType, Parameters };

            case "SyncConfigurationQueryDefinition":
                return new List<QueryProperty> { Code, Folder, Status };

            default:
                // Interpolates the queryType object itself, so the message shows its string form
                // rather than its Name.
                throw new NotImplementedException($"{queryType} is not implemented as a valid query type");
        }
    }
}
