/*
 * Carries the ids of the production orders taking part in a shared-state sync, stored as given
 * without a null check.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectSyncSharedStateArg(List<int> participatingProductionOrderIds) : CustomFunctionArgument
{
    public List<int> ParticipatingProductionOrderIds { get; } = participatingProductionOrderIds;
}
