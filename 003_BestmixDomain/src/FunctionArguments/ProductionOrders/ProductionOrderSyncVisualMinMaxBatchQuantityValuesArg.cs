/*
 * Carries a min/max batch quantity row, the name of the changed field, a parent node id and an
 * optional evaporation flag for synchronizing visual values.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.DomainObjectInterfaces;

namespace Bestmix.Domain.FunctionArguments.ProductionOrders;

public class ProductionOrderSyncVisualMinMaxBatchQuantityValuesArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderSyncVisualMinMaxBatchQuantityValuesArg"/> class.
    /// </summary>
    public ProductionOrderSyncVisualMinMaxBatchQuantityValuesArg(VisualMinMaxBatchQuantityDto row, string fieldName, int parentNodeId, bool revertEvaporation = false)
    {
        this.Row = row;
        this.FieldName = fieldName;
        this.ParentNodeId = parentNodeId;
        // RevertEvaporation defaults to false when the caller omits it, and the other values are
        // stored unchecked.
        this.RevertEvaporation = revertEvaporation;
    }

    #endregion Constructors

    #region Properties

    public VisualMinMaxBatchQuantityDto Row { get; }
    public string FieldName { get; }
    public int ParentNodeId { get; }
    public bool RevertEvaporation { get; }

    #endregion Properties
}
