/*
 * Requests a restore as of SnapshotTime, with four flags choosing which usage kinds take part:
 * consumption, stock, contract stock and bin allocation. The DateTime is kept as given, so its
 * Kind (local, UTC or unspecified) is whatever the caller supplied.
 */
using System;

using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendRestoreSnapshotArg : CustomFunctionArgument
{
    public RecipeMultiblendRestoreSnapshotArg(DateTime snapshotTime,
        bool consumptionUsage,
        bool stockUsage,
        bool contractStockUsage,
        bool binAllocationUsage)
    {
        SnapshotTime = snapshotTime;
        ConsumptionUsage = consumptionUsage;
        StockUsage = stockUsage;
        ContractStockUsage = contractStockUsage;
        BinAllocationUsage = binAllocationUsage;
    }

    public DateTime SnapshotTime { get; }
    public bool ConsumptionUsage { get; }
    public bool StockUsage { get; }
    public bool ContractStockUsage { get; }
    public bool BinAllocationUsage { get; }
}
