/*
 * Sets a formula's evaporation method by name. Flags are passed along for the evaluation and
 * financial equations and for recalculation, which defaults to true.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas
{
  public class FormulaSetEvaporationMethodArg : CustomFunctionArgument
  {
    public FormulaSetEvaporationMethodArg(
      string evaporationMethod,
      bool automaticRunEvaluationEquation,
      bool automaticRunFinancialEquation,
      bool calculate = true)
    {
      EvaporationMethod = evaporationMethod;
      AutomaticRunEvaluationEquation = automaticRunEvaluationEquation;
      AutomaticRunFinancialEquation = automaticRunFinancialEquation;
      Calculate = calculate;
    }

    public string EvaporationMethod { get; private set; }

    public bool AutomaticRunEvaluationEquation { get; private set; }

    public bool AutomaticRunFinancialEquation { get; private set; }

    public bool Calculate { get; private set; }
  }
}
