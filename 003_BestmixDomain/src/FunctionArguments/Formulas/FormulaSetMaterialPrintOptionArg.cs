/*
 * Sets the print option of one formula material, given by type name; both properties stay
 * settable, and the empty constructor leaves them null.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  public class FormulaSetMaterialPrintOptionArg : CustomFunctionArgument
  {
    public FormulaSetMaterialPrintOptionArg()
    {
    }

    public FormulaSetMaterialPrintOptionArg(
      FormulaMaterialArg formulaMaterialArg,
      string printOptionTypeName)
    {
      FormulaMaterialArg = formulaMaterialArg;
      PrintOptionTypeName = printOptionTypeName;
    }

    public FormulaMaterialArg FormulaMaterialArg { get; set; }

    public string PrintOptionTypeName { get; set; }
  }
}
