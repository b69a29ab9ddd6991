/*
 * Passes one flag, Synced, to the builder of material consumption lot rows; it is fixed at
 * construction and has the same shape as the material-rows argument.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectBuildMaterialConsumptionLotRowsArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectBuildMaterialConsumptionLotRowsArg"/> class.
    /// </summary>
    public ProductionOrderProjectBuildMaterialConsumptionLotRowsArg(bool synced)
    {
        this.Synced = synced;
    }

    #endregion Constructors

    #region Properties

    public bool Synced { get; }

    #endregion Properties
}
