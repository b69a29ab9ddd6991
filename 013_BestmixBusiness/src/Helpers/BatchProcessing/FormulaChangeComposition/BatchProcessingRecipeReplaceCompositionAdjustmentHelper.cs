/*
 * Turns a list of material replacements into pairs of percentage-based extra-ingredient entries
 * and applies them to a recipe through BatchProcessingRecipeExtraIngredientsHelper.
 * UpdateMaterialCompositionValue walks the new composition values. For each one that stands in for
 * a replaced material, it builds a negative entry cancelling the old material's share and a
 * positive entry giving the new material's share, both measured against a visual total weight.
 * GetPercentageFromAbsolute turns amounts into percentages and SetExtraIngredientProperties stores
 * them on the entries. Once the whole collection is built, the chosen replace action adjusts the
 * weights, then replaced materials left at zero amount are dropped from the recipe.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Calculation;
using Bestmix.Business.Helpers.BatchProcessing.RecipeChangeComposition;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Business.SharedFunctionExecutors;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using Bestmix.Domain.Helpers;

namespace Bestmix.Business.Helpers.BatchProcessing.FormulaChangeComposition
{
	/// <summary>
	/// Holds only the shared services; each call builds its own unit converter, working data set
	/// and entry collection, so nothing carries over between calls.
	/// </summary>
	public class BatchProcessingRecipeReplaceCompositionAdjustmentHelper
	{
		private readonly IBestmixSharedBusinessServices _bestmixSharedBusinessServices;

		/// <summary>
		/// Initializes a new instance of the <see cref="BatchProcessingRecipeReplaceCompositionAdjustmentHelper"/> class.
		/// </summary>
		/// <param name="bestmixSharedBusinessServices">The bestmix shared business services.</param>
		public BatchProcessingRecipeReplaceCompositionAdjustmentHelper(IBestmixSharedBusinessServices bestmixSharedBusinessServices)
		{
			_bestmixSharedBusinessServices = bestmixSharedBusinessServices;
		}

		/// <summary>
		/// Updates the material composition value.
		/// </summary>
		/// <param name="originalRecipe">The original recipe.</param>
		/// <param name="compositionValues">The composition values.</param>
		/// <param name="replaceMaterialListReplaceWith">The replace material list.</param>
		/// <param name="replaceMaterialActions">The replace material actions.</param>
		/// <param name="defaultConstraintTypeName">Default name of the constraint type.</param>
		/// <param name="totalWeight">The total weight (can be <c>null</c>. When applied BatchWeigth and TotalWeight are changed by the the difference between old and new material).</param>
		public async Task UpdateMaterialCompositionValue(Recipe originalRecipe, CompositionValueCollection compositionValues, List<(NorrorelTypedId materialToReplace, NorrorelTypedId materialReplaceWith)> replaceMaterialListReplaceWith, BestmixBatchProcessingReplaceMaterialsActions replaceMaterialAction, string defaultConstraintTypeName, double? totalWeight = null, double? visualTotalWeight = null)
		{
			// Collects the entries in cancel-then-add order for each replacement and is handed,
			// complete, to the extra-ingredients helper after the loop.
			var extraIngredientValueCollection = new ExtraIngredientValueCollection();

			var unitConverter = await UnitConverterFactory.BuildUnitConverter(_bestmixSharedBusinessServices);
			var wds = new WorkingDataSet(_bestmixSharedBusinessServices.Context);

			// Passed through to SetExtraIngredientProperties, where it only matters for batch-type
			// values.
			var compositionWeightUnitId = wds.UnitSystem.CompositionUnitId;

			// Materials replaced in this call; the set lists a material once even if several
			// replacements name it, and the final cleanup removes only members of this set.
			var materialsToRemove = new HashSet<NorrorelTypedId>();

			foreach (var compositionValue in compositionValues)
			{
				// Finds the replacement pair whose target is this composition value's material.
				// When none matches, FirstOrDefault yields a default tuple whose materialToReplace
				// is null, so the value is skipped.
				var materialToReplace = replaceMaterialListReplaceWith.FirstOrDefault(x => x.materialReplaceWith == compositionValue.MaterialTypedId).materialToReplace;
				if (materialToReplace is not null)
				{
					materialsToRemove.Add(materialToReplace);
					// The old material's entry supplies the amount to cancel; every branch below
					// dereferences it, so the replaced material must be present in the original
					// composition.
					var originalCompositionToReplace = originalRecipe.Composition.FirstOrDefault(x => x.MaterialTypedId == materialToReplace);
					// Entry for the new material, filled by whichever branch matches and added to
					// the collection after the branch.
					var ingredientValue = new ExtraIngredientValue();

					// to remove
					if (compositionValue.VisualAmountAbsolute != null)
					{
						var ingredientValueToRemove = new ExtraIngredientValue();
						// The removal is the old visual absolute amount negated and made relative
						// to the total, e.g. an old amount of 30 in a total of 200 gives -15
						// percent.
						await SetExtraIngredientProperties(materialToReplace, GetPercentageFromAbsolute(originalRecipe, -originalCompositionToReplace.VisualAmountAbsolute!.Value, visualTotalWeight), BestmixExtraIngredientValueType.Percentual.Name, ingredientValueToRemove,
							compositionWeightUnitId, unitConverter);
						extraIngredientValueCollection.Add(ingredientValueToRemove);

						await SetExtraIngredientProperties(compositionValue.MaterialTypedId, GetPercentageFromAbsolute(originalRecipe, compositionValue.VisualAmountAbsolute!.Value, visualTotalWeight), BestmixExtraIngredientValueType.Percentual.Name, ingredientValue,
							compositionWeightUnitId, unitConverter);
					}
					else if (compositionValue.VisualAmountPercentage != null)
					{
						// The display type decides how VisualAmountPercentage is read: in percent
						// it is taken as is, otherwise it is rescaled as a batch amount below.
						var extraIngredientValueType = wds.CompositionDisplayTypeName == BestmixCompositionDisplayType.InPercent.Name ? BestmixExtraIngredientValueType.Percentual.Name : BestmixExtraIngredientValueType.Batch.Name;
						var ingredientValueToRemove = new ExtraIngredientValue();
						await SetExtraIngredientProperties(materialToReplace, GetPercentageFromAbsolute(originalRecipe, -originalCompositionToReplace.VisualAmountAbsolute!.Value, visualTotalWeight), BestmixExtraIngredientValueType.Percentual.Name, ingredientValueToRemove, compositionWeightUnitId, unitConverter);
						extraIngredientValueCollection.Add(ingredientValueToRemove);

						double sum;
						if (extraIngredientValueType == BestmixExtraIngredientValueType.Batch.Name)
						{
							var totalAmountAbsolute = originalRecipe.Composition.Sum(x => x.VisualAmountAbsolute.GetValueOrDefault());
							// Rescales from batch weight to the sum of visual absolute amounts,
							// e.g. 50 with BatchWeight 1000 and a visual sum of 200 gives 10; the
							// result is still stored as a percentual value.
							sum = compositionValue.VisualAmountPercentage.Value / originalRecipe.BatchWeight.Value * totalAmountAbsolute;
						}
						else
						{
							sum = compositionValue.VisualAmountPercentage.Value;
						}
						await SetExtraIngredientProperties(compositionValue.MaterialTypedId, sum, BestmixExtraIngredientValueType.Percentual.Name,
							ingredientValue, compositionWeightUnitId, unitConverter);

					}
					else if (compositionValue.VisualQuantity != null && compositionValue.QuantityUnitId is not null)
					{
						var quantityHelper = new RecipeMaterialQuantityHelper(_bestmixSharedBusinessServices);
						// One factor serves both the old and the new quantity conversions below.
						var factor = FormulaCompositionDisplayHelper.ApplyFactor100(originalRecipe, originalRecipe, 1.0, true);

						// to remove
						var ingredientValueToRemove = new ExtraIngredientValue();
						// Converts the old material's quantity, negated, to a visual absolute
						// amount; if the helper returns null, the negated stored absolute amount
						// is used instead.
						var vaq = await quantityHelper.CalculateVisualAmountAbsoluteMainForQuantityUnit(-originalCompositionToReplace.VisualQuantity, originalCompositionToReplace.QuantityUnitId, factor)
								  ?? (-originalCompositionToReplace.VisualAmountAbsolute);

						await SetExtraIngredientProperties(materialToReplace, GetPercentageFromAbsolute(originalRecipe, vaq.Value, visualTotalWeight), BestmixExtraIngredientValueType.Percentual.Name, ingredientValueToRemove, compositionWeightUnitId, unitConverter);
						extraIngredientValueCollection.Add(ingredientValueToRemove);

						// Unlike the other branches, the new quantity and its unit are kept on the
						// entry alongside the percentage.
						var vaq2 = await quantityHelper.CalculateVisualAmountAbsoluteMainForQuantityUnit(compositionValue.VisualQuantity.Value, compositionValue.QuantityUnitId.Value, factor);
						await SetExtraIngredientProperties(compositionValue.MaterialTypedId, GetPercentageFromAbsolute(originalRecipe, vaq2.Value, visualTotalWeight), BestmixExtraIngredientValueType.Percentual.Name, ingredientValue, compositionWeightUnitId, unitConverter, compositionValue.VisualQuantity.Value, compositionValue.QuantityUnitId.Value);
					}
					else
					{
						var ingredientValueToRemove = new ExtraIngredientValue();
						// to remove
						await SetExtraIngredientProperties(materialToReplace, GetPercentageFromAbsolute(originalRecipe, -originalCompositionToReplace.VisualAmountAbsolute!.Value, visualTotalWeight), BestmixExtraIngredientValueType.Percentual.Name, ingredientValueToRemove,
							compositionWeightUnitId, unitConverter);
						extraIngredientValueCollection.Add(ingredientValueToRemove);

						// No amount was supplied for the new material, so it gets
						// GetPercentageFromAbsolute of 0: zero percent, or 100 when the total is
						// zero.
						await SetExtraIngredientProperties(compositionValue.MaterialTypedId, GetPercentageFromAbsolute(originalRecipe, 0, visualTotalWeight), BestmixExtraIngredientValueType.Percentual.Name, ingredientValue, compositionWeightUnitId,
							unitConverter);
					}

					// Added after the removal entry so the collection keeps cancel-then-add order
					// for each replacement.
					extraIngredientValueCollection.Add(ingredientValue);
				}
			}

			// Built only after the loop, since the helper receives the finished collection.
			var batchHelper =
				new BatchProcessingRecipeExtraIngredientsHelper(_bestmixSharedBusinessServices, defaultConstraintTypeName, originalRecipe, extraIngredientValueCollection);

			// Each adjusting action applies the entries with its own weight rule and then jumps to
			// the shared cleanup; TakeOverAmount and ReplaceWithoutAmount run only the cleanup,
			// and any other action throws.
			switch (replaceMaterialAction.Name)
			{
				// on top of batchweight

				case nameof(BestmixBatchProcessingReplaceMaterialsActions.ReplaceOnTopBatchWeightIsAdjusted):
					await batchHelper.AddOnTopBatchWeightIsAdjusted(totalWeight);
					goto case nameof(BestmixBatchProcessingReplaceMaterialsActions.TakeOverAmount);

				case nameof(BestmixBatchProcessingReplaceMaterialsActions.ReplaceAsPartHighestAmountMaterialIsAdjusted):
					await batchHelper.AddAsPartHighestAmountMaterialIsAdjusted(totalWeight);
					goto case nameof(BestmixBatchProcessingReplaceMaterialsActions.TakeOverAmount);

				case nameof(BestmixBatchProcessingReplaceMaterialsActions.ReplaceAsPartMaterialsAreProportionallyAdjusted):
					await batchHelper.AddAsPartMaterialsAreProportionallyAdjusted(totalWeight);
					goto case nameof(BestmixBatchProcessingReplaceMaterialsActions.TakeOverAmount);

				case nameof(BestmixBatchProcessingReplaceMaterialsActions.ReplaceAsPartFloaterMaterialIsAdjusted):
					await batchHelper.AddAsPartFloaterMaterialIsAdjusted(totalWeight);
					goto case nameof(BestmixBatchProcessingReplaceMaterialsActions.TakeOverAmount);

				case nameof(BestmixBatchProcessingReplaceMaterialsActions.ReplaceOnTopTotalWeightIsAdjusted):
					await batchHelper.AddOnTopTotalWeightIsAdjusted(totalWeight);
					goto case nameof(BestmixBatchProcessingReplaceMaterialsActions.TakeOverAmount);

				default:
					throw new NotImplementedException($"{nameof(BatchProcessingRecipeExtraIngredientsHelper)} {replaceMaterialAction} hasn't been implemented yet.");
				case nameof(BestmixBatchProcessingReplaceMaterialsActions.TakeOverAmount):
				case nameof(BestmixBatchProcessingReplaceMaterialsActions.ReplaceWithoutAmount):
					// Removes a replaced material from the recipe only when its absolute amount
					// ended at zero within tolerance; a replaced material still holding an amount
					// stays.
					originalRecipe.Composition.RemoveAll(x => materialsToRemove.Contains(x.MaterialTypedId) && x.AmountAbsolute.EqualsWithinTolerance(0));
					break;
			}
		}

		/// <summary>
		/// Gets the percentage from absolute.
		/// </summary>
		/// <param name="originalRecipe">The original recipe.</param>
		/// <param name="visualAmountAbsolute">The visual amount absolute.</param>
		/// <param name="visualTotalWeight">The visual total sum (optional, when nul it will be calculated).</param>
		/// <returns></returns>
		private double GetPercentageFromAbsolute(Recipe originalRecipe, double visualAmountAbsolute, double? visualTotalWeight = null)
		{
			// An explicit visualTotalWeight takes precedence; otherwise the total is the sum of
			// the recipe's visual absolute amounts, with missing values counted as zero.
			var totalAmountAbsolute = visualTotalWeight ?? originalRecipe.Composition.Sum(x => x.VisualAmountAbsolute.GetValueOrDefault());
			// A zero total returns 100 instead of dividing by zero.
			if (totalAmountAbsolute == 0)
				return (100);
			// E.g. 30 of a total of 200 gives 15.
			return ((visualAmountAbsolute / totalAmountAbsolute) * 100);
		}

		/// <summary>
		/// Fills an entry's material identity, value type and optional quantity, then stores
		/// visualValue in the form the value type needs. Every call in this class passes the
		/// Percentual type name.
		/// </summary>
		private async Task SetExtraIngredientProperties(NorrorelTypedId materialTypedId, double? visualValue, string valueTypeName, ExtraIngredientValue extraIngredientValue, int compositionWeightUnitId, UnitConverter.UnitConverter unitConverter, double? visualQuantity = null, int? quantityUnitId = null)
		{
			extraIngredientValue.Id = materialTypedId.Id;
			extraIngredientValue.MaterialTypeName = materialTypedId.DomainTypeName;
			extraIngredientValue.ValueTypeName = valueTypeName;
			extraIngredientValue.QuantityUnitId = quantityUnitId;
			extraIngredientValue.VisualQuantity = visualQuantity;

			if (extraIngredientValue.IsPercentual)
			{
				// Percent is stored as a fraction, e.g. -15 becomes -0.15; null stays null.
				extraIngredientValue.Value = visualValue == null ? null : visualValue.Value / 100;
			}
			else if (extraIngredientValue.IsBatch)
				extraIngredientValue.Value = unitConverter.ConvertValueFromUnitToBase(visualValue, compositionWeightUnitId);
			else if (extraIngredientValue.IsNutrient)
			{
				// Nutrient values use a separate converter built on each call and rely on
				// NutrientId already holding a value on the entry.
				var unitConverterNutrient = await UnitConverterFactory.BuildUnitNutrientConverter(_bestmixSharedBusinessServices);
				extraIngredientValue.Value = unitConverterNutrient.ConvertValueFromUnitSystemWeightBaseToBase(visualValue, extraIngredientValue.NutrientId.Value);
			}
			else
			{
				// Any value type other than percentual, batch or nutrient throws.
				throw new NotImplementedException($"Type {valueTypeName} is not implemented yet.");
			}
		}
	}
}
