/*
 * Holds the state shared across a recipe comparison. It keeps the recipe being compared, the
 * target formula or target dimension formulas, the ingredient price list and the nutrient
 * selection. It also keeps three phase trackers: one for the source recipe, one for the source
 * active product and one for the target. The constructor puts the source recipe in both
 * OriginalRecipe and SourceFormula; only SourceFormula can be replaced later.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Enums;
using Bestmix.Domain.ListObjects;
using Bestmix.Domain.Trackers.Formula;
using System;
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe
{
    public class CompareRecipeSharedState
    {
        public CompareRecipeSharedState(Recipe sourceRecipe, string translatedEnumKey, string translatedRatioEnumKey)
        {
            OriginalRecipe = sourceRecipe;
            SourceFormula = sourceRecipe;
            TranslatedEnumKey = translatedEnumKey;
            TranslatedRatioEnumKey = translatedRatioEnumKey;
            // NutrientSelectionValues starts as an empty collection, while the other nutrient
            // settings and the target properties stay null until set.
            NutrientSelectionValues = new NutrientSelectionValueCollection();

            SourceRecipePhase = new CompareFormulaPhaseTracker();
            // Only the source recipe tracker gets ClearDirty with FullyInitialized at
            // construction; the active-product and target trackers are left as newly created.
            SourceRecipePhase.ClearDirty(CompareFormulaPhase.FullyInitialized);
            SourceActiveProductPhase = new CompareFormulaPhaseTracker();
            TargetPhase = new CompareFormulaPhaseTracker();
        }

        public Recipe OriginalRecipe { get; }
        public Formula SourceFormula { get; set; }
        public Formula? TargetFormula { get; set; }
        public List<Formula>? TargetDimensionFormulas { get; set; }
        public ListIngredientPricelist? IngredientPricelist { get; set; }
        public string TranslatedEnumKey { get; set; }
        public string TranslatedRatioEnumKey { get; set; }
        public int? NutrientSelectionTableId { get; set; }
        public NutrientSelectionValueCollection NutrientSelectionValues { get; set; }
        public string? NutrientViewName { get; set; }
        public List<Tuple<int, string>>? NutrientIdsWithValueType { get; set; }
        public List<string>? SelectedNutrientValueTypeNames { get; set; }

        public CompareFormulaPhaseTracker SourceRecipePhase { get; }
        public CompareFormulaPhaseTracker SourceActiveProductPhase { get; }
        public CompareFormulaPhaseTracker TargetPhase { get; }
    }
}
