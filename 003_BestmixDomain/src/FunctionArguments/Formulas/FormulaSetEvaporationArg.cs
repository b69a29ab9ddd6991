/*
 * Sets a formula's evaporation value and passes four flags to the handler that applies it; every
 * property is read-only after construction.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  public class FormulaSetEvaporationArg : CustomFunctionArgument
  {
    public FormulaSetEvaporationArg(
      double? evaporation,
      bool automaticRunEvaluationEquation,
      bool automaticRunFinancialEquation,
      bool calculate = true,
      bool setEntityEvaporation = true)
    {
      Evaporation = evaporation;
      AutomaticRunEvaluationEquation = automaticRunEvaluationEquation;
      AutomaticRunFinancialEquation = automaticRunFinancialEquation;
      Calculate = calculate;
      SetEntityEvaporation = setEntityEvaporation;
    }

    public double? Evaporation { get; private set; }

    public bool AutomaticRunEvaluationEquation { get; private set; }

    public bool AutomaticRunFinancialEquation { get; private set; }

    public bool Calculate { get; private set; }

    public bool SetEntityEvaporation { get; private set; }
  }
}
