/*
 * Writes batch-edited nutrient constraints into the formulas of a multiblend dimension data object
 * and records which recipes were touched. The constructor keeps the dimension data, and
 * ExecuteChangeNutrientConstraints changes its formulas in place. The caller can read
 * ChangedRecipeIds afterwards to see which recipes need follow-up handling.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Multiblend;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.Multiblend
{
    public class MultiblendBatchProcessingNutrientConstraintsHelper
    {
        /// <summary>
        /// Shared with the caller, so edits made here change the caller's formulas directly.
        /// </summary>
        private RecipeMultiblendDimensionData _dimensionData;
        /// <summary>
        /// A set, so a recipe edited by several rows is listed once; it is never cleared and keeps
        /// growing across calls.
        /// </summary>
        public HashSet<int> ChangedRecipeIds { get; private set; } = new();

        public MultiblendBatchProcessingNutrientConstraintsHelper(
            RecipeMultiblendDimensionData dimensionData)
        {
            _dimensionData = dimensionData;
        }

        public void ExecuteChangeNutrientConstraints(
            List<BatchProcessingChangeNutrientConstraintsRow> batchProcessingRows)
        {
            // Rows with any other result are skipped, so they leave the formulas and
            // ChangedRecipeIds untouched.
            foreach (var row in batchProcessingRows
                .Where(x => x.ChangeNutrientConstraintResult == BestmixChangeCompositionResult.Update))
            {
                // Formulas are keyed by a typed recipe id, so the row's plain id is wrapped before
                // the lookup.
                var recipeId = NorrorelTypedId.Create(Domain.DomainTypes.BestmixDomainType.Recipe, row.RecipeId);
                var formulaData = _dimensionData.Formulas.GetValueForKey(recipeId);

                var nutrientConstraint = formulaData.NutrientConstraints.GetByDomainKey(
                    row.NutrientConstraint.DomainKey);

                // When no constraint matches the row's domain key, a new enabled one is added for
                // the row's nutrient and constraint type, and the values below are then set on it.
                if (nutrientConstraint == null)
                {
                    nutrientConstraint = new NutrientConstraint()
                    {
                        NutrientId = row.NutrientId,
                        ConstraintTypeName = row.NutrientConstraint.ConstraintTypeName,
                        Use = true
                    };
                    formulaData.NutrientConstraints.Add(nutrientConstraint);
                }

                // Each value is copied together with its visual counterpart so the two stay in
                // step.
                nutrientConstraint.Minimum = row.NutrientConstraint.Minimum;
                nutrientConstraint.VisualMinimum = row.NutrientConstraint.VisualMinimum;

                nutrientConstraint.Maximum = row.NutrientConstraint.Maximum;
                nutrientConstraint.VisualMaximum = row.NutrientConstraint.VisualMaximum;

                nutrientConstraint.LowerLimit = row.NutrientConstraint.LowerLimit;
                nutrientConstraint.VisualLowerLimit = row.NutrientConstraint.VisualLowerLimit;

                nutrientConstraint.UpperLimit = row.NutrientConstraint.UpperLimit;
                nutrientConstraint.VisualUpperLimit = row.NutrientConstraint.VisualUpperLimit;

                nutrientConstraint.Target = row.NutrientConstraint.Target;
                nutrientConstraint.VisualTarget = row.NutrientConstraint.VisualTarget;

                nutrientConstraint.LimitsCommandId = row.NutrientConstraint.LimitsCommandId;
                nutrientConstraint.IsLimitsFrameworkValueOverwritten = row.NutrientConstraint.IsLimitsFrameworkValueOverwritten;

                nutrientConstraint.MinMaxCommandId = row.NutrientConstraint.MinMaxCommandId;
                nutrientConstraint.IsMinMaxFrameworkValueOverwritten = row.NutrientConstraint.IsMinMaxFrameworkValueOverwritten;

                // The plain row id is recorded, not the typed id.
                ChangedRecipeIds.Add(row.RecipeId);
            }
        }
    }
}
