/*
 * Carries the updates to apply after a production order export: exported base quantities per lot,
 * the order ids to mark exported, and the order numbers and lot ids to archive.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Procision;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

/// <summary>
/// Each collection is stored as given, with no null check, in a get-only property whose contents
/// can still change.
/// </summary>
public class ProductionOrderPostExportDataUpdateArg(List<LotExportedQuantityValue> lotExportedBaseQuantities, HashSet<int> productionOrderIdsToMarkAsExported, HashSet<int> productionOrderNumbersToArchive, HashSet<int> lotIdsToArchive) : CustomFunctionArgument
{
    public List<LotExportedQuantityValue> LotExportedBaseQuantities { get; } = lotExportedBaseQuantities;
    public HashSet<int> ProductionOrderIdsToMarkAsExported { get; } = productionOrderIdsToMarkAsExported;
    public HashSet<int> ProductionOrderNumbersToArchive { get; } = productionOrderNumbersToArchive;
    public HashSet<int> LotIdsToArchive { get; } = lotIdsToArchive;
}
