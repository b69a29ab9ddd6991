/*
 * Groups the four parts of a previous multiblend solution: formula composition, formula analysis,
 * material consumption and consolidated material consumption. Each part is created once in the
 * constructor and has no setter. Clear therefore empties the parts in place, and any reference
 * held elsewhere sees the same emptied object. HasPreviousSolutionData is true when any one part
 * holds data.
 */
using Norrorel.Framework.Core;

namespace Bestmix.Domain.Dtos.Multiblend
{
    public class RecipeMultiblendPreviousSolutionData
    {
        public RecipeMultiblendPreviousSolutionData()
        {
            PreviousSolutionFormulaComposition = new RecipeMultiblendPreviousSolutionFormulaComposition();
            PreviousSolutionFormulaAnalysis = new RecipeMultiblendPreviousSolutionFormulaAnalysis();
            PreviousSolutionMaterials = new RecipeMultiblendPreviousSolutionMaterials();
            PreviousSolutionConsolidatedMaterials = new RecipeMultiblendPreviousSolutionConsolidatedMaterials();
        }

        public RecipeMultiblendPreviousSolutionFormulaComposition PreviousSolutionFormulaComposition { get; }

        public RecipeMultiblendPreviousSolutionFormulaAnalysis PreviousSolutionFormulaAnalysis { get; }

        public RecipeMultiblendPreviousSolutionMaterials PreviousSolutionMaterials { get; }

        public RecipeMultiblendPreviousSolutionConsolidatedMaterials PreviousSolutionConsolidatedMaterials { get; }

        /// <summary>
        /// Starts true. No code in this class reads or resets it, so Clear leaves it unchanged.
        /// </summary>
        public bool CanOverwritePreviousSolution { get; set; } = true;

        public void Clear()
        {
            PreviousSolutionFormulaComposition.Clear();
            PreviousSolutionFormulaAnalysis.Clear();
            PreviousSolutionMaterials.Clear();
            PreviousSolutionConsolidatedMaterials.Clear();
        }

        public bool HasPreviousSolutionData =>
            PreviousSolutionFormulaComposition.HasPreviousSolutionData ||
            PreviousSolutionFormulaAnalysis.HasPreviousSolutionData ||
            PreviousSolutionMaterials.HasPreviousSolutionData ||
            PreviousSolutionConsolidatedMaterials.HasPreviousSolutionData;
    }
}
