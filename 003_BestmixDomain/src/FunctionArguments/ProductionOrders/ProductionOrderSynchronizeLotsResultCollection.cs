/*
 * Returns the items produced by lot synchronization together with a save-after-sync flag,
 * mirroring the flag on SynchronizeLotsArgCollection.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrders;

public class ProductionOrderSynchronizeLotsResultCollection : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderSynchronizeLotsResultCollection"/> class.
    /// </summary>
    public ProductionOrderSynchronizeLotsResultCollection(List<ProductionOrderSynchronizeLotsResultItem> syncedItems, bool saveAfterSync)
    {
        // The item list is stored without a null check, so a null list reaches readers as given.
        this.SyncedItems = syncedItems;
        this.SaveAfterSync = saveAfterSync;
    }

    #endregion Constructors

    #region Properties

    public List<ProductionOrderSynchronizeLotsResultItem> SyncedItems { get; }
    public bool SaveAfterSync { get; }

    #endregion Properties
}
