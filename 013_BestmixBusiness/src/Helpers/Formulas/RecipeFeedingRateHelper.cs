/*
 * Derives a recipe's feeding rate in as-is (weight) and dry-matter (DM) terms and spreads both
 * over every composition value of the recipe and its included sub-recipes. There are three passes
 * of this spread: current values, reference values and previous-solution values. The
 * previous-solution pass reads the recipe's VisualFeedingRate and VisualFeedingRateDM as they
 * stand, so its result depends on whether CalculateFeedingRateValues ran first.
 * UpdateFeedingRateOfIncludedRecipes walks a ration's composition recursively and collects
 * included recipes with their nesting level. It then writes each recipe's feeding rate type and
 * value once, taking them from the shallowest occurrence.
 */
using Norrorel.Framework.Core;
using Norrorel.Framework.Extensions;
using Bestmix.Business.Extensions;
using Bestmix.Business.Helpers.Formulas;
using Bestmix.Business.Helpers.UnitConverter;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects.Formulas;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Business.Helpers.Formulas;

public static class RecipeFeedingRateHelper
{
    /// <summary>
    /// Delegates entirely to the converter, so the result depends only on the value and the
    /// converter.
    /// </summary>
    public static double? ConvertToVisualValue(double? value, Formula formula, UnitConverterComposition unitConverterComposition)
    {
        return unitConverterComposition.ConvertValueFromBaseToUnitSystem(value);
    }

    public static double? ConvertToBaseValue(double? value, Formula formula, UnitConverterComposition unitConverterComposition)
    {
		return unitConverterComposition.ConvertValueFromUnitSystemToBase(value);
    }

    /// <summary>
    /// The DM fraction comes from the composition sums. For example, absolute 1000, DM 880 and
    /// evaporation factor 1 give a factor of 0.88, so a weight rate of 10 gives a DM rate of 8.8,
    /// and a DM rate of 8.8 gives a weight rate of 10.
    /// </summary>
    public static void CalculateFeedingRateValues(Recipe recipe, UnitConverterComposition unitConverterComposition, bool isMainFormula)
    {
		// Only the main formula keeps a stored FeedingRate; sub-formulas have it cleared to null.
		if (isMainFormula)
			recipe.FeedingRate = recipe.FeedingRateValue;
		else
			recipe.FeedingRate = null;

		// Enumerable.Sum over nullable doubles skips nulls and returns 0 for an empty composition,
		// which makes the factor 0.
		double? absoluteDM = recipe.Composition.Sum(x => x.VisualAmountAbsoluteDMMain);
        double? absolute = recipe.Composition.Sum(x => x.VisualAmountAbsoluteMain);
        double evaporationFactor = recipe.EvaporationFactor;
        // Total is the as-is sum divided by the evaporation factor, and the DM fraction is taken
        // against it.
        double? total = (absolute == null) ? null : (absolute / evaporationFactor);
        double? factor = (absoluteDM == 0)
            ? 0
            : (absoluteDM / total);
        double? visualFeedingRate;
        double? visualFeedingRateDM;

        // The type name picks which rate was entered; the other rate is derived through the
        // factor.
        if (recipe.FeedingRateTypeName == BestmixFormulaFeedingRateType.Weight.Name)
        {
            visualFeedingRate = ConvertToVisualValue(recipe.FeedingRateValue, recipe, unitConverterComposition);
            visualFeedingRateDM = visualFeedingRate * factor;
        }
        else //BestmixFormulaFeedingRateType.DM
        {
			if (isMainFormula)
			{
				// In DM mode the stored rate is turned into an as-is rate by dividing by the
				// fraction (8.8 / 0.88 = 10). It stays null when the fraction is 0.
				recipe.FeedingRate = factor == 0 ? null : (recipe.FeedingRate / factor);
			}

			visualFeedingRateDM = ConvertToVisualValue(recipe.FeedingRateValue, recipe, unitConverterComposition);
            // A zero DM rate short-circuits to 0; a zero factor leaves it null instead of dividing
            // by zero.
            visualFeedingRate = visualFeedingRateDM == 0
                ? 0
                : factor == 0 ? null : (visualFeedingRateDM / factor);
        }

        // Both rates are written to the recipe and to the on-top values, and the on-top values are
        // tagged with the composition unit.
        recipe.VisualFeedingRate = visualFeedingRate;
        recipe.VisualFeedingRateDM = visualFeedingRateDM;
        recipe.VisualFeedingRateOnTop.VisualValue = visualFeedingRate;
        recipe.VisualFeedingRateDMOnTop.VisualValue = visualFeedingRateDM;
        recipe.VisualFeedingRateOnTop.UnitId = unitConverterComposition.CompositionUnitId;
        recipe.VisualFeedingRateDMOnTop.UnitId = unitConverterComposition.CompositionUnitId;

        // The returned display factor divides each composition percentage to get that line's share
        // of the rate.
        double compositionVisualDisplayFactor = FormulaCompositionDisplayHelper.ApplyCompositionDisplayFactor(recipe, recipe);
        // The recipe itself is processed first, then each included sub-recipe, all against the
        // same recipe-level rates.
        foreach (Recipe currentRecipe in (new Recipe[1] { recipe }).Concat(recipe.IncludedSubRecipes))
        {
            foreach (var currentCompositionValue in currentRecipe.Composition)
            {
                // A zero percentage short-circuits to a zero share without dividing.
                double? subRecipePercentageFactor = currentCompositionValue.VisualAmountPercentageMain == 0
                    ? 0
                    : (currentCompositionValue.VisualAmountPercentageMain / compositionVisualDisplayFactor);
                // FeedingRate uses the as-is visual rate converted back to base units, so it
                // stays in base units.
                currentCompositionValue.FeedingRate = subRecipePercentageFactor * ConvertToBaseValue(visualFeedingRate, recipe, unitConverterComposition);
                // The visual line rate keeps display units, unlike FeedingRate above.
                currentCompositionValue.VisualFeedingRate = subRecipePercentageFactor * visualFeedingRate;

				// The DM share uses the DM percentage and is applied to the DM rate, independently
				// of the as-is share.
				double? subRecipePercentageFactorDM = currentCompositionValue.VisualAmountPercentageDMMain == 0
					? 0
					: (currentCompositionValue.VisualAmountPercentageDMMain / compositionVisualDisplayFactor);
				currentCompositionValue.VisualFeedingRateDM = subRecipePercentageFactorDM * visualFeedingRateDM;
            }
        }
    }

	/// <summary>
	/// Mirrors the current calculation on reference amounts, but with no evaporation factor, no
	/// stored FeedingRate and percentages divided by 100. For example, 25 % of a reference rate of
	/// 12 gives 3.
	/// </summary>
	public static void CalculateFeedingRateVisualReferenceValues(Recipe recipe, UnitConverterComposition unitConverterComposition)
	{
		double? referenceAbsoluteDM = recipe.Composition.Sum(x => x.ReferenceVisualAmountAbsoluteDMMain);
		double? referenceAbsolute = recipe.Composition.Sum(x => x.ReferenceVisualAmountAbsoluteMain);
		// The reference DM fraction is the plain ratio of the DM and as-is reference sums.
		double? referenceFactor = (referenceAbsoluteDM == 0)
		    ? 0
		    : (referenceAbsoluteDM / referenceAbsolute);

		double? referenceVisualFeedingRate;
		double? referenceVisualFeedingRateDM;

		if (recipe.FormulaReferenceValuesOnTop.ReferenceFeedingRateTypeName == BestmixFormulaFeedingRateType.Weight.Name)
		{
			referenceVisualFeedingRate = ConvertToVisualValue(recipe.FormulaReferenceValuesOnTop.ReferenceFeedingRateValue, recipe, unitConverterComposition);
			referenceVisualFeedingRateDM = referenceVisualFeedingRate * referenceFactor;
		}
		else //BestmixFormulaFeedingRateType.DM
		{
			referenceVisualFeedingRateDM = ConvertToVisualValue(recipe.FormulaReferenceValuesOnTop.ReferenceFeedingRateValue, recipe, unitConverterComposition);
			referenceVisualFeedingRate = referenceVisualFeedingRateDM == 0
				? 0
				: referenceFactor == 0 ? null : (referenceVisualFeedingRateDM / referenceFactor);
		}

		// Only the reference values of the on-top objects are set; their unit id is left as it
		// was.
		recipe.VisualFeedingRateOnTop.ReferenceVisualValue = referenceVisualFeedingRate;
		recipe.VisualFeedingRateDMOnTop.ReferenceVisualValue = referenceVisualFeedingRateDM;

		foreach (Recipe currentRecipe in (new Recipe[1] { recipe }).Concat(recipe.IncludedSubRecipes))
		{
			foreach (var currentCompositionValue in currentRecipe.Composition)
			{
				double? subRecipePercentageFactor = currentCompositionValue.ReferenceVisualAmountPercentageMain == 0
					? 0
					: (currentCompositionValue.ReferenceVisualAmountPercentageMain / 100);
				currentCompositionValue.ReferenceVisualFeedingRate = subRecipePercentageFactor * referenceVisualFeedingRate;

				double? subRecipePercentageFactorDM = currentCompositionValue.ReferenceVisualAmountPercentageDMMain == 0
					? 0
					: (currentCompositionValue.ReferenceVisualAmountPercentageDMMain / 100);
				currentCompositionValue.ReferenceVisualFeedingRateDM = subRecipePercentageFactorDM * referenceVisualFeedingRateDM;
			}
		}
	}

	/// <summary>
	/// Reuses the recipe's current visual rates as the totals and scales them by previous-solution
	/// percentages over 100.
	/// </summary>
	public static void CalculateFeedingRateVisualPreviousSolutionValues(Recipe recipe)
	{
		// prvé je hodnota pre receptúru, druhé je pre recepty
		double? previousSolutionVisualFeedingRate = recipe.VisualFeedingRate;
		double? previousSolutionVisualFeedingRateDM = recipe.VisualFeedingRateDM;

		foreach (Recipe currentRecipe in (new Recipe[1] { recipe }).Concat(recipe.IncludedSubRecipes))
		{
			foreach (var currentCompositionValue in currentRecipe.Composition)
			{
				double? subRecipePercentageFactor = currentCompositionValue.PreviousSolutionVisualAmountPercentageMain == 0
					? 0
					: (currentCompositionValue.PreviousSolutionVisualAmountPercentageMain / 100);
				currentCompositionValue.PreviousSolutionVisualFeedingRate = subRecipePercentageFactor * previousSolutionVisualFeedingRate;

				double? subRecipePercentageFactorDM = currentCompositionValue.PreviousSolutionVisualAmountPercentageDMMain == 0
					? 0
					: (currentCompositionValue.PreviousSolutionVisualAmountPercentageDMMain / 100);
				currentCompositionValue.PreviousSolutionVisualFeedingRateDM = subRecipePercentageFactorDM * previousSolutionVisualFeedingRateDM;
			}
		}
	}

	/// <summary>
	/// Metóda na doplnenie predvoleného dávkovania dielčích receptov. (iba interne v Bestmixe) 
	/// 
	/// Nemôže byť v rámci konštruktora Recipe, pretože Recipe môže byť Cloned a neviem čo sa stane s komplikovaným logic v dictionary.
	/// Nemôže byť pri VolumeWeightRatio property, pretože sa to volá aj v MainViewModel a tohto properity, keď je ešte VolumeWeightRatio null.
	/// </summary>
	public static void UpdateFeedingRateOfIncludedRecipes(Ration ration, UnitConverterComposition unitConverterComposition)
	{
		// A list, not a dictionary, so the same recipe can appear several times at different
		// levels.
		var levelToRecipeDictionary = new List<(int Level, CompositionValue MaterialInRecipe, Recipe IncludedRecipe)>();

		// A local recursive function that appends to the list above and looks sub-formulas up
		// through the captured ration.
		void DetermineIncludedRecipes(CompositionValueCollection composition, int level)
		{
			// Only recipe materials with a nonzero as-is amount are followed; a null amount counts
			// as 0 and is skipped.
			foreach (var currentMaterialInRecipe in composition.Where(x => x.IsRecipe && x.VisualAmountAbsoluteMain.GetValueOrDefault() != 0))
			{
				var includedRecipe = ration.GetSubFormula(currentMaterialInRecipe.MaterialTypedId) as Recipe;
				if (includedRecipe != null)
				{
					// Concentrates keep the parent level and are not recorded, but their contents
					// are still walked at that level.
					var level_ = level;
					if (!includedRecipe.IsConcentrate) // koncentráty sa nesledujú
					{
						level_++;
						var referenceRecipe = includedRecipe;
						// A cloned recipe is replaced by the recipe it was cloned from, looked up
						// under the same material type name.
						if (referenceRecipe.CloneFromId != default(int))
						{
							referenceRecipe = ration.GetSubFormula(NorrorelTypedId.Create(currentMaterialInRecipe.MaterialTypeName, referenceRecipe.CloneFromId)) as Recipe;
						}
						// If no recipe is found, nothing is recorded, but recursion still
						// continues into the included recipe.
						if (referenceRecipe != null)
						{
							levelToRecipeDictionary.Add((level_, currentMaterialInRecipe, referenceRecipe));
						}
					}

					// Recursion uses the included recipe's own composition, not the reference
					// recipe's.
					DetermineIncludedRecipes(includedRecipe.Composition, level_);
				}
			}
		}

		// determine how many included recipes are 
		DetermineIncludedRecipes(ration.Composition, 0);

		var processedRecipeIds = new HashSet<int>();
		// OrderBy is stable, so the shallowest and then first-found entry for a recipe wins, and
		// later duplicates are skipped by the id set.
		foreach (var tuple in levelToRecipeDictionary.OrderBy(x => x.Level))
		{
			var (materialInRecipe, referenceRecipe) = (tuple.MaterialInRecipe, tuple.IncludedRecipe);

			if (!processedRecipeIds.Add(referenceRecipe.Id))
			{
				continue;
			}

			// DM-based constraints set a DM feeding rate from the DM amount; every other
			// constraint sets a weight rate from the as-is amount.
			if (materialInRecipe.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AbsoluteDM.Name
				|| materialInRecipe.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountDM.Name
				|| materialInRecipe.ConstraintTypeName == BestmixFormulaMaterialConstraintType.AmountDMRecipe.Name)
			{
				SetFeedingRateOfIncludedRecipe(ration, referenceRecipe, BestmixFormulaFeedingRateType.DM, materialInRecipe.VisualAmountAbsoluteDMMain, unitConverterComposition);
				continue;
			}

			SetFeedingRateOfIncludedRecipe(ration, referenceRecipe, BestmixFormulaFeedingRateType.Weight, materialInRecipe.VisualAmountAbsoluteMain, unitConverterComposition);
		}
	}

	/// <summary>
	/// Aktualizácia feeding rate pre includedRecipe, kontrolou aj zmeny.
	/// </summary>
	private static void SetFeedingRateOfIncludedRecipe(Ration ration, Recipe includedRecipe, BestmixFormulaFeedingRateType bestmixFormulaFeedingRateType, double? visualValue, UnitConverterComposition unitConverterComposition)
	{
		// Converts with the ration's converter, then writes only when the type differs or the
		// value moves by more than 0.000001.
		double? value = ConvertToBaseValue(visualValue, ration, unitConverterComposition);
		if (bestmixFormulaFeedingRateType.Name != includedRecipe.FeedingRateTypeName || !includedRecipe.FeedingRateValue.EqualsWithinTolerance(value, 0.000001))
		{
			includedRecipe.FeedingRateTypeName = bestmixFormulaFeedingRateType.Name;
			includedRecipe.FeedingRateValue = value;
			// The flag is only ever set here, never cleared.
			includedRecipe.FeedingRateChanged = true;
		}
	}
}
