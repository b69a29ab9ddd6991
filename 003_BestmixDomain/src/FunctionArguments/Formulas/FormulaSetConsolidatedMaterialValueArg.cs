/*
 * Carries a new value for one field of a consolidated material. The material is identified by
 * ingredient id and concentrate flag. Optional framework data lets the caller pass the framework's
 * own constraint and mark the value as overriding it.
 */
using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  public class FormulaSetConsolidatedMaterialValueArg : CustomFunctionArgument
  {
    public FormulaSetConsolidatedMaterialValueArg(
      int ingredientId,
      bool isConcentrate,
      string fieldName,
      double? newValue,
      ConsolidatedMaterialConstraint frameworkConsolidatedMaterialConstraint = null,
      bool isFrameworkValueOverwritten = false)
    {
      IngredientId = ingredientId;
      IsConcentrate = isConcentrate;
      FieldName = fieldName;
      NewValue = newValue;
      FrameworkConsolidatedMaterialConstraint = frameworkConsolidatedMaterialConstraint;
      IsFrameworkValueOverwritten = isFrameworkValueOverwritten;
    }

    public int IngredientId { get; private set; }

    public bool IsConcentrate { get; set; }

    public string FieldName { get; private set; }

    /// <summary>
    /// Nullable, so a change can clear a value as well as set a number.
    /// </summary>
    public double? NewValue { get; private set; }

    public ConsolidatedMaterialConstraint FrameworkConsolidatedMaterialConstraint { get; set; }

    public bool IsFrameworkValueOverwritten { get; set; }
  }
}
