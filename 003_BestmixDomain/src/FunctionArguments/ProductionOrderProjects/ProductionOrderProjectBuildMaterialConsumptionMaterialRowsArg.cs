/*
 * Passes one flag, Synced, to the builder of material consumption material rows; the value cannot
 * change after construction, like the lot-rows argument.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectBuildMaterialConsumptionMaterialRowsArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectBuildMaterialConsumptionMaterialRowsArg"/> class.
    /// </summary>
    public ProductionOrderProjectBuildMaterialConsumptionMaterialRowsArg(bool synced)
    {
        this.Synced = synced;
    }

    #endregion Constructors

    #region Properties

    public bool Synced { get; }

    #endregion Properties
}
