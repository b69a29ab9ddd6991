/*
 * Sets or, when LimitTypeId is null, clears the limit type of one nutrient. The nutrient is
 * located by analysis set name, nutrient id and constraint type name, and all values stay
 * settable.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  public class FormulaSetNutrientLimitTypeArg : CustomFunctionArgument
  {
    public FormulaSetNutrientLimitTypeArg(
      string bestmixAnalysisSetName,
      int nutrientId,
      string constraintTypeName,
      int? limitTypeId)
    {
      BestmixAnalysisSetName = bestmixAnalysisSetName;
      NutrientId = nutrientId;
      ConstraintTypeName = constraintTypeName;
      LimitTypeId = limitTypeId;
    }

    public string BestmixAnalysisSetName { get; set; }

    public int NutrientId { get; set; }

    public string ConstraintTypeName { get; set; }

    public int? LimitTypeId { get; set; }
  }
}
