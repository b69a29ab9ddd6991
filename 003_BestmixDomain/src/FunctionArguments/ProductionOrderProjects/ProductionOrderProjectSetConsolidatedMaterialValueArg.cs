/*
 * Describes a single edit to a consolidated material value: the main production order, the
 * material as a NorrorelTypedId, the constraint type and the field (both given as names), and the
 * new value.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrderProjects;

public class ProductionOrderProjectSetConsolidatedMaterialValueArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderProjectSetConsolidatedMaterialValueArg"/> class.
    /// </summary>
    public ProductionOrderProjectSetConsolidatedMaterialValueArg(int mainProductionOrderId, NorrorelTypedId materialTypedId, string constraintTypeName, string fieldName, double? newValue)
    {
        this.MainProductionOrderId = mainProductionOrderId;
        this.MaterialTypedId = materialTypedId;
        this.ConstraintTypeName = constraintTypeName;
        this.FieldName = fieldName;
        // NewValue is a nullable double, so null is a valid input, and no argument is validated
        // here.
        this.NewValue = newValue;
    }

    #endregion Constructors

    #region Properties

    public int MainProductionOrderId { get; }
    public NorrorelTypedId MaterialTypedId { get; }
    public string ConstraintTypeName { get; }
    public string FieldName { get; }
    public double? NewValue { get; }

    #endregion Properties
}
