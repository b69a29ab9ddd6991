/*
 * Asks which of the given production orders have combination constraints; the result type answers
 * with ProductionOrderIdsThatHaveCombinationConstraints.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectGetHasCombinationConstraintsArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectGetHasCombinationConstraintsArg"/> class.
    /// </summary>
    public ProductionOrderProjectGetHasCombinationConstraintsArg(List<int> productionOrderIds)
    {
        // Null is rejected here, while an empty list is stored as given.
        this.ProductionOrderIds = productionOrderIds ?? throw new ArgumentNullException(nameof(productionOrderIds));
    }

    #endregion Constructors

    #region Properties

    public List<int> ProductionOrderIds { get; }

    #endregion Properties
}
