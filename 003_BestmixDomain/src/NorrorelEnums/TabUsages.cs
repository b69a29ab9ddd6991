/*
 * An immutable positional record holds one multiblend material tab usage for each tab, plus a
 * multiple global constraint types flag, and compares by value. TabUsageOptions carries the
 * init-only switches a caller sets when building one.
 */
using Norrorel.Framework.NorrorelEnums;

namespace Bestmix.Domain.NorrorelEnums;

/// <summary>
/// Usage on each of the respective tabs
/// </summary>
public record TabUsages(RecipeMultiblendMaterialTabUsage ConsumptionUsage,
                        RecipeMultiblendMaterialTabUsage MarketUsage,
                        RecipeMultiblendMaterialTabUsage StockUsage,
                        RecipeMultiblendMaterialTabUsage ContractStockUsage,
                        RecipeMultiblendMaterialTabUsage ContractUsage,
                        RecipeMultiblendMaterialTabUsage BinAllocationUsage,
                        RecipeMultiblendMaterialTabUsage OverviewUsage,
                        RecipeMultiblendMaterialTabUsage PositionMonitorUsage,
                        bool HasMultipleGlobalConstraintTypes);

/// <summary>
/// Every option is init-only, so an instance is fixed once its object initializer runs, and any
/// option left out stays false.
/// </summary>
public class TabUsageOptions
{
    public bool ApplyStock { get; init; }

    public bool ApplyContractStock { get; init; }

    public bool ApplyContract { get; init; }

    public bool ApplyBinAllocation { get; init; }

    public bool ApplyTransfer { get; init; }

    public bool IsBatchProject { get; init; }

    public bool IsMultiDimension { get; init; }
}
