/*
 * Builds the consolidated-composition-tab rows, comparing ingredient totals of the source formula
 * with those of each target dimension formula. The source and every target are consolidated and
 * sorted by visual absolute amount, and any material type other than ingredient is rejected with
 * NotImplementedException. A row is created for each source ingredient, carrying one target value
 * per dimension. Ingredients found only in targets are then appended, with a row shared across
 * dimensions by ingredient id. The work is synchronous and the result is returned as an already
 * completed task.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Helpers.Formulas.ConsolidatedCompositions;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.DomainTypes;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas;

[ExecutesSharedFunction("CompareRecipeDimensionGetRowsForConsolidatedCompositionTab")]
public class CompareRecipeDimensionGetRowsForConsolidatedCompositionTab : BestmixSharedFunctionExecutor<Formula>
{
    public override Task<FunctionResponse> Execute(FunctionArgument args)
    {
        Ensure.That(BusinessServices.Context is INorrorelClientContext, "CompareRecipeSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
        Ensure.NotNull(args.PassThroughObject, "SharedFunction CompareRecipeDimensionGetRowsForConsolidatedCompositionTab requires CompareRecipeSharedState");

        var sharedState = (CompareRecipeSharedState)args.PassThroughObject;
        
        var result = new CompareRecipeDimensionConsolidatedCompositionRowCollection();

        var consolidatedCompositionRowHelper = new ConsolidatedCompositionRowHelper<ConsolidatedCompositionRow>(BusinessServices);

        // Largest amount first; a missing amount counts as -1, so for amounts 5, null, 2 the order
        // is 5, 2, null.
        var materialsSource = consolidatedCompositionRowHelper.ConsolidateComposition(sharedState.SourceFormula)
            .OrderByDescending(row => row.VisualAmountAbsolute ?? -1).ToList();
        // Checked before any row is built, so one non-ingredient material fails the whole call.
        materialsSource.Select(material => material.MaterialTypeName).ForEach(materialTypeName =>
        {
            if (materialTypeName != BestmixDomainType.Ingredient.Name)
            {
                throw new NotImplementedException($"Consolidated composition with {materialTypeName}");
            }
        });

        // Keyed by dimension id; Add throws if two target formulas share a dimension id.
        var materialsTargetByDimensionId = new Dictionary<int, List<ConsolidatedCompositionRow>>();
        foreach (var targetDimensionFormula in sharedState.TargetDimensionFormulas)
        {
            var materialsTarget = consolidatedCompositionRowHelper.ConsolidateComposition(targetDimensionFormula)
                .OrderByDescending(row => row.VisualAmountAbsolute ?? -1).ToList();
            materialsTarget.Select(material => material.MaterialTypeName).ForEach(materialTypeName =>
            {
                if (materialTypeName != BestmixDomainType.Ingredient.Name)
                {
                    throw new NotImplementedException($"Consolidated composition with {materialTypeName}");
                }
            });
            materialsTargetByDimensionId.Add(targetDimensionFormula.FormulaDimension.DimensionId, materialsTarget);
        }

        foreach (var materialSource in materialsSource)
        {
            // The ingredient cache lookup relies on the type check above, which let only
            // ingredients through.
            var row = new CompareRecipeDimensionConsolidatedCompositionRow(BusinessServices.ListObjectCache.Get<Domain.ListObjects.ListIngredient>(materialSource.MaterialId), sharedState.TranslatedEnumKey);
            row.SourceConsolidatedCompositionValue.SetConsolidatedCompositionValueWithConstraint(materialSource);
            result.Add(row);
            foreach (var materialTargetForDimension in materialsTargetByDimensionId)
            {
                // A dictionary by material id is rebuilt for each source material and dimension,
                // and it throws if one consolidation lists a material id twice. Each source row
                // gets an entry for every dimension.
                var materialTarget = materialTargetForDimension.Value.ToDictionary(x => x.MaterialId).GetValueForKey(materialSource.MaterialId);
                row.TargetConsolidatedCompositionValues.Add(materialTargetForDimension.Key, new CompareRecipeDimensionConsolidatedCompositionValue(sharedState.TranslatedEnumKey).SetConsolidatedCompositionValueWithConstraint(materialTarget, row.SourceConsolidatedCompositionValue));
            }
        }

        // targetOnlyMaterials
        foreach (var materialsTargetForDimension in materialsTargetByDimensionId)
        {
            var materialTargetById = materialsTargetForDimension.Value.ToDictionary(x => x.MaterialId);
            // Except yields distinct ids present in this target but not in the source: source {1,
            // 2} and target {2, 3, 3} give {3}.
            var targetOnlyMaterialIds = materialsTargetForDimension.Value.Select(x => x.MaterialId).Except(materialsSource.Select(x => x.MaterialId)).ToList();
            foreach (var targetOnlyId in targetOnlyMaterialIds)
            {
                // A target-only ingredient already added for an earlier dimension reuses its row,
                // so one row collects entries from several dimensions.
                var row = result.Where(x => x.Id == targetOnlyId).FirstOrDefault();
                if (row == null)
                {
                    row = new(BusinessServices.ListObjectCache.Get<Domain.ListObjects.ListIngredient>(targetOnlyId), sharedState.TranslatedEnumKey);
                    // The source value is set from nulls, marking the row as having no source
                    // amount.
                    row.SourceConsolidatedCompositionValue.SetConsolidatedCompositionValueWithConstraint(null, null);
                    result.Add(row);
                }
                var materialTarget = materialTargetById.GetValueForKey(targetOnlyId);
                // Unlike source rows, no source value is passed along with the target row.
                row.TargetConsolidatedCompositionValues.Add(materialsTargetForDimension.Key, new CompareRecipeDimensionConsolidatedCompositionValue(sharedState.TranslatedEnumKey).SetConsolidatedCompositionValueWithConstraint(materialTarget));
            }
        }
        return FunctionResponse.OkTask(result);
    }
}
