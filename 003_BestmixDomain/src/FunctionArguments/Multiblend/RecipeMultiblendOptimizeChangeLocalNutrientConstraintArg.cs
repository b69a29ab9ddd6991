/*
 * Names a local nutrient constraint field to change by formula and nutrient id. The constraint
 * type travels as the string ConstraintTypeName rather than a typed value, so a misspelled name is
 * not caught when this object is built.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Multiblend;

public class RecipeMultiblendOptimizeChangeLocalNutrientConstraintArg : CustomFunctionArgument
{
    public RecipeMultiblendOptimizeChangeLocalNutrientConstraintArg(NorrorelTypedId formulaTypedId,
        int nutrientId,
        string fieldName,
        string constraintTypeName)
    {
        FormulaTypedId = formulaTypedId;
        NutrientId = nutrientId;
        FieldName = fieldName;
        ConstraintTypeName = constraintTypeName;
    }

    public NorrorelTypedId FormulaTypedId { get; }
    public int NutrientId { get; }
    public string FieldName { get; }
    public string ConstraintTypeName { get; }
}
