/*
 * Bundles the price-list, stock and constraint settings used when exporting recipe multiblend
 * materials into one object. The constructor stores each argument as given, so the dictionaries
 * are shared with whoever built them, and later changes on either side are visible to both. The
 * ten pricing and stock members can be replaced afterwards. The four constraint lookups are fixed
 * at construction, although their contents can still change.
 */
using System.Collections.Concurrent;
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.Dtos;

namespace Bestmix.ImportExport.Business.Mappers.Export.Dtos;

public class RecipeMultiblendMaterialState
{
    /// <summary>
    /// No argument is checked: nulls are accepted and stored, so readers must handle missing ids
    /// and dictionaries.
    /// </summary>
    public RecipeMultiblendMaterialState(int? ingredientPricelistId, bool calculateWithStock, int? stocklistId, int? stockPricelistId, bool calculateWithContractStock, int? contractStocklistId, int? contractStockPricelistId, Dictionary<int, StocklistSiteValues> stocklistSiteValuesBySiteId, Dictionary<int, StocklistSiteValues> contractStocklistSiteValuesBySiteId, ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>> pricesBySiteAndPriceListId, Dictionary<NorrorelTypedId, List<FormulaProjectMaterialConstraint>> materialConsumptionConstraintsByMaterial, Dictionary<NorrorelTypedId, List<FormulaProjectMaterialMarketConstraint>> materialMarketConstraintsByMaterial, Dictionary<NorrorelTypedId, List<FormulaProjectMaterialStockConstraint>> materialStockConstraintsByMaterial, Dictionary<NorrorelTypedId, List<FormulaProjectMaterialStockConstraint>> materialContractStockConstraintsByMaterial)
    {
        IngredientPricelistId = ingredientPricelistId;
        CalculateWithStock = calculateWithStock;
        StocklistId = stocklistId;
        StockPricelistId = stockPricelistId;
        CalculateWithContractStock = calculateWithContractStock;
        ContractStocklistId = contractStocklistId;
        ContractStockPricelistId = contractStockPricelistId;
        StocklistSiteValuesBySiteId = stocklistSiteValuesBySiteId;
        ContractStocklistSiteValuesBySiteId = contractStocklistSiteValuesBySiteId;
        PricesBySiteAndPriceListId = pricesBySiteAndPriceListId;
        MaterialConsumptionConstraintsByMaterial = materialConsumptionConstraintsByMaterial;
        MaterialMarketConstraintsByMaterial = materialMarketConstraintsByMaterial;
        MaterialStockConstraintsByMaterial = materialStockConstraintsByMaterial;
        MaterialContractStockConstraintsByMaterial = materialContractStockConstraintsByMaterial;
    }
    public int? IngredientPricelistId { get; set; }
    /// <summary>
    /// Each stock flag sits beside its own stock list and price list ids. The ids are nullable, so
    /// a flag can be true while no list is set.
    /// </summary>
    public bool CalculateWithStock { get; set; }
    public int? StocklistId { get; set; }
    public int? StockPricelistId { get; set; }
    public bool CalculateWithContractStock { get; set; }
    public int? ContractStocklistId { get; set; }
    public int? ContractStockPricelistId { get; set; }
    public Dictionary<int, StocklistSiteValues> StocklistSiteValuesBySiteId { get; set; }
    public Dictionary<int, StocklistSiteValues> ContractStocklistSiteValuesBySiteId { get; set; }
    /// <summary>
    /// A three-level lookup: two integer keys, then a material's typed id, which lead to its
    /// PriceData. Concurrent dictionaries at every level allow entries to be added from several
    /// threads.
    /// </summary>
    public ConcurrentDictionary<int, ConcurrentDictionary<int, ConcurrentDictionary<NorrorelTypedId, PriceData>>> PricesBySiteAndPriceListId { get;set; }
    /// <summary>
    /// Each constraint lookup groups constraint lists by material typed id, and the contract stock
    /// lookup reuses the stock constraint type.
    /// </summary>
    public Dictionary<NorrorelTypedId, List<FormulaProjectMaterialConstraint>> MaterialConsumptionConstraintsByMaterial { get; }
    public Dictionary<NorrorelTypedId, List<FormulaProjectMaterialMarketConstraint>> MaterialMarketConstraintsByMaterial { get; }
    public Dictionary<NorrorelTypedId, List<FormulaProjectMaterialStockConstraint>> MaterialStockConstraintsByMaterial { get; }
    public Dictionary<NorrorelTypedId, List<FormulaProjectMaterialStockConstraint>> MaterialContractStockConstraintsByMaterial { get; }
}
