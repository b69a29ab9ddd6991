/*
 * Sets, for one lot under a parent production order, whether lot analysis is ignored, with the
 * same shape as the complete-packaging argument.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrders;

public sealed class ProductionOrderSetIgnoreLotAnalysisArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// The values are stored as passed and cannot change afterwards.
    /// </summary>
    public ProductionOrderSetIgnoreLotAnalysisArg(int parentProductionOrderId, int lotId, bool ignoreLotAnalysis)
    {
        this.ParentProductionOrderId = parentProductionOrderId;
        this.LotId = lotId;
        this.IgnoreLotAnalysis = ignoreLotAnalysis;
    }

    #endregion Constructors

    #region Properties

    public int ParentProductionOrderId { get; }
    public int LotId { get; }
    public bool IgnoreLotAnalysis { get; }

    #endregion Properties
}
