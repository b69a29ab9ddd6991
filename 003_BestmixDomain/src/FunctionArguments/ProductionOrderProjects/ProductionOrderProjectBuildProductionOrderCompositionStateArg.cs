/*
 * Names, by id, the main production order whose composition state is to be built; the id is fixed
 * at construction and is the only input.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectBuildProductionOrderCompositionStateArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectBuildProductionOrderCompositionStateArg"/> class.
    /// </summary>
    public ProductionOrderProjectBuildProductionOrderCompositionStateArg(int mainProductionOrderId)
    {
        this.MainProductionOrderId = mainProductionOrderId;
    }

    #endregion Constructors

    #region Properties

    public int MainProductionOrderId { get; }

    #endregion Properties
}
