/*
 * Carries a request to approve or unapprove a list of production order objects, and both values
 * are fixed once the constructor returns.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjects.Procision;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class Procision_ApprovalArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="Procision_ApprovalArg"/> class.
    /// </summary>
    public Procision_ApprovalArg(bool approve, List<ProductionOrder> productionOrders)
    {
        this.Approve = approve;
        // A null list fails here with ArgumentNullException, so handlers can iterate it without a
        // null check.
        this.ProductionOrders = productionOrders ?? throw new ArgumentNullException(nameof(productionOrders));
    }

    #endregion Constructors
    #region Properties

    public bool Approve { get; }
    public List<ProductionOrder> ProductionOrders { get; }

    #endregion Properties
}
