using Norrorel.Framework.Core;
using System.Collections.Generic;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  /// <summary>
  /// Carries one field name and a list of deviation values for several nutrients, each identified
  /// by constraint type name and nutrient id.
  /// </summary>
  public class FormulaSetNutrientDeviationArg : CustomFunctionArgument
  {
    public string FieldName { get; set; }

    /// <summary>
    /// Starts empty so entries can be added right after construction.
    /// </summary>
    public List<NutrientDeviationValue> NutrientDeviationValues { get; set; } = new List<NutrientDeviationValue>();

    public class NutrientDeviationValue
    {
      public NutrientDeviationValue()
      {
      }

      public NutrientDeviationValue(string constraintTypeName, int nutrientId, object deviationValue)
      {
        ConstraintTypeName = constraintTypeName;
        NutrientId = nutrientId;
        DeviationValue = deviationValue;
      }

      public string ConstraintTypeName { get; set; }

      public int NutrientId { get; set; }

      /// <summary>
      /// Typed as object so different fields can be carried; readers must cast it to the type the
      /// field expects.
      /// </summary>
      public object DeviationValue { get; set; }
    }
  }
}
