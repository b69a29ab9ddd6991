/*
 * Typed list of ration values that also implements IScriptFormulaProjectFormulas.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Projects
{
    public class ScriptRationProjectRations : List<ScriptRationProjectRationValue>, IScriptFormulaProjectFormulas
    {
    }
}
