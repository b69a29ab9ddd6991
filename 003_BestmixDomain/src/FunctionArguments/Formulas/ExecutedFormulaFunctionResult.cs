/*
 * Immutable result with one flag, fixed at construction, saying whether the evaluation equation
 * should run.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas;

public class ExecutedFormulaFunctionResult : CustomFunctionArgument
{
    public ExecutedFormulaFunctionResult(bool runEvaluationEquation)
    {
        RunEvaluationEquation = runEvaluationEquation;
    }

    public bool RunEvaluationEquation { get; private set; }
}
