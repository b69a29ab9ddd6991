/*
 * Converts equation results for ingredient overlays between two shapes: lists of
 * EquationPreviewDto kept per overlay entity id in an
 * IngredientMultipleOverlayAnalysisEquationResults, and lists of EquationResultAnalysis held in an
 * IngredientEquationResultWrapper. StoreResults records a calculated overlay and can turn its
 * wrapper into preview DTOs through GetPreviewDtos. GetEquationResultWrappedByOverlayEntityId goes
 * the other way, mapping each DTO through GetEquationResultAnalysis. Product and dry-matter values
 * are kept side by side under the same overlay entity id.
 */
using System;
using System.Collections.Generic;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Dtos.Equations;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientAnalysis;

namespace Bestmix.Frontend.ViewModels.Wizard.BatchProcessingPerf.IngredientOverlayAnalysis;

public class BatchProcessingIngredientOverlayEquationResultsHelper<TIngredientOverlay>
	where TIngredientOverlay : IngredientOverlay
{
	/// <summary>
	/// Each id is read straight from both the product and the dry-matter map, so it must be present
	/// in each. A repeated id builds a fresh wrapper that replaces the earlier one.
	/// </summary>
	public Dictionary<int, IngredientEquationResultWrapper> GetEquationResultWrappedByOverlayEntityId(IngredientMultipleOverlayAnalysisEquationResults<TIngredientOverlay> equationResults, IEnumerable<int> overlayEntityIds)
	{
		Dictionary<int, IngredientEquationResultWrapper> dictionary = new Dictionary<int, IngredientEquationResultWrapper>();
		foreach (int overlayEntityId in overlayEntityIds)
		{
			IngredientEquationResultWrapper ingredientEquationResultWrapper = new IngredientEquationResultWrapper
			{
				AnalysisOnProduct = new List<EquationResultAnalysis>(),
				AnalysisOnDryMatter = new List<EquationResultAnalysis>()
			};
			equationResults.ValuesOnProductOverlayEntityId[overlayEntityId].ForEach(delegate(EquationPreviewDto x)
			{
				ingredientEquationResultWrapper.AnalysisOnProduct.Add(GetEquationResultAnalysis(x));
			});
			equationResults.ValuesOnDryMatterByOverlayEntityId[overlayEntityId].ForEach(delegate(EquationPreviewDto x)
			{
				ingredientEquationResultWrapper.AnalysisOnDryMatter.Add(GetEquationResultAnalysis(x));
			});
			dictionary[overlayEntityId] = ingredientEquationResultWrapper;
		}
		return dictionary;
	}

	/// <summary>
	/// Copies the ids, old and new values and both differences field by field, so the result
	/// carries only what the preview DTO holds.
	/// </summary>
	public EquationResultAnalysis GetEquationResultAnalysis(EquationPreviewDto previewDto)
	{
		EquationResultAnalysis equationResultAnalysis = new EquationResultAnalysis();
		equationResultAnalysis.NutrientId = previewDto.NutrientId;
		equationResultAnalysis.UnitSystemId = previewDto.UnitSystemId;
		equationResultAnalysis.ValueOld = previewDto.OldValue;
		equationResultAnalysis.ValueNew = previewDto.NewValue;
		equationResultAnalysis.DifferenceAbsolute = previewDto.Difference;
		equationResultAnalysis.DifferencePercent = previewDto.DiffPercent;
		return equationResultAnalysis;
	}

	public void StoreResults(IngredientMultipleOverlayAnalysisEquationResults<TIngredientOverlay> results, IngredientEquationResultWrapper equationResult, TIngredientOverlay overlay, int overlayEntityId, Dictionary<int, ListNutrient> allNutrients, bool includeIntermediateResults)
	{
		// The overlay is stored for every call. The two intermediate lists are written only when
		// the flag is set, and they keep every nutrient because onlyIfDifferent is false.
		results.CalculatedOverlaysByOverlayEntityId[overlayEntityId] = overlay;
		if (includeIntermediateResults)
		{
			results.ValuesOnProductOverlayEntityId[overlayEntityId] = GetPreviewDtos(overlay, equationResult.AnalysisOnProduct, allNutrients, onlyIfDifferent: false);
			results.ValuesOnDryMatterByOverlayEntityId[overlayEntityId] = GetPreviewDtos(overlay, equationResult.AnalysisOnDryMatter, allNutrients, onlyIfDifferent: false);
		}
	}

	public List<EquationPreviewDto> GetPreviewDtos(IngredientOverlay overlay, List<EquationResultAnalysis>? calculatedValues, Dictionary<int, ListNutrient> allNutrients, bool onlyIfDifferent = true)
	{
		List<EquationPreviewDto> list = new List<EquationPreviewDto>();
		// A null input gives an empty list rather than null.
		if (calculatedValues == null)
		{
			return list;
		}
		foreach (EquationResultAnalysis calculatedValue in calculatedValues)
		{
			bool isDifferent;
			// Both values missing counts as unchanged, and exactly one missing counts as changed.
			// When both are present, the absolute difference must exceed 1E-05; for example, old
			// 2.0 and new 2.000004 give 0.000004, so the row is dropped when onlyIfDifferent is
			// true.
			if (calculatedValue.ValueOld.HasValue == calculatedValue.ValueNew.HasValue)
			{
				isDifferent = calculatedValue.ValueOld.HasValue && calculatedValue.ValueNew.HasValue && Math.Abs(calculatedValue.DifferenceAbsolute.Value) > 1E-05;
			}
			else
			{
				isDifferent = true;
			}
			if (!onlyIfDifferent || isDifferent)
			{
				// The nutrient id must resolve in allNutrients; its code and description form the
				// "Code - Description" text.
				ListNutrient valueForKey = allNutrients.GetValueForKey(calculatedValue.NutrientId);
				EquationPreviewDto equationPreviewDto = new EquationPreviewDto();
				equationPreviewDto.Ingredient = overlay.Ingredient;
				equationPreviewDto.NutrientId = calculatedValue.NutrientId;
				equationPreviewDto.NutrientDescription = $"{valueForKey.Code} - {valueForKey.DescriptionOrNoDescription}";
				equationPreviewDto.NumberOfDecimals = calculatedValue.NutrientDisplayFormatter.WeightBaseNumberOfDecimals;
				equationPreviewDto.Unit = calculatedValue.NutrientDisplayFormatter.WeightBaseUnit.DescriptionOrNoDescription;
				equationPreviewDto.UnitSystemId = calculatedValue.UnitSystemId;
				equationPreviewDto.NewValue = calculatedValue.ValueNew;
				equationPreviewDto.OldValue = calculatedValue.ValueOld;
				equationPreviewDto.Difference = calculatedValue.DifferenceAbsolute;
				equationPreviewDto.DiffPercent = calculatedValue.DifferencePercent;
				// Site and customer labels are filled only for the matching overlay subtype; other
				// overlays leave both unset.
				if (overlay is IngredientSiteOverlay)
				{
					equationPreviewDto.OverlaySite = overlay.Site.DescriptionOrNoDescription;
				}
				if (overlay is IngredientCustomerOverlay)
				{
					equationPreviewDto.OverlayCustomer = overlay.Customer.DescriptionOrNoDescription;
				}
				list.Add(equationPreviewDto);
			}
		}
		return list;
	}
}
