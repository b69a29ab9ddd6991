/*
 * Carries an optimization status name and the optimization results for each production order.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Procision;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectSetOptimizationStatusArg(string optimizationStatusName, List<ProductionOrderOptimizationResult> productionOrderOptimizationResults) : CustomFunctionArgument
{
    /// <summary>
    /// Both arguments throw ArgumentNullException on null at construction, but the public setters
    /// still let null be assigned later.
    /// </summary>
    public string OptimizationStatusName { get; set; } = optimizationStatusName ?? throw new ArgumentNullException(nameof(OptimizationStatusName));
    
    public List<ProductionOrderOptimizationResult> ProductionOrderOptimizationResults { get; set; } = productionOrderOptimizationResults ?? throw new ArgumentNullException(nameof(productionOrderOptimizationResults));
}
