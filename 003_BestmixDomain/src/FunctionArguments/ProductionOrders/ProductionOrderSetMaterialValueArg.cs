/*
 * Describes one edit to a material value within a parent production order: the material, the
 * constraint type, the field, the composition view and the new value.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrders;

public class ProductionOrderSetMaterialValueArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderSetMaterialValueArg"/> class.
    /// </summary>
    public ProductionOrderSetMaterialValueArg(int parentProductionOrderId, NorrorelTypedId materialTypedId, string constraintTypeName, string fieldName, string compositionViewName, object newValue)
    {
        this.ParentProductionOrderId = parentProductionOrderId;
        this.MaterialTypedId = materialTypedId;
        this.ConstraintTypeName = constraintTypeName;
        this.FieldName = fieldName;
        this.CompositionViewName = compositionViewName;
        // NewValue is typed as object, so any value or null passes through unchanged, and its type
        // is not checked here.
        this.NewValue = newValue;
    }

    #endregion Constructors

    #region Properties

    public int ParentProductionOrderId { get; }
    public NorrorelTypedId MaterialTypedId { get; }
    public string ConstraintTypeName { get; }
    public string FieldName { get; }
    public string CompositionViewName { get; }
    public object NewValue { get; }

    #endregion Properties
}
