using Norrorel.Framework.Core;
using Bestmix.Domain.Blobs;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  /// <summary>
  /// Carries a new external constraint value for one field. DoubleConstraint and IntegerConstraint
  /// are both nullable and stored side by side, and the handler decides which of them applies.
  /// Optional framework data carries the framework's constraint and a flag marking the value as
  /// overwritten.
  /// </summary>
  public class FormulaSetExternalConstraintValueArg : CustomFunctionArgument
  {
    /// <summary>
    /// Leaves every property at its default, so Id is 0 and references are null until set.
    /// </summary>
    public FormulaSetExternalConstraintValueArg()
    {
    }

    public FormulaSetExternalConstraintValueArg(
      int id,
      string fieldName,
      string constraintTypeName,
      double? doubleConstraint,
      int? integerConstraint,
      ExternalMaterialConstraint frameworkExternalMaterialConstraint = null,
      bool isFrameworkValueOverwritten = false)
    {
      Id = id;
      FieldName = fieldName;
      ConstraintTypeName = constraintTypeName;
      DoubleConstraint = doubleConstraint;
      IntegerConstraint = integerConstraint;
      FrameworkExternalMaterialConstraint = frameworkExternalMaterialConstraint;
      IsFrameworkValueOverwritten = isFrameworkValueOverwritten;
    }

    public int Id { get; set; }

    public string FieldName { get; set; }

    public string ConstraintTypeName { get; set; }

    public double? DoubleConstraint { get; set; }

    public int? IntegerConstraint { get; set; }

    public ExternalMaterialConstraint FrameworkExternalMaterialConstraint { get; set; }

    public bool IsFrameworkValueOverwritten { get; set; }
  }
}
