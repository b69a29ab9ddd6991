/*
 * Carries the results of applying constraints from products to the builder of
 * unsupported-constraint message rows; this is the same list type that
 * ProductionOrderProjectGetDataForOptimizeResult exposes.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.FunctionArguments.ProductionOrders;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectBuildUnsupportedConstraintsMessageRowsArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectBuildUnsupportedConstraintsMessageRowsArg"/> class.
    /// </summary>
    public ProductionOrderProjectBuildUnsupportedConstraintsMessageRowsArg(List<ProductionOrderApplyConstraintsFromProductResult> applyConstraintsFromProductResults)
    {
        // A null list throws ArgumentNullException here, so the builder never has to guard against
        // null, and empty lists are accepted.
        this.ApplyConstraintsFromProductResults = applyConstraintsFromProductResults ?? throw new ArgumentNullException(nameof(applyConstraintsFromProductResults));
    }

    #endregion Constructors

    #region Properties

    public List<ProductionOrderApplyConstraintsFromProductResult> ApplyConstraintsFromProductResults { get; }

    #endregion Properties
}
