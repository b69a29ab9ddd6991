/*
 * Switches one nutrient's swing deviation on or off for a main recipe in a multiblend, then
 * recomputes that recipe's swing constraints. It follows the same path as the material variant:
 * the current dimension is updated first, then use flags are validated for a multi-dimension
 * entity. When the current dimension does not keep its own composition constraints, every other
 * related dimension is updated as well. Deviations are looked up by nutrient id alone, and their
 * Active flag is set on the shared objects in place.
 */
using Norrorel.Framework.Attributes;
using Norrorel.Framework.Core;
using Norrorel.Framework.Exceptions;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs.Swing.Deviations;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.DomainObjects.Multiblend;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.FunctionArguments.Multiblend.FormulaData;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.ListObjects;
using Bestmix.Business.Helpers.Multiblend;
using Bestmix.Business.Helpers.Swing;
using Bestmix.Domain.TranslateTokens;
using System.Linq;
using System.Threading.Tasks;

namespace Bestmix.Business.SharedFunctionExecutors.Multiblend;

[ExecutesSharedFunction(nameof(RecipeMultiblendSetNutrientSwingActiveValue))]
public class RecipeMultiblendSetNutrientSwingActiveValue : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
	public override async Task<FunctionResponse> Execute(FunctionArgument args)
	{
		Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
		Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendSetNutrientSwingActiveValue requires RecipeMultiblendSharedState");
		var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
		var r = args.Json.FromJson<FormulaDataSetNutrientSwingActiveValueArg>();
		var mainRecipeTypedId = r.MainFormulaTypedId;
		var nutrientId = r.NutrientId;
		// Unboxing to bool throws on a null or non-bool value before any dimension is changed.
		var newActiveValue = (bool)r.NewValue;

		var currentDimensionId = sharedState.CurrentDimensionId;
		var currentDimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
		// The current dimension is changed before the use-flag check at the validation below, so a
		// Fail result still keeps this change.
		var updatedSwingDeviations = GetUpdatedSwingDeviations(currentDimensionData, mainRecipeTypedId, nutrientId, newActiveValue);
		UpdateMainRecipeSwingConstraints(mainRecipeTypedId, currentDimensionData, updatedSwingDeviations);

		if (this.Entity.IsMultiDimension)
		{
			// Then check that all config parameters and active dimensions have same use flags
			var dimensionIdsHelper = new RecipeMultiblendDimensionHelper(Entity);
			var allDimensionsAfterCurrentDimensionIds = dimensionIdsHelper.GetSetOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId);
			if (!RecipeMultiblendDataHelper.ValidateAllDimensionsHaveSameUseFlags(BusinessServices, allDimensionsAfterCurrentDimensionIds))
				return FunctionResponse.Fail(new TokenWithParameters(BestmixToken.ErrMsg_MultiblendOptimizeDimensionsHaveDifferentUseFlags));

			var listDimension = BusinessServices.ListObjectCache.Get<ListDimension>(currentDimensionId);
			// Propagation here depends on the composition-constraint flag, the same flag the
			// material swing executor checks.
			if (!listDimension.UseDimensionCompositionConstraints)
			{
				var allRelatedDimensionIds = sharedState.GlobalFormulaRelatedData.DimensionIdsForOptimizableRecipeId.GetValueForKey(mainRecipeTypedId.Id);
				// Loop over all others
				if (allRelatedDimensionIds != null && allRelatedDimensionIds.Count > 1)
				{
					// Skips the current dimension, which was already updated above.
					foreach (var dimensionId in allRelatedDimensionIds.Where(id => id != currentDimensionId))
					{
						currentDimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
						updatedSwingDeviations = GetUpdatedSwingDeviations(currentDimensionData, mainRecipeTypedId, nutrientId, newActiveValue);
						UpdateMainRecipeSwingConstraints(mainRecipeTypedId, currentDimensionData, updatedSwingDeviations);
					}
				}
			}
		}

		return FunctionResponse.Ok();
	}

	/// <summary>
	/// The key comes from a SwingNutrientDeviation with only NutrientId set, so it matches entries
	/// purely by nutrient.
	/// </summary>
	private SwingDeviations GetUpdatedSwingDeviations(RecipeMultiblendDimensionData dimensionData, NorrorelTypedId mainRecipeTypedId, int nutrientId, bool newActiveValue)
	{
		var domainKey = new SwingNutrientDeviation()
		{
			NutrientId = nutrientId,
		}.DomainKey;

		// For the current dimension, update as well
		var updatedSwingDeviations = dimensionData.DimensionFormulaRelatedData.SwingDeviationsByRecipeId.GetValueForKey(mainRecipeTypedId.Id);
		// When the recipe has no deviations or the nutrient has no entry, nothing is flipped. The
		// possibly null deviations are still returned and passed on to the constraint calculation.
		var currentDimensionSwingDeviation = updatedSwingDeviations?.NutrientDeviations.GetByDomainKey(domainKey)?.SwingDeviation;
		if (currentDimensionSwingDeviation != null)
		{
			currentDimensionSwingDeviation.Active = newActiveValue;
		}

		return updatedSwingDeviations;
	}

	private void UpdateMainRecipeSwingConstraints(NorrorelTypedId mainRecipeTypedId, RecipeMultiblendDimensionData dimensionData, SwingDeviations swingDeviations)
	{
		// Cumulative product deviation is requested only when swing is enabled and the swing type
		// is the animal type.
		var calculateProductCumulativeDeviation = BusinessServices.WorkingDataSet.SwingEnabled() && BusinessServices.WorkingDataSet.SwingTypeName == BestmixSwingType.AnimalType.Name;
		var formulaData = dimensionData.Formulas.GetValueForKey(mainRecipeTypedId);
		var swingReferences = dimensionData.DimensionFormulaRelatedData.SwingReferencesByRecipeId.GetValueForKey(mainRecipeTypedId.Id);

		// Maps master id to product instance id for each distinct product that appears in the
		// recipe's material constraints.
		var productIngredientAmountPercentages = formulaData.MaterialConstraints
			.Where(x => x.IsProduct)
			.Select(x => x.MaterialTypedId)
			.Distinct()
			.Select(typedId => dimensionData.Formulas.GetValueForKey(typedId))
			.ToDictionary(product => product.ProductMasterId, product => product.Id);

		// Replaces the recipe's SwingConstraints with a fresh result computed from the updated
		// deviations and references.
		formulaData.SwingConstraints = SwingConstraintsCalculations.CalculateConstraints(
			swingDeviations,
			swingReferences,
			productIngredientAmountPercentages,
			BusinessServices.WorkingDataSet.SwingBasedOnTypeName,
			calculateProductCumulativeDeviation,
			formulaData.MaterialConstraints,
			includeNotActiveSwing: true);
	}
}
