/*
 * Carries a description and an optional nutrient selection table id for taking a production order
 * snapshot.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrders;

public class ProductionOrderTakeSnapshotArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderTakeSnapshotArg"/> class.
    /// </summary>
    public ProductionOrderTakeSnapshotArg(string description, int? nutrientSelectionTableId)
    {
        this.Description = description;
        // A null table id is allowed, and the description is also stored as given, null included.
        this.NutrientSelectionTableId = nutrientSelectionTableId;
    }

    #endregion Constructors

    #region Properties

    public string Description { get; }
    public int? NutrientSelectionTableId { get; }

    #endregion Properties
}
