using Norrorel.Framework.Attributes;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.SharedFunctions;

namespace Bestmix.Business.SharedFunctionExecutors.Procision.ProductionOrderProjects;

[ExecutesSharedFunction(nameof(SharedFunction.ProductionOrderProjectBuildConsolidatedMaterialDetailRows), false)]
public class ProductionOrderProjectBuildConsolidatedMaterialDetailRows : BestmixSharedFunctionExecutor<ProductionOrderProject>
{
    /// <summary>
    /// The tolerance is 1e-5, which is 0.00001.
    /// </summary>
    const double _tol = 1e-5;
}
