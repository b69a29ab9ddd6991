/*
 * The result of saving dimensions for a formula and its sub-recipes, with sub-recipe dimension ids
 * keyed by formula id.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas;

public class SaveFormulaDimensionResult
{
    public FormulaSaveRecipeDimensionsResult? SavedFormulaDimension { get; set; }
    public List<FormulaSaveRecipeDimensionsResult>? SavedSubRecipeDimensions { get; set; }
    public Dictionary<int, int>? SavedSubRecipeDimensionIdsByFormulaId { get; set; }
}
