/*
 * Holds a separate copy of a multiblend formula cache and a contract map for export, plus a
 * concurrent map of product master data lists keyed by recipe id. Reset empties the copies without
 * touching the source the constructor read from.
 */
using System.Collections.Concurrent;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos.Formulas;

namespace Bestmix.Domain.Dtos.Multiblend;

public class RecipeMultiblendExtraIngredientForExportData
{
    public RecipeMultiblendExtraIngredientForExportData(
        FormulaCache multiblendFormulaCache,
        Dictionary<int, Contract> multiblendContractsById)
    {
        // The copy constructors put the entries into new top-level dictionaries. The inner
        // per-customer and per-site dictionaries and the hierarchy helper are still shared with
        // the source cache.
        MultiblendFormulaCache = new FormulaCache
        {
            IngredientsById = new Dictionary<int, Ingredient>(
                multiblendFormulaCache.IngredientsById),
            CustomerOverlayByCustomerId = new Dictionary<int, Dictionary<int, IngredientCustomerOverlay>>(
                multiblendFormulaCache.CustomerOverlayByCustomerId),
            SiteOverlayBySiteId = new Dictionary<int, Dictionary<int, IngredientSiteOverlay>>(
                multiblendFormulaCache.SiteOverlayBySiteId),
            SiteIdForOverlayValuesByCustomerId = new Dictionary<int, int>(
                multiblendFormulaCache.SiteIdForOverlayValuesByCustomerId),
            SiteHierarchyHelper = multiblendFormulaCache.SiteHierarchyHelper
        };
            
        MultiblendContractsById = new Dictionary<int, Contract>(
            multiblendContractsById
        );

        ProductMasterDataByRecipeId = new ConcurrentDictionary<int, List<RecipeMultiblendProductMasterForExportData>>();
    }

    public FormulaCache MultiblendFormulaCache { get; }
    public Dictionary<int, Contract> MultiblendContractsById { get; set; }
    public ConcurrentDictionary<int, List<RecipeMultiblendProductMasterForExportData>> ProductMasterDataByRecipeId { get; }

    /// <summary>
    /// Clears only this object's top-level dictionaries and the product master map, so the source
    /// cache keeps its entries; MultiblendContractsById is left as it is.
    /// </summary>
    public void Reset()
    {
        MultiblendFormulaCache.IngredientsById?.Clear();
        MultiblendFormulaCache.CustomerOverlayByCustomerId?.Clear();
        MultiblendFormulaCache.SiteOverlayBySiteId?.Clear();
        MultiblendFormulaCache.SiteIdForOverlayValuesByCustomerId?.Clear();

        ProductMasterDataByRecipeId.Clear();
    }
}
