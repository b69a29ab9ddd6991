using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  /// <summary>
  /// Carries one field name and a batch of cost constraint values, one per material, so a single
  /// call can update several materials.
  /// </summary>
  public sealed class FormulaSetMaterialCostConstraintArg : CustomFunctionArgument
  {
    public string FieldName { get; set; }

    /// <summary>
    /// Starts as an empty list, so callers can add items straight after construction without
    /// allocating it.
    /// </summary>
    public List<MaterialCostConstraintValue> MaterialCostConstraintValues { get; set; } = new List<MaterialCostConstraintValue>();

    /// <summary>
    /// One material's entry: its typed id, an optional cost constraint value and a Use flag.
    /// </summary>
    public sealed class MaterialCostConstraintValue
    {
      /// <summary>
      /// Empty constructor for object initializers; leaves the id null and Use false.
      /// </summary>
      public MaterialCostConstraintValue()
      {
      }

      public MaterialCostConstraintValue(
        NorrorelTypedId materialTypedId,
        double? costConstraintValue,
        bool use)
      {
        MaterialTypedId = materialTypedId;
        CostConstraintValue = costConstraintValue;
        Use = use;
      }

      public NorrorelTypedId MaterialTypedId { get; set; }

      public double? CostConstraintValue { get; set; }

      public bool Use { get; set; }
    }
  }
}
