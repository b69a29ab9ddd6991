/*
 * Sets the on/off state of one internal material constraint for one material. The constraint is
 * identified by id and type name and the material by id, type name and concentrate flag. It has
 * the same shape as the factor argument, except that Value here is a bool.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  public class FormulaSetInternalMaterialConstraintCombArg : CustomFunctionArgument
  {
    public FormulaSetInternalMaterialConstraintCombArg(
      int internalMaterialConstraintId,
      string bestmixInternalMaterialConstraintTypeName,
      int materialId,
      string materialTypeName,
      bool isConcentrate,
      bool value)
    {
      InternalMaterialConstraintId = internalMaterialConstraintId;
      BestmixInternalMaterialConstraintTypeName = bestmixInternalMaterialConstraintTypeName;
      MaterialId = materialId;
      MaterialTypeName = materialTypeName;
      IsConcentrate = isConcentrate;
      Value = value;
    }

    public int InternalMaterialConstraintId { get; set; }

    public string BestmixInternalMaterialConstraintTypeName { get; set; }

    public int MaterialId { get; set; }

    public string MaterialTypeName { get; set; }

    public bool IsConcentrate { get; set; }

    /// <summary>
    /// A plain bool with no unset state, unlike the nullable double carried by the factor variant.
    /// </summary>
    public bool Value { get; set; }
  }
}
