/*
 * Names an equation by id and the production orders it is to be run on.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectExecuteEquationArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectExecuteEquationArg"/> class.
    /// </summary>
    public ProductionOrderProjectExecuteEquationArg(int equationId, List<int> productionOrderIds)
    {
        this.EquationId = equationId;
        // The order id list is required and null fails with ArgumentNullException; the equation id
        // is taken as passed, with no range check.
        this.ProductionOrderIds = productionOrderIds ?? throw new ArgumentNullException(nameof(productionOrderIds));
    }

    #endregion Constructors

    #region Properties

    public int EquationId { get; }
    public List<int> ProductionOrderIds { get; }

    #endregion Properties
}
