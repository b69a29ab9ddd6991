/*
 * Passes one flag, Synced, to the builder of consolidated material overview rows; it is set at
 * construction and cannot change afterwards.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectBuildConsolidatedMaterialOverviewRowsArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectBuildConsolidatedMaterialOverviewRowsArg"/> class.
    /// </summary>
    public ProductionOrderProjectBuildConsolidatedMaterialOverviewRowsArg(bool synced)
    {
        this.Synced = synced;
    }

    #endregion Constructors

    #region Properties

    public bool Synced { get; }

    #endregion Properties
}
