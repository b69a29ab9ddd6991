/*
 * Bundles the inputs for generating products in recipe post-processing. These include the recipe
 * key with its default constraint type, the main recipe ids and serialized JSON, the material
 * tree, and recipe id sets. It also holds additional recipes, per-product generate arguments, and
 * label, pricelist and GHS options. It implements IPostProcessingGetFormulaRelatedDataForBatchArg,
 * so the same object can be handed to consumers of that interface. The constructor fixes nearly
 * every value.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.FunctionArguments.Ingredients;
using Bestmix.Domain.FunctionArguments.PostProcessing;

namespace Bestmix.Domain.FunctionArguments.Recipes;

public class RecipePostProcessingGenerateProductsArg : CustomFunctionArgument,
    IPostProcessingGetFormulaRelatedDataForBatchArg
{
    public RecipePostProcessingGenerateProductsArg(
        RecipeIdWithDefaultConstraintType recipeIdWithDefaultConstraintType,
        int mainRecipeId,
        HashSet<int> mainRecipeIds,
        string mainRecipeJson,
        int? dimensionId,
        MaterialTreeDTO materialTree,
        HashSet<int> orphanedIncludedRecipeIds,
        HashSet<int> participatingRecipeNodeIds,
        bool isMultipleSitesPostProcessing,
        List<RecipeDomainKeyWithIsActiveVersion> additionalRecipes,
        bool showValuesOnEndProduct,
        List<GenerateProductArg> generateProductsArgs,
        int? ingredientPricelistIdOverride,
        bool mainGenerateLabels,
        bool subGenerateLabels,
        bool hasGhsFeature
        )
    {
        RecipeIdWithDefaultConstraintType = recipeIdWithDefaultConstraintType;
        MainRecipeId = mainRecipeId;
        MainRecipeIds = mainRecipeIds;
        MainRecipeJson = mainRecipeJson;
        DimensionId = dimensionId;
        OrphanedIncludedRecipeIds = orphanedIncludedRecipeIds;
        ParticipatingRecipeNodeIds = participatingRecipeNodeIds;
        IsMultipleSitesPostProcessing = isMultipleSitesPostProcessing;
        AdditionalRecipes = additionalRecipes;
        ShowValuesOnEndProduct = showValuesOnEndProduct;
        GenerateProductsArgs = generateProductsArgs;
        IngredientPricelistIdOverride = ingredientPricelistIdOverride;
        MainGenerateLabels = mainGenerateLabels;
        SubGenerateLabels = subGenerateLabels;
        // Both save-as-ingredient settings are created fresh here instead of being passed in.
        // Their properties are get-only, so callers change these instances rather than replace
        // them.
        MainSaveAsIngredientSettings = new SaveAsIngredientSettings();
        SubSaveAsIngredientSettings = new SaveAsIngredientSettings();
        HasGhsFeature = hasGhsFeature;
        MaterialTree = materialTree;
    }

    /// <summary>
    /// important to set isActiveVersion to <see langword="true"/> when calculating the product master materialTree. Set to <see langword="false"/> to calculate any productMaster template
    /// </summary>
    public RecipeIdWithDefaultConstraintType RecipeIdWithDefaultConstraintType { get; }
    public int MainRecipeId { get; }
    public HashSet<int> MainRecipeIds { get; }
    /// <summary>
    /// MainRecipeJson is kept as a raw string; this type never parses it.
    /// </summary>
    public string MainRecipeJson { get; }
    public int? DimensionId { get; }
    //orphanded source recipes are recipes that are referenced in a formula product, marked as included, but no longer are part of the productMaster material tree, these recipes must be recalculated like additionalRecipes
    public HashSet<int> OrphanedIncludedRecipeIds { get; }
    public HashSet<int> ParticipatingRecipeNodeIds { get; }
    public bool IsMultipleSitesPostProcessing { get; }
    public List<RecipeDomainKeyWithIsActiveVersion> AdditionalRecipes { get; }
    public bool ShowValuesOnEndProduct { get; }
    /// <summary>
    /// GenerateProductsArgs has a setter, unlike most inputs here, so the per-product argument list
    /// can be swapped after construction.
    /// </summary>
    public List<GenerateProductArg> GenerateProductsArgs { get; set; }
    public int? IngredientPricelistIdOverride { get; }
    public bool MainGenerateLabels { get; }
    public bool SubGenerateLabels { get; }
    /// <summary>
    /// HasGhsFeature is also settable, so the flag passed to the constructor can be changed later.
    /// </summary>
    public bool HasGhsFeature { get; set; }
    public SaveAsIngredientSettings MainSaveAsIngredientSettings { get; }

    public SaveAsIngredientSettings SubSaveAsIngredientSettings { get; }

    public MaterialTreeDTO MaterialTree { get; }

    /// <summary>
    /// The constructor does not set this property, ApprovalRoles or CompendiumRulesWithConditions,
    /// so all three stay null until a caller assigns them.
    /// </summary>
    public List<ComplianceFramework> ActiveComplianceFrameworks { get; set; }
    
    public List<ApprovalRole> ApprovalRoles { get; set; }
    
    public List<CompendiumRule> CompendiumRulesWithConditions { get; set; }
}
