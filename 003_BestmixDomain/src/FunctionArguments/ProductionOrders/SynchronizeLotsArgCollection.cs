/*
 * Bundles lot synchronization items with a save-after-sync flag; its result counterpart,
 * ProductionOrderSynchronizeLotsResultCollection, has the same flag.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrders;

public class SynchronizeLotsArgCollection : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="SynchronizeLotsArgCollection"/> class.
    /// </summary>
    public SynchronizeLotsArgCollection(List<ProductionOrderSynchronizeLotsArgItem> syncArgs, bool saveAfterSync)
    {
        // The item list itself is not null-checked, though each item rejects a null order or a
        // null lot id list.
        this.SyncArgs = syncArgs;
        this.SaveAfterSync = saveAfterSync;
    }

    #endregion Constructors

    #region Properties

    public List<ProductionOrderSynchronizeLotsArgItem> SyncArgs { get; }
    public bool SaveAfterSync { get; }

    #endregion Properties
}
