/*
 * Sets a boolean for one material in an internal material combination constraint, with the
 * material given as an id plus a type name.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrders;

public class ProductionOrderSetInternalMaterialConstraintCombinationArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderSetInternalMaterialConstraintCombinationArg"/> class.
    /// </summary>
    public ProductionOrderSetInternalMaterialConstraintCombinationArg(int internalMaterialCombinationConstraintId, int materialId, string materialTypeName, bool value)
    {
        this.InternalMaterialCombinationConstraintId = internalMaterialCombinationConstraintId;
        // The assignments run in a different order from the parameters, which has no effect
        // because each one copies only its own argument.
        this.MaterialTypeName = materialTypeName;
        this.MaterialId = materialId;
        this.Value = value;
    }

    #endregion Constructors

    #region Properties

    public int InternalMaterialCombinationConstraintId { get; }
    public int MaterialId { get; }
    public string MaterialTypeName { get; }
    public bool Value { get; }

    #endregion Properties
}
