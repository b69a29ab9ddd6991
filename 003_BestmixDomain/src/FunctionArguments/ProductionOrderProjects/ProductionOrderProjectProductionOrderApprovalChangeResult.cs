/*
 * Records the result of an approval change for one production order: its save data, plus when and
 * by whom it was approved. It is sealed, does not derive from CustomFunctionArgument, and is the
 * element type of ProductionOrderProjectApprovalResult.ChangedProductionOrderResults.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.DomainObjectInterfaces;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public sealed class ProductionOrderProjectProductionOrderApprovalChangeResult
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectProductionOrderApprovalChangeResult"/> class.
    /// </summary>
    public ProductionOrderProjectProductionOrderApprovalChangeResult(GenericSaveData genericSaveData, DateTime? approvedOn, string approvedBy)
    {
        this.GenericSaveData = genericSaveData;
        this.ApprovedOn = approvedOn;
        this.ApprovedBy = approvedBy;
    }

    #endregion Constructors

    #region Properties

    public GenericSaveData GenericSaveData { get; }
    public DateTime? ApprovedOn { get; }
    public string ApprovedBy { get; }

    #endregion Properties
}
