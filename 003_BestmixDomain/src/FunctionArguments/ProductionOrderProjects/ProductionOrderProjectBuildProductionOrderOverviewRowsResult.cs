/*
 * Returns the built production order overview rows together with two project-wide flags, one for
 * all orders approved and one for all orders unapproved.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Procision.Rows;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectBuildProductionOrderOverviewRowsResult : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectBuildProductionOrderOverviewRowsResult"/> class.
    /// </summary>
    public ProductionOrderProjectBuildProductionOrderOverviewRowsResult(
        ProductionOrderProjectProductionOrderRowCollection productionOrderRows,
        bool allProductionOrdersInProjectAreApproved,
        bool allProductionOrdersInProjectAreUnapproved)
    {
        // Null rows are rejected, so readers always get a collection.
        this.ProductionOrderRows = productionOrderRows ?? throw new ArgumentNullException(nameof(productionOrderRows));
        // The two flags are stored as passed and are not checked against each other or against the
        // rows, so their consistency depends entirely on the caller.
        this.AllProductionOrdersInProjectAreApproved = allProductionOrdersInProjectAreApproved;
        this.AllProductionOrdersInProjectAreUnapproved = allProductionOrdersInProjectAreUnapproved;
    }

    #endregion Constructors

    #region Properties

    public ProductionOrderProjectProductionOrderRowCollection ProductionOrderRows { get; }
    public bool AllProductionOrdersInProjectAreApproved { get; }
    public bool AllProductionOrdersInProjectAreUnapproved { get; }

    #endregion Properties
}
