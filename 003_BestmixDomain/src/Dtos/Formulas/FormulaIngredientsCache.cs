/*
 * Holds a list of IngredientAnalysisValues together with five independent boolean flags. The flags
 * are all false on a new instance and are set and read by callers.
 */
using Bestmix.Domain.DomainObjects;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas
{
    public class FormulaIngredientsCache
    {
        public List<IngredientAnalysisValues> IngredientAnalysisValuesCache { get; set; }

        public bool FromMaterialConstraints { get; set; }

        public bool EnzymesApplied { get; set; }

        public bool RatiosCalculated { get; set; }

        public bool SumsCalculated { get; set; }

        public bool PhytaseEnzymesApplied { get; set; }
    }
}
