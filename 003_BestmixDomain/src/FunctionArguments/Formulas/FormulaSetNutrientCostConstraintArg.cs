using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  /// <summary>
  /// Carries one field name and a batch of nutrient cost constraint values, so one call can update
  /// several nutrients.
  /// </summary>
  public sealed class FormulaSetNutrientCostConstraintArg : CustomFunctionArgument
  {
    public string FieldName { get; set; }

    /// <summary>
    /// Initialized empty so entries can be added at once; a nutrient is identified by constraint
    /// type name plus nutrient id.
    /// </summary>
    public List<NutrientCostConstraintValue> NutrientCostConstraintValues { get; set; } = new List<NutrientCostConstraintValue>();

    public sealed class NutrientCostConstraintValue
    {
      public NutrientCostConstraintValue()
      {
      }

      /// <summary>
      /// A null costConstraintValue clears the value; Use is stored separately, so the value and
      /// the flag can change independently.
      /// </summary>
      public NutrientCostConstraintValue(
        string constraintTypeName,
        int nutrientId,
        double? costConstraintValue,
        bool use)
      {
        ConstraintTypeName = constraintTypeName;
        NutrientId = nutrientId;
        CostConstraintValue = costConstraintValue;
        Use = use;
      }

      public string ConstraintTypeName { get; set; }

      public int NutrientId { get; set; }

      public double? CostConstraintValue { get; set; }

      public bool Use { get; set; }
    }
  }
}
