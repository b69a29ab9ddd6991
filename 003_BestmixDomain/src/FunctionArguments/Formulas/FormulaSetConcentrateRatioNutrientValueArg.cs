/*
 * Carries one value change for a concentrate ratio nutrient. The nutrient and its numerator and
 * denominator nutrients are given by id, and the constraint type is given by name. FieldName
 * selects which field to change, and NewValue holds the value for it.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  public class FormulaSetConcentrateRatioNutrientValueArg : CustomFunctionArgument
  {
    public FormulaSetConcentrateRatioNutrientValueArg(
      string constraintTypeName,
      int nutrientId,
      int numeratorNutrientId,
      int denominatorNutrientId,
      string fieldName,
      object newValue)
    {
      ConstraintTypeName = constraintTypeName;
      NutrientId = nutrientId;
      NumeratorNutrientId = numeratorNutrientId;
      DenominatorNutrientId = denominatorNutrientId;
      FieldName = fieldName;
      NewValue = newValue;
    }

    public string ConstraintTypeName { get; private set; }

    public int NutrientId { get; private set; }

    /// <summary>
    /// The numerator and denominator ids are passed alongside NutrientId so the handler can locate
    /// the ratio by its component nutrients as well.
    /// </summary>
    public int NumeratorNutrientId { get; private set; }

    public int DenominatorNutrientId { get; private set; }

    public string FieldName { get; private set; }

    /// <summary>
    /// Typed as object so one argument class can carry values for different fields; readers must
    /// cast it to the type the field expects.
    /// </summary>
    public object NewValue { get; private set; }
  }
}
