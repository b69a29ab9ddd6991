/*
 * Builds the consolidated composition tab that compares the source and target formulas from
 * client-side shared state. Each formula is consolidated by ConsolidatedCompositionRowHelper and
 * sorted by amount, and every row must be an ingredient. Rows are then paired by MaterialId: first
 * one row per source material together with its target match, then one row per material found only
 * in the target. The collection is returned as a completed task because nothing is awaited.
 */
using Bestmix.Domain.ListObjects;
using System;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.ApiInterfaces;
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Dtos.Formulas;
using Bestmix.Domain.Dtos.Formulas.Dialogs.CompareRecipe;
using Bestmix.Domain.DomainTypes;
using Bestmix.Business.Helpers.Formulas.ConsolidatedCompositions;

namespace Bestmix.Business.SharedFunctionExecutors.Formulas
{
	/// <summary>
	/// DO NOT rename this executor without first renaming the references in the client side code.
	/// </summary>
	[ExecutesSharedFunction("CompareFormulaGetRowsForConsolidatedCompositionTab")]
	public class CompareFormulaGetRowsForConsolidatedCompositionTab:BestmixSharedFunctionExecutor<Formula>
	{
        public override Task<FunctionResponse> Execute(FunctionArgument args)
        {
			// The pass-through state only exists client side, so the call is rejected in any other
			// context.
			Ensure.That(BusinessServices.Context is INorrorelClientContext, "CompareRecipeSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
			Ensure.NotNull(args.PassThroughObject, "SharedFunction CompareFormulaGetRowsForConsolidatedCompositionTab requires CompareRecipeSharedState");
			var sharedState = args.PassThroughObject as CompareRecipeSharedState;
			var collection = new CompareRecipeConsolidatedCompositionRowCollection();
			var consolidatedCompositionHelper = new ConsolidatedCompositionRowHelper<ConsolidatedCompositionRow>(BusinessServices);
			// Sorted largest absolute visual amount first; a null amount counts as -1, so amounts
			// 5, null and 3 end up ordered 5, 3, null.
			var sourceConsolidatedCompositions = consolidatedCompositionHelper.ConsolidateComposition(sharedState.SourceFormula).
			                                                            OrderByDescending(row => row.VisualAmountAbsolute ?? -1).ToList();
			var targetConsolidatedComposition  = consolidatedCompositionHelper.ConsolidateComposition(sharedState.TargetFormula).
			                                                            OrderByDescending(row => row.VisualAmountAbsolute ?? -1).ToList();
			// ToDictionary throws if the target consolidation holds the same MaterialId twice.
			var targetConsolidatedCompositionIdDictionary  = targetConsolidatedComposition.ToDictionary(x => x.MaterialId, x => x);
			// The materials of both sides are checked before any row is built, so a single
			// non-ingredient aborts the whole call with NotImplementedException.
			sourceConsolidatedCompositions.
				Concat(targetConsolidatedComposition).Select(material => material.MaterialTypeName).
				ForEach(materialTypeName =>
				        {
					        if (materialTypeName != BestmixDomainType.Ingredient.Name)
						        throw new NotImplementedException("Consolidated composition with " + materialTypeName);
				        });

			// Source rows keep their sorted order and are paired with the target row of the same
			// MaterialId.
			foreach (var sourceCompRow in sourceConsolidatedCompositions)
			{
				var ingredient = BusinessServices.ListObjectCache.Get<ListIngredient>(sourceCompRow.MaterialId);
				var targetCompRow = targetConsolidatedCompositionIdDictionary.GetValueForKey(sourceCompRow.MaterialId);
				collection.Add(new CompareRecipeConsolidatedCompositionRow(ingredient, sharedState.TranslatedEnumKey)
				               .SetSourceConsolidatedCompositionValueWithConstraint(sourceCompRow)
				               .SetTargetConsolidatedCompositionValueWithConstraint(targetCompRow)
				               .SetDifferences());
			}

			// Except yields each target-only MaterialId once, in target order, so these rows
			// follow the source rows and carry no source value.
			var targetMaterials = targetConsolidatedComposition.Select(x => x.MaterialId).Except(sourceConsolidatedCompositions.Select(x => x.MaterialId)).ToList();

			foreach (var targetCompRowIndex in targetMaterials)
			{
				var ingredient = BusinessServices.ListObjectCache.Get<ListIngredient>(targetCompRowIndex);
				var targetCompRow = targetConsolidatedCompositionIdDictionary.GetValueForKey(targetCompRowIndex);

				collection.Add(new CompareRecipeConsolidatedCompositionRow(ingredient, sharedState.TranslatedEnumKey)
				               .SetSourceConsolidatedCompositionValueWithConstraint(null)
				               .SetTargetConsolidatedCompositionValueWithConstraint(targetCompRow)
				               .SetDifferences());
			}

			return FunctionResponse.OkTask(collection);
        }
    }
}
