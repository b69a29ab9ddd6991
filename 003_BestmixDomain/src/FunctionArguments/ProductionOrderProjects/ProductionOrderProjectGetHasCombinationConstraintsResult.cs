/*
 * Answers the combination-constraint query with the ids of production orders that have such
 * constraints, as a list set once at construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectGetHasCombinationConstraintsResult : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectGetHasCombinationConstraintsResult"/> class.
    /// </summary>
    public ProductionOrderProjectGetHasCombinationConstraintsResult(List<int> productionOrderIdsThatHaveCombinationConstraints)
    {
        // The list is stored without a null check, so a null list reaches readers unchanged.
        this.ProductionOrderIdsThatHaveCombinationConstraints = productionOrderIdsThatHaveCombinationConstraints;
    }

    #endregion Constructors

    #region Properties

    public List<int> ProductionOrderIdsThatHaveCombinationConstraints { get; }

    #endregion Properties
}
