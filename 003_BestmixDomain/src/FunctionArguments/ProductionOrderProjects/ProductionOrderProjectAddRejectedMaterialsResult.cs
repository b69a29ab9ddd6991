/*
 * Returns the ids of production orders that changed, as the counterpart of the rejected-materials
 * argument that passes ids in.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectAddRejectedMaterialsResult : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectAddRejectedMaterialsResult"/> class.
    /// </summary>
    public ProductionOrderProjectAddRejectedMaterialsResult(List<int> changedProductionOrderIds)
    {
        // Null is rejected, so a caller reading the result always gets a list, though it may be
        // empty.
        this.ChangedProductionOrderIds = changedProductionOrderIds ?? throw new ArgumentNullException(nameof(changedProductionOrderIds));
    }

    #endregion Constructors

    #region Properties

    public List<int> ChangedProductionOrderIds { get; }

    #endregion Properties
}
