/*
 * Names the production orders whose lots are reinitialized and says whether to save after syncing;
 * the id list is stored unchecked, so null passes through.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrders;

public class ReinitializeLotsArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ReinitializeLotsArg"/> class.
    /// </summary>
    public ReinitializeLotsArg(List<int> productionOrderIds, bool saveAfterSync)
    {
        this.ProductionOrderIds = productionOrderIds;
        this.SaveAfterSync = saveAfterSync;
    }

    #endregion Constructors

    #region Properties

    public List<int> ProductionOrderIds { get; }
    public bool SaveAfterSync { get; }

    #endregion Properties
}
