using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Domain.FunctionArguments.Recipes;

/// <summary>
/// Result of generating products from a recipe. Every collection is stored exactly as passed in,
/// with no copy and no null check.
/// </summary>
public class RecipePostProcessingGenerateProductsResult : CustomFunctionArgument
{
    public RecipePostProcessingGenerateProductsResult(
        OverwritableCollection<Product> createdProducts,
        List<Product> addedProducts,
        Dictionary<int, List<int>> includedProductIdsByProductId,
        FormulaCache globalFormulaCache,
        List<ComplianceFramework> activeComplianceFrameworks,
        List<CompendiumRule> compendiumRulesWithConditions,
        List<ProductMaster> productMasters,
        List<ProductMasterTemplate> productMasterTemplates,
        BatchPostProcessingIngredientPricelistData ingredientPricelistData)
    {
        CreatedProducts = createdProducts;
        AddedProducts = addedProducts;
        IncludedProductIdsByProductId = includedProductIdsByProductId;
        GlobalFormulaCache = globalFormulaCache;
        ActiveComplianceFrameworks = activeComplianceFrameworks;
        CompendiumRulesWithConditions = compendiumRulesWithConditions;
        ProductMasters = productMasters;
        ProductMasterTemplates = productMasterTemplates;
        IngredientPricelistData = ingredientPricelistData;
    }

    /// <summary>
    /// the main recipe and it's sub recipes or source recipes (the recipes the products were generated from)
    /// </summary>
    public OverwritableCollection<Product> CreatedProducts { get; }

    /// <summary>
    /// The additional external products added by <see cref="RecipePostProcessingGenerateProductsArg.AdditionalRecipes"/>
    /// The list is ordered by the ProductStackId number provided by <see cref="ProductCreationData.AbsoluteStackId"/>
    /// which is ordered from high source recipe id to low recipe (the main recipe we generate from.)
    /// Additional recipes is flat funtionality
    /// </summary>
    public List<Product> AddedProducts { get; }

    /// <summary>
    /// The included product composition used to define included / excluded products.
    /// </summary>
    public Dictionary<int, List<int>> IncludedProductIdsByProductId { get; }

    public FormulaCache GlobalFormulaCache { get; }

    /// <summary>
    /// This is the only member with a public setter. It can be replaced after construction, while
    /// the other members keep the instance given to the constructor.
    /// </summary>
    public List<ComplianceFramework> ActiveComplianceFrameworks { get; set; }

    public List<CompendiumRule> CompendiumRulesWithConditions { get; }

    public List<ProductMaster> ProductMasters { get; }
    public List<ProductMasterTemplate> ProductMasterTemplates { get; }
    public BatchPostProcessingIngredientPricelistData IngredientPricelistData { get; }

    /// <summary>
    /// Empty has an empty CreatedProducts but null for every other member. Code that may receive
    /// Empty must check for null before reading anything except CreatedProducts.
    /// </summary>
    public static readonly RecipePostProcessingGenerateProductsResult Empty = new(new OverwritableCollection<Product>(), null, null, null, null, null, null, null, null);
}
