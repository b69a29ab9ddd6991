using System;
using Norrorel.Framework.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Dtos.Solver;

namespace Bestmix.Domain.Dtos.Procision;

/// <summary>
/// This interface is to be implemented by any objects that need to interact with the production order project.
/// </summary>
/// This interface defines common properties required for a row in a production order. Objects implementing this interface can
/// be used in production order project processes such as optimization, data initialization,  synchronization,
///  and liquidation.
public interface IProductionOrderRow : ICanBeSaved, IHasId, IHasAuditFields, IHasCustomerIdAndSiteId, IHasTemplate, IHasParameterValues, IArchive, IHasOptimizationStatus
{
    /// <summary>
    /// Code and FolderId place the order within the folder tree.
    /// </summary>
    string Code { get; }
    int FolderId { get; }

    string DomainSubTypeName { get; }
    string Memo { get; }
    int PONumber { get; }
    /// <summary>
    /// Nullable ids mean no price list or production line has been assigned.
    /// </summary>
    int? IngredientPricelistId { get; }
    int? ProductionLineId { get; }
    DateTime? ProductionDate { get; }
    /// <summary>
    /// Null means the number of batches is not set.
    /// </summary>
    int? NrOfBatches { get; }
    string InternalReference { get; }
    int ProductMasterId { get; }
    int ProductId { get; }
    bool IsInclude { get; }
    /// <summary>
    /// Include composition applies when IsInclude is true.
    /// </summary>
    CompositionValueCollection ProductionOrderIncludeComposition { get; }
    MaterialConstraintCollection ProductionOrderMaterialConstraints { get; }
    /// <summary>
    /// Added material constraints are kept apart from the order's own material constraints.
    /// </summary>
    MaterialConstraintCollection ProductionOrderAddedMaterialConstraints { get; }
    /// <summary>
    /// Lot constraints and lot composition describe the lots used by the order.
    /// </summary>
    MaterialConstraintCollection ProductionOrderLotConstraints { get; }
    CompositionValueCollection ProductionOrderLotComposition { get; }
    /// <summary>
    /// ApprovedOn and ApprovedBy go together with IsApproved.
    /// </summary>
    DateTime? ApprovedOn { get; }
    bool IsApproved { get; }
    string ApprovedBy { get; }
    bool WithRejectedMaterials { get; }
    /// <summary>
    /// IngoingQuantity and Quantity are both nullable, so null means not yet known.
    /// </summary>
    double? IngoingQuantity { get; }
    double? Quantity { get; }
    /// <summary>
    /// AllowedDeviation is null when no deviation is allowed for.
    /// </summary>
    public double? AllowedDeviation { get; }
}
