/*
 * Carries an approval toggle and the production orders it applies to, identified by order number
 * rather than by loaded object.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderApprovalFromOverviewArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderApprovalFromOverviewArg"/> class.
    /// </summary>
    public ProductionOrderApprovalFromOverviewArg(bool approve, HashSet<int> productionOrderNumbers)
    {
        this.Approve = approve;
        this.ProductionOrderNumbers = productionOrderNumbers ?? throw new ArgumentNullException(nameof(productionOrderNumbers));
    }

    #endregion Constructors

    #region Properties

    public bool Approve { get; }
    /// <summary>
    /// Because this is a set, it never holds the same number twice, and the constructor rejects
    /// null.
    /// </summary>
    public HashSet<int> ProductionOrderNumbers { get; }

    #endregion Properties
}
