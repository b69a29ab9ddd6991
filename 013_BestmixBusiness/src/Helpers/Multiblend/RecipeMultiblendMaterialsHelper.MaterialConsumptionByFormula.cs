/*
 * Computes material consumption for one dimension of a multiblend recipe, broken down by material
 * typed id. It walks the primary dimension, or in multi-dimension entities the ordered current and
 * future dimensions. For each one it collects the linked active product of each participating main
 * recipe and groups their composition by material. Consumption values from the visual recipe are
 * passed to UpdateConsumption, which updates two maps: a running map under key -1 that carries
 * over between dimensions, and a map for the dimension itself.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Domain;
using Bestmix.Domain.DomainTypes;
using Bestmix.Domain.Dtos.Multiblend;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.Multiblend;

public partial class RecipeMultiblendMaterialsHelper
{
	public async Task<Dictionary<NorrorelTypedId, Dictionary<int, double?>>> GetMaterialConsumptionByFormulaTypedIdByCachedModelDimensionIdAsync(int currentDimensionId)
	{
		// The cache must be synced first, because the participating recipe ids and the site ids
		// read below come from it.
		await EnsureSyncedMaterialsCache();

		var result = new Dictionary<int, Dictionary<NorrorelTypedId, Dictionary<int, double?>>>();
		// The -1 entry is shared by every dimension in the loop, while each dimension gets its own
		// entry further down; both are keyed by material typed id.
		var productConsumptionByFormulaTypedIdByCachedModelDimensionId = result.GetOrAddValueForKey(-1, () => []);

		var recipeMultiblendDimensionHelper = new RecipeMultiblendDimensionHelper(_entity);

		var primaryDimensionId = _sharedState.FirstDimensionId;
		// The order matters, because the -1 map carries values forward from dimensions handled
		// earlier.
		var dimensionIds = _entity.IsMultiDimension ? recipeMultiblendDimensionHelper.GetOrderedListOfCurrentAndFutureDimensionIds(primaryDimensionId) : [primaryDimensionId];

		var siteIdByFormulaTypedId = _sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.SiteIdByFormulaTypedId;

		foreach (var dimensionId in dimensionIds)
		{
			var dimensionData = await _sharedState.Dimensions.GetDimensionData(dimensionId);

			var mainRecipeIdsThatParticipate = _sharedState.GlobalFormulaRelatedData.MultiblendMaterialsCache.MainRecipeIdsThatParticipateByDimensionId.GetValueForKey(dimensionId);
			var mainRecipeCompositionByTypedId = new Dictionary<int, FormulaData>();

			foreach (var mainRecipeId in mainRecipeIdsThatParticipate)
			{
				// Recipes with no linked active product in this dimension are skipped, so their
				// materials add nothing.
				if (_sharedState.Dimensions.TryGetLinkedActiveProductWithoutSyncData(mainRecipeId, dimensionId, out var result2))
				{
					mainRecipeCompositionByTypedId.Add(mainRecipeId, result2);
				}
			}

			var productConsumptionByFormulaTypedId = result.GetOrAddValueForKey(dimensionId, () => []);

			// For example, if recipes 5 and 7 both use material M, then M maps to two pairs:
			// recipe 5 with its product, and recipe 7 with its product.
			var groupedComposition = mainRecipeCompositionByTypedId
									.SelectMany(kv => kv.Value.Composition.Select(cv => new
										{
											cv.MaterialTypedId,
											ProductTypedId = kv.Value.Model.TypedId,
											RecipeId = kv.Key
										}
									)).GroupBy(x => x.MaterialTypedId)
									.ToDictionary(
										group => group.Key,
										group => group.Select(x => (RecipeTypedId: NorrorelTypedId.Create(BestmixDomainType.Recipe.Name, x.RecipeId), x.ProductTypedId)).ToList());


			foreach (var kvp in groupedComposition)
			{
				var materialTypedId = kvp.Key;

				foreach (var (recipeTypedId, mainFormulaTypedId) in kvp.Value)
				{
					var productConsumptionByFormulaTypedId2 = productConsumptionByFormulaTypedIdByCachedModelDimensionId.GetOrAddValueForKey(materialTypedId, () => []);
					var cachedModelProductConsumptionByFormulaTypedId = productConsumptionByFormulaTypedId.GetOrAddValueForKey(materialTypedId, () => []);

					double? currentValue;
					double? newValue;

					// A product material is moved to the typed id of its matching material in the
					// recipe's tree, so both maps are filled under that id. If no match is found,
					// the original id stays.
					if (materialTypedId.IsProduct())
					{
						var mainFormulaMaterialTree = dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId[recipeTypedId];

						if (CompareFormulaDataHelper.TryGetTypedIdOfCorrespondingMaterial(materialTypedId, 0, mainFormulaMaterialTree, dimensionData.Formulas, out var mainFormulaMaterialCorrespondingTypedId))
						{
							productConsumptionByFormulaTypedId2 = productConsumptionByFormulaTypedIdByCachedModelDimensionId.GetOrAddValueForKey(mainFormulaMaterialCorrespondingTypedId!, () => []);
							cachedModelProductConsumptionByFormulaTypedId = productConsumptionByFormulaTypedId.GetOrAddValueForKey(mainFormulaMaterialCorrespondingTypedId!, () => []);
						}
					}

					// Inner key -1 holds the running value, which starts from whatever earlier
					// pairs or dimensions left there.
					currentValue = productConsumptionByFormulaTypedId2.GetValueOrDefault(-1);
					newValue = cachedModelProductConsumptionByFormulaTypedId.GetValueOrDefault(-1);

					if (dimensionData.DimensionFormulaRelatedData.MaterialTreeByMainFormulaTypedId[mainFormulaTypedId]
												.TryGetMainLevelNodeIdForTypedId(materialTypedId, out var mainRecipeNodeId))
					{
						var productConsumptionForVisualRecipe = dimensionData.CompareWithProduction.VisualProductConsumptionByRecipeIdByProductNodeId.GetValueForKey(mainRecipeNodeId);

						var productConsumption = productConsumptionForVisualRecipe?.GetValueForKey(recipeTypedId.Id);

						// UpdateConsumption runs only when the visual recipe holds a value for
						// this recipe id. It receives the recipe's site and can change both values
						// through ref.
						if (productConsumption.HasValue)
						{
							UpdateConsumption(siteIdByFormulaTypedId.GetValueForKey(recipeTypedId), productConsumption.Value, productConsumptionByFormulaTypedId2, cachedModelProductConsumptionByFormulaTypedId,
								ref currentValue, ref newValue);
						}
					}

					// The values are written back even when nothing changed, so key -1 exists for
					// every material touched.
					productConsumptionByFormulaTypedId2[-1] = currentValue;
					cachedModelProductConsumptionByFormulaTypedId[-1] = newValue;
				}
			}
		}

		// Only the requested dimension's map is returned; the -1 map and the other dimensions are
		// working state only.
		return result.GetValueForKey(currentDimensionId);
	}
}
