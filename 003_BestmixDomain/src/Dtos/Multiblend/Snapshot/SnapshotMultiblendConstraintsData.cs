/*
 * Records a multiblend's local integer-restriction flag and its constraint collections as JSON for
 * a snapshot. The take-snapshot argument decides which optional parts are included. Market, bin
 * allocation and consolidated constraints are always serialized; the bin allocation JSON is read
 * from InternalMaterialConstraints.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.FunctionArguments.Multiblend;

namespace Bestmix.Domain.Dtos.Multiblend.Snapshot;

public class SnapshotMultiblendConstraintsData
{
    public SnapshotMultiblendConstraintsData(RecipeMultiblend recipeMultiblend, RecipeMultiblendTakeSnapshotArg snapshotArg)
    {
        UseLocalIntegerRestrictions = recipeMultiblend.UseLocalIntegerRestrictions;
        // Usage is matched by name. When the consumption usage name does not match,
        // MaterialConstraintsJson stays null.
        if(snapshotArg.ConsumptionUsageName == RecipeMultiblendMaterialTabUsage.Consumption.Name)
        {
            MaterialConstraintsJson = recipeMultiblend.MaterialConstraints.ToJson();
        }
        MaterialMarketConstraintsJson = recipeMultiblend.MaterialMarketConstraints.ToJson();
        // Either a stock match or a contract-stock match is enough. With neither,
        // MaterialStockConstraintsJson stays null.
        if (snapshotArg.StockUsageName == RecipeMultiblendMaterialTabUsage.Stock.Name || snapshotArg.ContractStockUsageName == RecipeMultiblendMaterialTabUsage.ContractStock.Name)
        {
            MaterialStockConstraintsJson = recipeMultiblend.MaterialStockConstraints.ToJson();
        }
        MaterialBinAllocationConstraintJson = recipeMultiblend.InternalMaterialConstraints.ToJson();
        ConsolidatedMaterialConstraintsJson = recipeMultiblend.ConsolidatedMaterialConstraints.ToJson();
    }
    public bool UseLocalIntegerRestrictions { get; set; }
    public string MaterialConstraintsJson { get; set; }
    public string MaterialMarketConstraintsJson { get; set; }
    public string MaterialStockConstraintsJson { get; set; }
    public string MaterialBinAllocationConstraintJson { get; set; }
    public string ConsolidatedMaterialConstraintsJson { get; set; }
}
