/*
 * Sets, for one lot under a parent production order, whether complete packaging is ignored; all
 * three values are fixed at construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrders;

public sealed class ProductionOrderSetIgnoreCompletePackagingArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Both ids are taken as passed, with no range check.
    /// </summary>
    public ProductionOrderSetIgnoreCompletePackagingArg(int parentProductionOrderId, int lotId, bool ignoreCompletePackaging)
    {
        this.ParentProductionOrderId = parentProductionOrderId;
        this.LotId = lotId;
        this.IgnoreCompletePackaging = ignoreCompletePackaging;
    }

    #endregion Constructors

    #region Properties

    public int ParentProductionOrderId { get; }
    public int LotId { get; }
    public bool IgnoreCompletePackaging { get; }

    #endregion Properties
}
