/*
 * Carries the lot composition rows that are to be updated where prices are missing.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Dtos.Procision.Rows;

namespace Bestmix.Domain.FunctionArguments.ProductionOrders;

public class ProductionOrderUpdateLotRowsWithMissingPricesArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderUpdateLotRowsWithMissingPricesArg"/> class.
    /// </summary>
    public ProductionOrderUpdateLotRowsWithMissingPricesArg(ProductionOrderLotCompositionRowCollection compositionLotRows)
    {
        // A null collection throws ArgumentNullException here, so the update code always receives
        // a rows object, even when it holds no rows.
        this.CompositionLotRows = compositionLotRows ?? throw new ArgumentNullException(nameof(compositionLotRows));
    }

    #endregion Constructors

    #region Properties

    public ProductionOrderLotCompositionRowCollection CompositionLotRows { get; }

    #endregion Properties
}
