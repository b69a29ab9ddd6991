/*
 * Sets the restriction type, given by name, for a consolidated material identified by ingredient
 * id and concentrate flag; only IsConcentrate can be changed after construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  public class FormulaSetConsolidatedMaterialRestrictionTypeArg : CustomFunctionArgument
  {
    public FormulaSetConsolidatedMaterialRestrictionTypeArg(
      int ingredientId,
      bool isConcentrate,
      string constraintTypeName)
    {
      IngredientId = ingredientId;
      IsConcentrate = isConcentrate;
      ConstraintTypeName = constraintTypeName;
    }

    public int IngredientId { get; private set; }

    public string ConstraintTypeName { get; private set; }

    public bool IsConcentrate { get; set; }
  }
}
