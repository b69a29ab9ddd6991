/*
 * Sets the restriction type of one formula material by constraint type name; both values are fixed
 * at construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  public class FormulaSetMaterialRestrictionTypeArg : CustomFunctionArgument
  {
    public FormulaSetMaterialRestrictionTypeArg(
      FormulaMaterialArg formulaMaterialArg,
      string constraintTypeName)
    {
      FormulaMaterialArg = formulaMaterialArg;
      ConstraintTypeName = constraintTypeName;
    }

    public FormulaMaterialArg FormulaMaterialArg { get; private set; }

    public string ConstraintTypeName { get; private set; }
  }
}
