/*
 * Sets the numeric factor of one internal material constraint for one material. The constraint is
 * identified by id and type name and the material by id, type name and concentrate flag. It has
 * the same shape as the combination argument, except that Value is a nullable double.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  public class FormulaSetInternalMaterialConstraintFactorArg : CustomFunctionArgument
  {
    public FormulaSetInternalMaterialConstraintFactorArg(
      int internalMaterialConstraintId,
      string bestmixInternalMaterialConstraintTypeName,
      int materialId,
      string materialTypeName,
      bool isConcentrate,
      double? value)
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
    /// Null lets a caller clear the factor rather than set a number.
    /// </summary>
    public double? Value { get; set; }
  }
}
