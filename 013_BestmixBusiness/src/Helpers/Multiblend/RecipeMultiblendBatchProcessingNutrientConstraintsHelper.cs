/*
 * Builds one batch-processing row per nutrient constraint of a recipe, copying every limit, visual
 * value and framework flag into the row. A row is marked as an update when the optional second
 * list holds a constraint with the same type name, and as no action otherwise. The returned list
 * keeps the input order.
 */
using System.Collections.Generic;
using System.Linq;

using Norrorel.Framework.NorrorelEnums;

using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.BatchProcessing;
using Bestmix.Domain.Dtos.Multiblend;

using JetBrains.Annotations;

namespace Bestmix.Business.Helpers.Multiblend;

public static class RecipeMultiblendBatchProcessingNutrientConstraintsHelper
{
    public static List<BatchProcessingChangeNutrientConstraintsRow> CreateBatchProcessingChangeCompositionNutrientConstraintRow(FormulaData formulaData, int? unitSystemId, bool useRecipeVersions, List<NutrientConstraint> nutrientConstraints,
        [CanBeNull] List<NutrientConstraint> useConstraintOfNutrientValues = null)
    {
        // The collection expression copies the projection into a new list, so an empty constraint
        // list gives an empty result and a null one throws from Select.
        return [..nutrientConstraints.Select(nutrientConstraint =>
        {
            // Every row starts as no action; only the type-name match below can raise it to an
            // update.
            var changeNutrientConstraintResultName = ((NorrorelEnum)BestmixChangeCompositionResult.NoAction).Name;

            //if the nutrient is in the list of nutrients to use from there is a current value
            //then mark it as an update
            if (useConstraintOfNutrientValues != null &&
                useConstraintOfNutrientValues.Any(x => { return x.ConstraintTypeName == nutrientConstraint.ConstraintTypeName; }))
            {
                // The match compares ConstraintTypeName alone, not NutrientId, so any entry of
                // that type in the second list marks every row that shares the type.
                changeNutrientConstraintResultName = ((NorrorelEnum)BestmixChangeCompositionResult.Update).Name;
            }

            // The nested constraint keeps the source constraint's Id, which ties the row back to
            // the stored constraint it was copied from.
            var result = new BatchProcessingChangeNutrientConstraintsRow
            {
                RecipeId = formulaData.Id,
                NutrientId = nutrientConstraint.NutrientId,
                UnitSystemId = unitSystemId,
                ConstraintTypeName = nutrientConstraint.ConstraintTypeName,
                UseVersions = useRecipeVersions,
                ChangeNutrientConstraintResultName = changeNutrientConstraintResultName,
                NutrientConstraint = new BatchProcessingChangeNutrientConstraintsRow.ChangeNutrientMaterialConstraint(nutrientConstraint.ConstraintTypeName, nutrientConstraint.Id)
                {
                    Maximum = nutrientConstraint.Maximum,
                    Minimum = nutrientConstraint.Minimum,
                    LowerLimit = nutrientConstraint.LowerLimit,
                    UpperLimit = nutrientConstraint.UpperLimit,
                    Target = nutrientConstraint.Target,
                    VisualMinimum = nutrientConstraint.VisualMinimum,
                    VisualMaximum = nutrientConstraint.VisualMaximum,
                    VisualLowerLimit = nutrientConstraint.VisualLowerLimit,
                    VisualUpperLimit = nutrientConstraint.VisualUpperLimit,
                    VisualTarget = nutrientConstraint.VisualTarget,
                    LimitsCommandId = nutrientConstraint.LimitsCommandId,
                    IsLimitsFrameworkValueOverwritten = nutrientConstraint.IsLimitsFrameworkValueOverwritten,
                    MinMaxCommandId = nutrientConstraint.MinMaxCommandId,
                    IsMinMaxFrameworkValueOverwritten = nutrientConstraint.IsMinMaxFrameworkValueOverwritten,
                    Use = nutrientConstraint.Use
                }
            };

            // The flag is derived from the result name rather than set separately, so the two
            // can't disagree.
            result.IsRowChanged = result.ChangeNutrientConstraintResultName == ((NorrorelEnum)BestmixChangeCompositionResult.Update).Name;

            return result;
        })];
    }
}
