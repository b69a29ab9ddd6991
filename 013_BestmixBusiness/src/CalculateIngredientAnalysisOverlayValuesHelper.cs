/*
 * Builds the displayed analysis of an overlay, here a contract on an ingredient, on top of a
 * parent analysis. The contract's values are first replaced by copies. Then every parent value is
 * merged into the overlay by nutrient id, and after that any persisted overlay values with no
 * parent counterpart are processed. Two caller-owned sets of nutrient ids, one for the product
 * side and one for the dry-matter side, are read and extended as values are marked, so a nutrient
 * already recorded there is shown as merged rather than fully overlaid. Finally, fixed nutrient
 * expressions and display values are recalculated on the overlay.
 */
using Bestmix.Business.Calculation;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjectInterfaces;
using Bestmix.Domain.Blobs;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.Helpers;
using Bestmix.Domain.NorrorelEnums;
using Bestmix.Domain.Enums;

namespace Bestmix.Business
{
    public static class CalculateIngredientAnalysisOverlayValuesHelper
    {
        /// <summary>
        /// Entry point for contracts. The ingredient supplies both the per-base unit setting and
        /// the analysis base that decides which side gets a partial overlay.
        /// </summary>
        public static void CalculateContractOverlayValues(Ingredient ingredient, int dryMatterNutrientId,int moistureNutrientId, AnalysisCalculatorData analysisCalculatorData, NutrientExpressionsCalculator nutrientExpressionsCalculator, AnalysisValueCollection parentAnalysis, HashSet<int> hasOverlayOnProduct, HashSet<int> hasOverlayOnDryMatter, Contract overlay)
        {
            // Replacing the analysis with copies means the value and display-value changes made
            // below land on new objects rather than on the AnalysisValue instances the contract
            // held before.
            overlay.Analysis = new AnalysisValueCollection(overlay.Analysis.Select(CopyAnalysisValue));
            CalculateIHasAnalysisOverlayValues(ingredient, dryMatterNutrientId, moistureNutrientId, ingredient.AnalysisBase, analysisCalculatorData, nutrientExpressionsCalculator, parentAnalysis, hasOverlayOnProduct, hasOverlayOnDryMatter, overlay);
        }

        private static void CalculateIHasAnalysisOverlayValues(IHasAnalysis hasAnalysis, int dryMatterNutrientId, int moistureNutrientId, BestmixAnalysisBase analysisBase, AnalysisCalculatorData analysisCalculatorData, NutrientExpressionsCalculator nutrientExpressionsCalculator, AnalysisValueCollection parentAnalysis, HashSet<int> hasOverlayOnProduct, HashSet<int> hasOverlayOnDryMatter, IHasAnalysis overlay)
        {
            // ToDictionary throws if two overlay values share a nutrient id. The dictionary also
            // serves as a to-do list: ApplyOverlay removes each entry it handles, so after the
            // parent loop only overlay-only nutrients remain.
            var overlayAnalysisValuesByNutrientId = overlay.Analysis.ToDictionary(x=> x.NutrientId);
            overlayAnalysisValuesByNutrientId.TryGetValue(dryMatterNutrientId, out var overlayDryMatterAnalysisValue);
            // Only a dry-matter value that is actually persisted on the overlay counts here. An
            // entry without a persisted value does not trigger the partial-overlay marking in
            // ApplyOverlay.
            var hasDryMatterOverlay = overlayDryMatterAnalysisValue?.PersistedValue != null;
            var nutrientsById = analysisCalculatorData.NutrientsById;

            foreach (var analysisValue in parentAnalysis)
            {
                ApplyOverlay(overlay, overlayAnalysisValuesByNutrientId, analysisValue, hasOverlayOnProduct, hasOverlayOnDryMatter, hasDryMatterOverlay, analysisBase, nutrientsById, dryMatterNutrientId, moistureNutrientId);
            }

            // ToList takes a snapshot because ApplyOverlay removes entries from the dictionary
            // while this loop runs. Each value here is found in the dictionary with a persisted
            // value, so it takes ApplyOverlay's persisted branch.
            foreach (var analysisValue in overlayAnalysisValuesByNutrientId.Values.Where(x=>x.PersistedValue != null).ToList())
            {
                ApplyOverlay(overlay, overlayAnalysisValuesByNutrientId, analysisValue, hasOverlayOnProduct, hasOverlayOnDryMatter, hasDryMatterOverlay, analysisBase, nutrientsById, dryMatterNutrientId, moistureNutrientId);
            }
            
            // Fixed expressions are recalculated on the merged overlay before its display values
            // are derived.
            var overlayAnalysisCalculator = new AnalysisCalculator(overlay, analysisCalculatorData, hasAnalysis.PerBaseForAnalysisUnit);
            nutrientExpressionsCalculator.CalculateFixedExpressions(overlayAnalysisCalculator, true);
            overlayAnalysisCalculator.CalculateAnalysisDisplayValues();
        }

        /// <summary>
        /// Merges one value into the overlay and updates the shared sets. The nutrient must exist
        /// in nutrientsById, or the indexer throws.
        /// </summary>
        private static void ApplyOverlay(IHasAnalysis overlay, Dictionary<int, AnalysisValue> analysisValuesByNutrientId, AnalysisValue analysisValue, HashSet<int> hasOverlayOnProduct, HashSet<int> hasOverlayOnDryMatter, bool hasDryMatterOverlay, BestmixAnalysisBase analysisBase, Dictionary<int, INutrient> nutrientsById, int dryMatterNutrientId, int moistureNutrientId)
        {
            var nutrient = nutrientsById[analysisValue.NutrientId];

            analysisValuesByNutrientId.TryGetValue(analysisValue.NutrientId, out var overlayAnalysisValue);
            // This branch covers an overlay with no entry for the nutrient, or an entry without a
            // persisted value; in both cases the parent's figures are taken over.
            if (overlayAnalysisValue?.PersistedValue == null)
            {
                var copiedOverlayAnalysisValue = overlayAnalysisValue;
                if (copiedOverlayAnalysisValue == null)
                {
                    // The new copy is added to overlay.Analysis but not to the dictionary, so
                    // later lookups in this run do not see it.
                    copiedOverlayAnalysisValue = CopyAnalysisValue(analysisValue);
                    overlay.Analysis.Add(copiedOverlayAnalysisValue);
                }
                else
                {
                    copiedOverlayAnalysisValue.ValueOnProduct = analysisValue.ValueOnProduct;
                    copiedOverlayAnalysisValue.ValueOnDryMatter = analysisValue.ValueOnDryMatter;
                    copiedOverlayAnalysisValue.DisplayValueOnProduct = CopyAnalysisDisplayValueOnProduct(analysisValue);
                    copiedOverlayAnalysisValue.DisplayValueOnDryMatter = CopyAnalysisDisplayValueOnDryMatter(analysisValue);
                    copiedOverlayAnalysisValue.PersistedValue = analysisValue.PersistedValue;
                }
                // Example: if nutrient 7 is already in hasOverlayOnProduct but not in
                // hasOverlayOnDryMatter, it gets MergedWithResult on the product side and
                // FullOverlay on the dry-matter side.
                copiedOverlayAnalysisValue.DisplayValueOnProduct.OverlayMode = hasOverlayOnProduct.Contains(analysisValue.NutrientId) ? AnalysisOverlayMode.MergedWithResult : AnalysisOverlayMode.FullOverlay;
                copiedOverlayAnalysisValue.DisplayValueOnDryMatter.OverlayMode = hasOverlayOnDryMatter.Contains(analysisValue.NutrientId) ? AnalysisOverlayMode.MergedWithResult : AnalysisOverlayMode.FullOverlay;
                if (overlay is IHasAnalysisOrigin)
                {
                    copiedOverlayAnalysisValue.DisplayValueOnProduct.AnalysisOriginName = copiedOverlayAnalysisValue.DisplayValueOnDryMatter.AnalysisOriginName = copiedOverlayAnalysisValue.AnalysisOriginName = (BestmixAnalysisOrigin.Bestmix).Name;
                }
                // When dry matter itself is overlaid, a persisted, non-ratio, non-sum nutrient
                // that RecalculateDryMatter accepts is marked PartialOverlay. The mark goes on the
                // side opposite the ingredient's analysis base, and that side's set records the
                // nutrient.
                if (hasDryMatterOverlay)
                {
                    if (copiedOverlayAnalysisValue.PersistedValue != null && !nutrient.IsRatio && !nutrient.IsSum && AnalysisCalculator.RecalculateDryMatter(nutrient, dryMatterNutrientId, moistureNutrientId))
                    {
                        if (analysisBase == BestmixAnalysisBase.OnDryMatter)
                        {
                            copiedOverlayAnalysisValue.DisplayValueOnProduct.OverlayMode = AnalysisOverlayMode.PartialOverlay;
                            hasOverlayOnProduct.Add(analysisValue.NutrientId);
                        }
                        else
                        {
                            copiedOverlayAnalysisValue.DisplayValueOnDryMatter.OverlayMode = AnalysisOverlayMode.PartialOverlay;
                            hasOverlayOnDryMatter.Add(analysisValue.NutrientId);
                        }
                    }
                }
                // The combined mode is the bitwise OR of both sides' modes.
                copiedOverlayAnalysisValue.OverlayMode = copiedOverlayAnalysisValue.DisplayValueOnProduct.OverlayMode | copiedOverlayAnalysisValue.DisplayValueOnDryMatter.OverlayMode;
                // Both display values are flagged as not persisted because these figures were
                // taken from the parent value.
                copiedOverlayAnalysisValue.DisplayValueOnProduct.IsActuallyPersistedInDatabase = false;
                copiedOverlayAnalysisValue.DisplayValueOnDryMatter.IsActuallyPersistedInDatabase = false;
            }
            else
            {
                // For an overlay value with its own persisted value, ratio and sum nutrients are
                // left untouched. All others are marked PartialOverlay on every level and recorded
                // in both sets.
                if(!nutrient.IsRatio && !nutrient.IsSum)
                {
                    overlayAnalysisValue.DisplayValueOnDryMatter.OverlayMode = overlayAnalysisValue.DisplayValueOnProduct.OverlayMode = overlayAnalysisValue.OverlayMode = AnalysisOverlayMode.PartialOverlay;
                    hasOverlayOnProduct.Add(analysisValue.NutrientId);
                    hasOverlayOnDryMatter.Add(analysisValue.NutrientId);
                }
            }

            // Removing the handled entry keeps the second loop in
            // CalculateIHasAnalysisOverlayValues from processing it again.
            if (overlayAnalysisValue != null)
            {
                analysisValuesByNutrientId.Remove(overlayAnalysisValue.NutrientId);
            }
        }

        /// <summary>
        /// Copies the scalar fields and builds new display values through the two helpers below, so
        /// the copy shares no display object with its source.
        /// </summary>
        private static AnalysisValue CopyAnalysisValue(AnalysisValue analysisValue)
        {
            return new AnalysisValue
            {
                NutrientId = analysisValue.NutrientId,
                UnitSystemId = analysisValue.UnitSystemId,
                ValueOnProduct = analysisValue.ValueOnProduct,
                ValueOnDryMatter = analysisValue.ValueOnDryMatter,
                DisplayValueOnProduct = CopyAnalysisDisplayValueOnProduct(analysisValue),
                DisplayValueOnDryMatter = CopyAnalysisDisplayValueOnDryMatter(analysisValue),
                PersistedValue = analysisValue.PersistedValue,
                OverlayMode = analysisValue.OverlayMode,
                AnalysisOriginName = analysisValue.AnalysisOriginName
            };
        }

        /// <summary>
        /// Both display helpers copy the same six fields from one side of the source. A null
        /// display value on the source throws here.
        /// </summary>
        private static AnalysisDisplayValue CopyAnalysisDisplayValueOnDryMatter(AnalysisValue analysisValue)
        {
            return new AnalysisDisplayValue
            {
                Value = analysisValue.DisplayValueOnDryMatter.Value,
                OverlayMode = analysisValue.DisplayValueOnDryMatter.OverlayMode,
                IsActuallyPersistedInDatabase = analysisValue.DisplayValueOnDryMatter.IsActuallyPersistedInDatabase,
                ActualPersistedValue = analysisValue.DisplayValueOnDryMatter.ActualPersistedValue,
                IsOnDryMatterValue = analysisValue.DisplayValueOnDryMatter.IsOnDryMatterValue,
                AnalysisOriginName = analysisValue.DisplayValueOnDryMatter.AnalysisOriginName
            };
        }

        private static AnalysisDisplayValue CopyAnalysisDisplayValueOnProduct(AnalysisValue analysisValue)
        {
            return new AnalysisDisplayValue
            {
                Value = analysisValue.DisplayValueOnProduct.Value,
                OverlayMode = analysisValue.DisplayValueOnProduct.OverlayMode,
                IsActuallyPersistedInDatabase = analysisValue.DisplayValueOnProduct.IsActuallyPersistedInDatabase,
                ActualPersistedValue = analysisValue.DisplayValueOnProduct.ActualPersistedValue,
                IsOnDryMatterValue = analysisValue.DisplayValueOnProduct.IsOnDryMatterValue,
                AnalysisOriginName = analysisValue.DisplayValueOnProduct.AnalysisOriginName
            };
        }
    }
}
