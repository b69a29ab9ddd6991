/*
 * Reports the outcome of an approval change: one change entry per production order in the list,
 * plus three flags, two about permissions for production orders and lots and one about lot
 * available amounts. All four values are set once in the constructor and exposed read-only.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectApprovalResult : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectApprovalResult"/> class.
    /// </summary>
    public ProductionOrderProjectApprovalResult(List<ProductionOrderProjectProductionOrderApprovalChangeResult> changedProductionOrderResults, bool insufficientPermissionsProductionOrders, bool insufficientPermissionsLots, bool lotsHaveInsufficientAvailableAmounts)
    {
        // This list is stored without a null check, so a null value reaches readers unchanged.
        this.ChangedProductionOrderResults = changedProductionOrderResults;
        this.InsufficientPermissionsProductionOrders = insufficientPermissionsProductionOrders;
        this.InsufficientPermissionsLots = insufficientPermissionsLots;
        this.LotsHaveInsufficientAvailableAmounts = lotsHaveInsufficientAvailableAmounts;
    }

    #endregion Constructors

    #region Properties

    public List<ProductionOrderProjectProductionOrderApprovalChangeResult> ChangedProductionOrderResults { get; }
    /// <summary>
    /// The three flags are independent, and any combination can be passed, including all false.
    /// </summary>
    public bool InsufficientPermissionsProductionOrders { get; }
    public bool InsufficientPermissionsLots { get; }
    public bool LotsHaveInsufficientAvailableAmounts { get; }

    #endregion Properties
}
