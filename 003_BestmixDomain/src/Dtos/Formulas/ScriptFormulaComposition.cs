/*
 * A list of per-material composition values, with no members of its own.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas;

public class ScriptFormulaComposition : List<ScriptFormulaCompositionValue>
{
}
