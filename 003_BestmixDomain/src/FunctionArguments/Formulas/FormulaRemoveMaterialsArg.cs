/*
 * Bundles the materials to remove from a formula with three flags for the handler that reads it.
 * All values are set in the constructor, and only Proportionally can be changed afterwards.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  public class FormulaRemoveMaterialsArg : CustomFunctionArgument
  {
    public FormulaRemoveMaterialsArg(
      FormulaMaterialsArg formulaMaterialsArg,
      bool automaticRunEvaluationEquation,
      bool automaticRunFinancialEquation,
      bool proportionally = false)
    {
      FormulaMaterialsArg = formulaMaterialsArg;
      AutomaticRunEvaluationEquation = automaticRunEvaluationEquation;
      AutomaticRunFinancialEquation = automaticRunFinancialEquation;
      Proportionally = proportionally;
    }

    public FormulaMaterialsArg FormulaMaterialsArg { get; private set; }

    public bool AutomaticRunEvaluationEquation { get; private set; }

    public bool AutomaticRunFinancialEquation { get; private set; }

    public bool Proportionally { get; set; }
  }
}
