/*
 * A list of feeding-sheet composition values, with no members of its own.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas;

public class ScriptFormulaFeedingSheetComposition : List<ScriptFormulaFeedingSheetCompositionValue>
{
}
