/*
 * Wraps one boolean flag, set in the constructor, for a function that copies template data into a
 * new formula.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.FunctionArguments.Formulas;

public class CopyTemplateDataInNewFormulaArg : CustomFunctionArgument
{
    public CopyTemplateDataInNewFormulaArg(bool isCopyFormula)
    {
        IsCopyFormula = isCopyFormula;
    }

    public bool IsCopyFormula { get; set; }
}
