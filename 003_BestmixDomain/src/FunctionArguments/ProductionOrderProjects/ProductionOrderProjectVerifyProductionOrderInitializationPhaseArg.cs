/*
 * Carries one production order id and the initialization phase to verify for it, both fixed at
 * construction in get-only properties.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Enums;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectVerifyProductionOrderInitializationPhaseArg(int productionOrderId, ProductionOrderInitializationPhase initializationPhase) : CustomFunctionArgument
{
    public int ProductionOrderId { get; } = productionOrderId;
    
    public ProductionOrderInitializationPhase InitializationPhase { get; } = initializationPhase;
}
