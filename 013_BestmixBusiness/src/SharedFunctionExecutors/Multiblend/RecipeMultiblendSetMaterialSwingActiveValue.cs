/*
 * Switches one material's swing deviation on or off for a main recipe in a multiblend, then
 * recomputes that recipe's swing constraints. Execute takes the client-side shared state and first
 * handles the current dimension. GetUpdatedSwingDeviations flips the Active flag on the deviation
 * object it finds in that dimension's data, so the change stays in the shared state.
 * UpdateMainRecipeSwingConstraints then rebuilds the recipe's SwingConstraints from those
 * deviations. For a multi-dimension entity, the use flags are checked next. If the current
 * dimension does not keep its own composition constraints, the same toggle and rebuild are
 * repeated for every other dimension linked to the recipe.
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

[ExecutesSharedFunction(nameof(RecipeMultiblendSetMaterialSwingActiveValue))]
public class RecipeMultiblendSetMaterialSwingActiveValue : BestmixSharedFunctionExecutor<RecipeMultiblend>
{
	public override async Task<FunctionResponse> Execute(FunctionArgument args)
	{
		// The shared state exists only as an in-memory object on the client, because
		// PassThroughObject is not serialized.
		Ensure.That(BusinessServices.Context is INorrorelClientContext, "RecipeMultiblendSharedState needs to remain client side and PassThroughObject is NOT serialized over the wire");
		Ensure.NotNull(args.PassThroughObject, "SharedFunction RecipeMultiblendSetMaterialSwingActiveValue requires RecipeMultiblendSharedState");
		var sharedState = (RecipeMultiblendSharedState)args.PassThroughObject;
		var r = args.Json.FromJson<FormulaDataSetMaterialSwingActiveValueArg>();
		var mainRecipeTypedId = r.MainFormulaTypedId;
		var materialTypedId = r.MaterialTypedId;
		// NewValue is unboxed straight to bool, so a null or non-bool value throws here before
		// anything is changed.
		var newActiveValue = (bool)r.NewValue;

		var currentDimensionId = sharedState.CurrentDimensionId;
		var currentDimensionData = await sharedState.Dimensions.GetDimensionData(currentDimensionId);
		// The current dimension is changed before the use-flag check, so a Fail response from that
		// check still leaves this dimension's toggle applied.
		var updatedSwingDeviations = GetUpdatedSwingDeviations(currentDimensionData, mainRecipeTypedId, materialTypedId, newActiveValue);
		UpdateMainRecipeSwingConstraints(mainRecipeTypedId, currentDimensionData, updatedSwingDeviations);

		if (this.Entity.IsMultiDimension)
		{
			// Then check that all config parameters and active dimensions have same use flags
			var dimensionIdsHelper = new RecipeMultiblendDimensionHelper(Entity);
			// The set given to the use-flag check is computed from sharedState.FirstDimensionId,
			// not from CurrentDimensionId.
			var allDimensionsAfterCurrentDimensionIds = dimensionIdsHelper.GetSetOfCurrentAndFutureDimensionIds(sharedState.FirstDimensionId);
			if (!RecipeMultiblendDataHelper.ValidateAllDimensionsHaveSameUseFlags(BusinessServices, allDimensionsAfterCurrentDimensionIds))
				return FunctionResponse.Fail(new TokenWithParameters(BestmixToken.ErrMsg_MultiblendOptimizeDimensionsHaveDifferentUseFlags));

			var listDimension = BusinessServices.ListObjectCache.Get<ListDimension>(currentDimensionId);
			// A dimension that uses its own composition constraints keeps the change local.
			// Otherwise the change is copied to the other dimensions that share the recipe.
			if (!listDimension.UseDimensionCompositionConstraints)
			{
				// This lookup is keyed by the recipe's numeric Id. A null result or a single entry
				// means no other dimension shares the recipe, so nothing more is done.
				var allRelatedDimensionIds = sharedState.GlobalFormulaRelatedData.DimensionIdsForOptimizableRecipeId.GetValueForKey(mainRecipeTypedId.Id);
				// Loop over all others
				if (allRelatedDimensionIds != null && allRelatedDimensionIds.Count > 1)
				{
					// The current dimension was already handled above. For example, with related
					// ids 3, 5 and 7 and current dimension 5, only 3 and 7 are processed here.
					foreach (var dimensionId in allRelatedDimensionIds.Where(id => id != currentDimensionId))
					{
						// The outer variables are reused, so after the loop they hold the last
						// processed dimension's data, which nothing reads afterwards.
						currentDimensionData = await sharedState.Dimensions.GetDimensionData(dimensionId);
						updatedSwingDeviations = GetUpdatedSwingDeviations(currentDimensionData, mainRecipeTypedId, materialTypedId, newActiveValue);
						UpdateMainRecipeSwingConstraints(mainRecipeTypedId, currentDimensionData, updatedSwingDeviations);
					}
				}
			}
		}

		return FunctionResponse.Ok();
	}

	/// <summary>
	/// Builds the lookup key from a temporary SwingMaterialDeviation, so the key format always
	/// matches the DomainKey that class produces.
	/// </summary>
	private static string GetSwingDeviationDomainKey(RecipeMultiblendDimensionData dimensionData, NorrorelTypedId materialTypedId)
	{
		// RAW/INGREDIENT: key by DomainTypeName + Id directly
		// PRODUCT/MIX: key by ProductMasterId (the constraint Id IS the product instance Id, not the master Id)
		if (materialTypedId.IsProduct())
		{
			// The product's own formula in this dimension supplies the master id. Two product
			// instances that share a master therefore map to the same deviation key.
			var formula = dimensionData.Formulas.GetValueForKey(materialTypedId);
			return new SwingMaterialDeviation()
			{
				MaterialTypeName = BestmixDomainType.ProductMaster.Name,
				MaterialId = formula.ProductMasterId
			}.DomainKey;
		}
		else
		{
			return new SwingMaterialDeviation()
			{
				MaterialTypeName = materialTypedId.DomainTypeName,
				MaterialId = materialTypedId.Id
			}.DomainKey;
		}
	}

	/// <summary>
	/// Returns the recipe's whole SwingDeviations after flipping one material's flag. It returns
	/// the deviations unchanged when the material has no entry, and returns null when the recipe
	/// has no deviations in this dimension.
	/// </summary>
	private SwingDeviations GetUpdatedSwingDeviations(RecipeMultiblendDimensionData dimensionData, NorrorelTypedId mainRecipeTypedId, NorrorelTypedId materialTypedId, bool newActiveValue)
	{
		var domainKey = GetSwingDeviationDomainKey(dimensionData, materialTypedId);

		// For the current dimension, update as well
		var updatedSwingDeviations = dimensionData.DimensionFormulaRelatedData.SwingDeviationsByRecipeId.GetValueForKey(mainRecipeTypedId.Id);
		var currentDimensionSwingDeviation = updatedSwingDeviations?.MaterialDeviations.GetByDomainKey(domainKey)?.SwingDeviation;
		if (currentDimensionSwingDeviation != null)
		{
			currentDimensionSwingDeviation.Active = newActiveValue;
		}

		return updatedSwingDeviations;
	}

	private void UpdateMainRecipeSwingConstraints(NorrorelTypedId mainRecipeTypedId, RecipeMultiblendDimensionData dimensionData, SwingDeviations swingDeviations)
	{
		// A cumulative product deviation is only requested when swing is enabled and the swing
		// type is the animal type.
		var calculateProductCumulativeDeviation = BusinessServices.WorkingDataSet.SwingEnabled() && BusinessServices.WorkingDataSet.SwingTypeName == BestmixSwingType.AnimalType.Name;
		var formulaData = dimensionData.Formulas.GetValueForKey(mainRecipeTypedId);
		var swingReferences = dimensionData.DimensionFormulaRelatedData.SwingReferencesByRecipeId.GetValueForKey(mainRecipeTypedId.Id);

		// Maps each product's master id to its product instance id, taken from the products in the
		// recipe's material constraints. Distinct drops repeated typed ids before the lookup.
		var productIngredientAmountPercentages = formulaData.MaterialConstraints
			.Where(x => x.IsProduct)
			.Select(x => x.MaterialTypedId)
			.Distinct()
			.Select(typedId => dimensionData.Formulas.GetValueForKey(typedId))
			.ToDictionary(product => product.ProductMasterId, product => product.Id);

		// The result replaces the recipe's SwingConstraints as a whole instead of patching
		// individual entries.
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
