/*
 * Switches rejected materials on or off, optionally for a set of production orders, with an extra
 * flag for shared state.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrders;

public class ProductionOrderSetWithRejectedMaterialsArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderSetWithRejectedMaterialsArg"/> class.
    /// </summary>
    public ProductionOrderSetWithRejectedMaterialsArg(bool withRejectedMaterials, bool useSharedState, HashSet<int> productionOrderIds = null)
    {
        this.WithRejectedMaterials = withRejectedMaterials;
        this.UseSharedState = useSharedState;
        // Omitting productionOrderIds or passing null yields an empty set, so ProductionOrderIds
        // is never null, and a caller can enumerate it without a check.
        this.ProductionOrderIds = productionOrderIds ?? new HashSet<int>();
    }

    #endregion Constructors

    #region Properties

    public HashSet<int> ProductionOrderIds { get; }
    public bool WithRejectedMaterials { get; }
    public bool UseSharedState { get; }

    #endregion Properties
}
