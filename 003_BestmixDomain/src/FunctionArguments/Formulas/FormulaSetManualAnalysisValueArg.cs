/*
 * Sets a manual analysis value for one nutrient under one constraint type; NewValue is nullable,
 * so the value can be cleared.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  public class FormulaSetManualAnalysisValueArg : CustomFunctionArgument
  {
    public FormulaSetManualAnalysisValueArg(
      int nutrientId,
      string constraintTypeName,
      double? newValue)
    {
      NutrientId = nutrientId;
      ConstraintTypeName = constraintTypeName;
      NewValue = newValue;
    }

    public int NutrientId { get; private set; }

    public string ConstraintTypeName { get; private set; }

    public double? NewValue { get; private set; }
  }
}
