/*
 * Carries the settings for taking a snapshot: a description, five usage names, an optional
 * nutrient selection table id and a flag for loaded results, all fixed at construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendTakeSnapshotArg : CustomFunctionArgument
{
    /// <summary>
    /// The five usage names are separate strings for consumption, market, stock, contract stock and
    /// bin allocation; only the table id may be null.
    /// </summary>
    public RecipeMultiblendTakeSnapshotArg(string description, string consumptionUsageName, string marketUsageName,
        string stockUsageName, string contractStockUsageName, string binAllocationUsageName,
        int? nutrientSelectionTableId, bool usesLoadedResults)
    {
        Description = description;
        ConsumptionUsageName = consumptionUsageName;
        MarketUsageName = marketUsageName;
        StockUsageName = stockUsageName;
        ContractStockUsageName = contractStockUsageName;
        BinAllocationUsageName = binAllocationUsageName;
        NutrientSelectionTableId = nutrientSelectionTableId;
        UsesLoadedResults = usesLoadedResults;
    }

    public string Description { get; }
    public string ConsumptionUsageName { get; }
    public string MarketUsageName { get; }
    public string StockUsageName { get; }
    public string ContractStockUsageName { get; }
    public string BinAllocationUsageName { get; }
    public int? NutrientSelectionTableId { get; }
    public bool UsesLoadedResults { get; }
}
