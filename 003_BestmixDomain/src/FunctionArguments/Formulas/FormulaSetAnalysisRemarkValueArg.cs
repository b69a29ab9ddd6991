/*
 * Identifies one analysis remark by nutrient id and constraint type name and carries its new text
 * value; all properties are read-only after construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  public class FormulaSetAnalysisRemarkValueArg : CustomFunctionArgument
  {
    public FormulaSetAnalysisRemarkValueArg(
      int nutrientId,
      string constraintTypeName,
      string newValue)
    {
      NutrientId = nutrientId;
      ConstraintTypeName = constraintTypeName;
      NewValue = newValue;
    }

    public int NutrientId { get; private set; }

    public string ConstraintTypeName { get; private set; }

    public string NewValue { get; private set; }
  }
}
