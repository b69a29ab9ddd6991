/*
 * A named list of feeding-sheet nutrient entries that adds nothing to List.
 */
#nullable enable
namespace Bestmix.Domain.Dtos.Formulas;

public class ScriptFormulaFeedingSheetNutrients : List<ScriptFormulaFeedingSheetNutrient>
{
}
