/*
 * Sets or, when LimitTypeId is null, clears the limit type of one formula material.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  public class FormulaSetMaterialLimitTypeArg : CustomFunctionArgument
  {
    public FormulaSetMaterialLimitTypeArg(
      FormulaMaterialArg formulaMaterialArg,
      int? limitTypeId)
    {
      FormulaMaterialArg = formulaMaterialArg;
      LimitTypeId = limitTypeId;
    }

    public FormulaMaterialArg FormulaMaterialArg { get; set; }

    public int? LimitTypeId { get; set; }
  }
}
