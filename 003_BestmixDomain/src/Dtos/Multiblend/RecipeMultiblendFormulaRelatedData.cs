/*
 * Groups the caches used for a multiblend: ingredient analysis values per customer and site, price
 * lists with customer and site overlays, production properties, a formula cache, contracts,
 * materials, stock, declaration data and layout components. The constructor starts every
 * collection empty except the two Backup properties, which stay null until assigned. There are
 * three reset levels. Reset clears what a data fetch fills and then runs
 * ResetAfterDimensionChange, which clears materials, stock and the dimension ids per optimizable
 * recipe. ResetAfterLoadResults clears only the materials.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Helpers;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Stocklists;

namespace Bestmix.Domain.Dtos.Multiblend;

public class RecipeMultiblendFormulaRelatedData
{
    public RecipeMultiblendFormulaRelatedData(HierarchyHelper siteHierarchyHelper)
    {
        // Concurrent at both levels, keyed first by customer and site and then by ingredient id;
        // no reset method clears it.
        IngredientAnalysisValuesByIngredientIdByCustomerAndSite =
            new ConcurrentDictionary<CustomerWithSiteKey, ConcurrentDictionary<int, IngredientAnalysisValues>>();

        IngredientPricelistById = new Dictionary<int, IngredientPricelist>();

        IngredientPricelistCustomerOverlayByCustomerId =
            new Dictionary<int, Dictionary<int, IngredientPricelistCustomerOverlay>>();

        IngredientPricelistSiteOverlayBySiteId = new Dictionary<int, Dictionary<int, IngredientPricelistSiteOverlay>>();
        IngredientProductionPropertiesBySiteId = new Dictionary<int, Dictionary<int, ProductionProperties>>();
        RecipeProductionPropertiesBySiteId = new Dictionary<int, Dictionary<int, ProductionProperties>>();
        ProductProductionPropertiesBySiteId = new Dictionary<int, Dictionary<int, ProductionProperties>>();
        CustomerProductionPropertiesByDomainKey = new CaseInsensitiveDictionary<ProductionProperties>();

        // The formula cache's dictionaries start empty, but its hierarchy helper is the one passed
        // in and survives every reset.
        MultiblendFormulaCache = new FormulaCache
        {
            IngredientsById = new Dictionary<int, Ingredient>(),
            CustomerOverlayByCustomerId = new Dictionary<int, Dictionary<int, IngredientCustomerOverlay>>(),
            SiteOverlayBySiteId = new Dictionary<int, Dictionary<int, IngredientSiteOverlay>>(),
            SiteIdForOverlayValuesByCustomerId = new Dictionary<int, int>(),
            SiteHierarchyHelper = siteHierarchyHelper
        };

        MultiblendContractsById =
            new Dictionary<int, Contract>();

        MultiblendMaterialsCache = new RecipeMultiblendMaterialsForDimensionCache();

        MultiblendStockCache = new StockCache
        {
            StocklistSiteValuesBySiteId = new Dictionary<int, StocklistSiteValues>()
        };

        // Holds a set of dimension ids for each recipe id and is cleared by
        // ResetAfterDimensionChange.
        DimensionIdsForOptimizableRecipeId = new ConcurrentDictionary<int, HashSet<int>>();

        DeclarationIngredientsByIdByDeclarationSetId = new Dictionary<int, Dictionary<int, DeclarationIngredient>>();
        DeclarationCategoriesByIdByDeclarationSetId = new Dictionary<int, Dictionary<int, DeclarationCategory>>();
        DeclarationSetsById = new Dictionary<int, DeclarationSet>();

        LayoutComponentsById = new Dictionary<int, LayoutComponent>();
    }

    public ConcurrentDictionary<CustomerWithSiteKey, ConcurrentDictionary<int, IngredientAnalysisValues>>
        IngredientAnalysisValuesByIngredientIdByCustomerAndSite { get; set; }

    public Dictionary<int, IngredientPricelist> IngredientPricelistById { get; set; }

    public Dictionary<int, Dictionary<int, IngredientPricelistCustomerOverlay>>
        IngredientPricelistCustomerOverlayByCustomerId { get; set; }

    public Dictionary<int, Dictionary<int, IngredientPricelistSiteOverlay>>
        IngredientPricelistSiteOverlayBySiteId { get; set; }

    public Dictionary<int, Dictionary<int, ProductionProperties>> IngredientProductionPropertiesBySiteId { get; set; }
    public Dictionary<int, Dictionary<int, ProductionProperties>> RecipeProductionPropertiesBySiteId { get; set; }
    public Dictionary<int, Dictionary<int, ProductionProperties>> ProductProductionPropertiesBySiteId { get; set; }
    public Dictionary<string, ProductionProperties> CustomerProductionPropertiesByDomainKey { get; set; }

    // Need these for MT
    public int CustomerId { get; set; }
    /// <summary>
    /// Get-only, so this instance lasts as long as the object and Reset empties its dictionaries
    /// instead of replacing it.
    /// </summary>
    public FormulaCache MultiblendFormulaCache { get; }
    public Dictionary<int, Contract> MultiblendContractsById { get; set; }
    public Dictionary<int, int> BackupSiteIdForOverlayValuesByCustomerId { get; set; }

    public Dictionary<int, Dictionary<int, IngredientCustomerOverlay>>? BackupCustomerOverlayByCustomerId { get; set; }

    public RecipeMultiblendMaterialsForDimensionCache MultiblendMaterialsCache { get; }

    public StockCache MultiblendStockCache { get; }

    /// <summary>
    /// OPT-251 Least number of suppliers per ingredient category.
    /// </summary>
    public ConcurrentDictionary<int, HashSet<int>> DimensionIdsForOptimizableRecipeId { get; }

    public Dictionary<int, Dictionary<int, DeclarationIngredient>> DeclarationIngredientsByIdByDeclarationSetId
    {
        get;
        set;
    }

    public Dictionary<int, Dictionary<int, DeclarationCategory>> DeclarationCategoriesByIdByDeclarationSetId
    {
        get;
        set;
    }

    public Dictionary<int, DeclarationSet> DeclarationSetsById { get; set; }

    public Dictionary<int, LayoutComponent> LayoutComponentsById { get; set; }

    #region Public methods

    /// <summary>
    /// Clear all fields set by a fetchdata
    /// </summary>
    public void Reset()
    {
        // The ?. guards allow for these settable properties having been assigned null.
        IngredientPricelistById?.Clear();
        IngredientPricelistCustomerOverlayByCustomerId?.Clear();
        IngredientPricelistSiteOverlayBySiteId?.Clear();
        IngredientProductionPropertiesBySiteId?.Clear();
        RecipeProductionPropertiesBySiteId?.Clear();
        ProductProductionPropertiesBySiteId?.Clear();
        CustomerProductionPropertiesByDomainKey?.Clear();

        // Zero is the cleared customer value.
        CustomerId = 0;

        MultiblendFormulaCache.IngredientsById?.Clear();
        MultiblendFormulaCache.CustomerOverlayByCustomerId?.Clear();
        MultiblendFormulaCache.SiteOverlayBySiteId?.Clear();
        MultiblendFormulaCache.SiteIdForOverlayValuesByCustomerId?.Clear();

        DeclarationIngredientsByIdByDeclarationSetId.Clear();
        DeclarationCategoriesByIdByDeclarationSetId.Clear();
        DeclarationSetsById.Clear();
        LayoutComponentsById.Clear();

        // A full reset therefore also drops materials, stock and the optimizable recipe
        // dimensions, while analysis values, contracts and the backup overlays are kept.
        ResetAfterDimensionChange();
    }

    public void ResetAfterDimensionChange()
    {
        MultiblendMaterialsCache.ResetMaterialsForDimensions();
        MultiblendStockCache.Clear();
        DimensionIdsForOptimizableRecipeId.Clear();
    }

    public void ResetAfterLoadResults()
    {
        // Keeps the stock cache and the optimizable recipe dimensions, unlike
        // ResetAfterDimensionChange.
        MultiblendMaterialsCache.ResetMaterialsForDimensions();
    }

    #endregion Public methods
}
