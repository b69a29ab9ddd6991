/*
 * Describes one edit to a nutrient value: the main formula as a NorrorelTypedId, the nutrient id,
 * the field and constraint type names, and the new value.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.ProductionOrders;

public class ProductionOrderSetNutrientValueArg : CustomFunctionArgument
{
    #region Constructors

    /// <summary>
    /// Initializes a new instance of the <see cref="ProductionOrderSetNutrientValueArg"/> class.
    /// </summary>
    public ProductionOrderSetNutrientValueArg(NorrorelTypedId mainFormulaTypedId, int nutrientId, string fieldName, string constraintTypeName, object newValue)
    {
        this.MainFormulaTypedId = mainFormulaTypedId;
        this.NutrientId = nutrientId;
        this.FieldName = fieldName;
        this.ConstraintTypeName = constraintTypeName;
        // NewValue is an untyped object and no argument is checked here, so validation is left to
        // the code that consumes this argument.
        this.NewValue = newValue;
    }

    #endregion Constructors

    #region Properties

    public NorrorelTypedId MainFormulaTypedId { get; }
    public int NutrientId { get; }
    public string FieldName { get; }
    public string ConstraintTypeName { get; }
    public object NewValue { get; }

    #endregion Properties
}
