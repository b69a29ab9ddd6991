/*
 * Carries five required flags for building material overview rows, named for market consumption,
 * stock, contract stock, contract and bin allocation. The constructor assigns each flag to a
 * get-only property. None has a default, so callers must pass all five in this order.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendBuildMaterialOverviewRowsArg : CustomFunctionArgument
{
    public RecipeMultiblendBuildMaterialOverviewRowsArg(
        bool isMarketConsumption,
        bool applyStock,
        bool applyContractStock,
        bool applyContract,
        bool applyBinAllocation)
    {
        IsMarketConsumption = isMarketConsumption;
        ApplyStock = applyStock;
        ApplyContractStock = applyContractStock;
        ApplyContract = applyContract;
        ApplyBinAllocation = applyBinAllocation;
    }

    public bool IsMarketConsumption { get; }
    public bool ApplyStock { get; }
    public bool ApplyContractStock { get; }
    public bool ApplyContract { get; }
    public bool ApplyBinAllocation { get; }
}
