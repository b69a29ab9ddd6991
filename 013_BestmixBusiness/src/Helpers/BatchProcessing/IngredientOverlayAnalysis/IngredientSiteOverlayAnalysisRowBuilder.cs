/*
 * Reshapes per-site overlay analysis values that were already computed in memory into grid rows,
 * with no storage access. Each method first regroups an ingredient's site overlays into a
 * nutrient-then-site lookup of dry matter and product display values. It then walks the requested
 * nutrient ids to emit one row per nutrient, with a value per site. BuildOverlayAnalysisRows also
 * marks values read-only by nutrient type and site permission, while BuildRows also yields one row
 * per site, keyed by nutrient. The methods share no state.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Extensions;
using Norrorel.Framework.Helpers;
using Norrorel.Framework.Tracking;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.AnalysisOverlay;
using Bestmix.Domain.DomainObjects;

namespace Bestmix.Business.Helpers.BatchProcessing.IngredientOverlayAnalysis;

public static class IngredientSiteOverlayAnalysisRowBuilder
{
    /// <summary>
    ///     Builds overlay analysis rows from pre-computed in-memory overlays — no DB access.
    /// </summary>
    public static List<AnalysisOverlayRow> BuildOverlayAnalysisRows(
        List<int> ingredientIds,
        List<int> nutrientIds,
        Dictionary<int, List<IngredientSiteOverlay>> overlayAnalysisValuesByIngredient,
        Dictionary<int, NutrientDisplayFormatter> nutrientDisplayFormatters,
        HashSet<int> sitesSelectedForEditWithUpdatePermission)
    {
        var allRows = new List<AnalysisOverlayRow>();

        foreach (var ingredientId in ingredientIds)
        {
            var overlaysForIngredient = overlayAnalysisValuesByIngredient.GetValueForKey(ingredientId);

            // Declared with using, so the timer is disposed at the end of each iteration,
            // including the early continue below; its label records whether the lookup gave null.
            using var timer = new StopWatchTimer(
                $"{nameof(BuildOverlayAnalysisRows)}: {nameof(overlaysForIngredient)} for ingredient id {ingredientId} is null: {overlaysForIngredient == null}",
                NorrorelTrackCategory.BratchProcessing);

            // An ingredient without overlays contributes no rows at all here, not even empty
            // nutrient rows.
            if (overlaysForIngredient == null || !overlaysForIngredient.Any())
            {
                continue;
            }

            // Despite its name, the outer key is the nutrient id and the inner key the site id, so
            // the nutrient loop below can fetch every site's values in one lookup.
            var overlaysBySiteAndNutrient =
                new Dictionary<int, Dictionary<int, (AnalysisDisplayValue DmD, AnalysisDisplayValue ProdD, bool IsQuantitative)>>();

            foreach (var siteOverlay in overlaysForIngredient)
            {
                // ToDictionary throws if one merged analysis holds two values for the same
                // nutrient id.
                foreach (var kvp in siteOverlay.MergedAnalysis.ToDictionary(analysisValue => analysisValue.NutrientId))
                {
                    // Values with nutrient id 0 are dropped and never reach a row.
                    if (kvp.Key == 0)
                    {
                        continue;
                    }

                    if (!overlaysBySiteAndNutrient.ContainsKey(kvp.Key))
                    {
                        overlaysBySiteAndNutrient[kvp.Key] = new Dictionary<int, (AnalysisDisplayValue, AnalysisDisplayValue, bool)>();
                    }

                    // If two overlays share a site id, the later one overwrites the earlier for
                    // that nutrient.
                    overlaysBySiteAndNutrient[kvp.Key][siteOverlay.SiteId] = (kvp.Value.DisplayValueOnDryMatter, kvp.Value.DisplayValueOnProduct, kvp.Value.Nutrient.IsQuantitative);
                }
            }

            var rows = new List<SiteAnalysisOverlayRow>();

            // Rows follow the order of nutrientIds; each requested nutrient gets a row even with
            // no site values, and nutrients absent from nutrientIds are ignored.
            foreach (var nutrientId in nutrientIds)
            {
                var siteValuesForNutrient = overlaysBySiteAndNutrient.GetValueForKey(nutrientId);
                // A formatter must exist for every requested nutrient, since its decimals are read
                // without a null check.
                var formatter = nutrientDisplayFormatters.GetValueForKey(nutrientId);

                var row = new SiteAnalysisOverlayRow
                {
                    NutrientId = nutrientId,
                    IngredientId = ingredientId,
                    NumberOfDecimals = formatter.WeightBaseNumberOfDecimals,
                    WeightBaseUnitDescription = formatter.WeightBaseUnit?.DescriptionOrNoDescription
                };

                if (siteValuesForNutrient != null && siteValuesForNutrient.Any())
                {
                    siteValuesForNutrient.ForEach(kvp =>
                    {
                        var siteId = kvp.Key;
                        // A value is editable only when the nutrient is quantitative and its site
                        // is in the permitted set, so a quantitative nutrient at a site outside
                        // the set is read-only. HasPersistedValue is true if either the product or
                        // the dry matter value was persisted.
                        var value = new AnalysisOverlayValue
                        {
                            CurrentValueOnProduct = kvp.Value.ProdD.Value,
                            CurrentValueOnDryMatter = kvp.Value.DmD.Value,
                            OverlayModeOnProduct = kvp.Value.ProdD.OverlayMode,
                            OverlayModeOnDryMatter = kvp.Value.DmD.OverlayMode,
                            HasPersistedValue = kvp.Value.ProdD.ActualPersistedValue.HasValue || kvp.Value.DmD.ActualPersistedValue.HasValue,
                            IsReadonly = !kvp.Value.IsQuantitative || !sitesSelectedForEditWithUpdatePermission.Contains(siteId)
                        };

                        row.OverlaysBySiteId[siteId] = value;
                    });
                }

                rows.Add(row);
            }

            allRows.AddRange(rows);
        }

        return allRows;
    }

    /// <summary>
    ///     Builds both the grid rows (by nutrient, used by the overview screen) and
    ///     the flat analysis rows (by ingredient+nutrient, used by the bottom analysis grid)
    ///     from pre-computed site overlays. No DB access.
    /// </summary>
    public static (List<SiteAnalysisOverlayByNutrientRow>, List<AnalysisOverlayRow>) BuildRows(
        List<int> ingredientIds,
        List<int> nutrientIds,
        Dictionary<int, List<IngredientSiteOverlay>> overlayAnalysisValuesByIngredient,
        Dictionary<int, NutrientDisplayFormatter> nutrientDisplayFormatters)
    {
        var allAnalysis = new List<AnalysisOverlayRow>();
        var allRows = new List<SiteAnalysisOverlayByNutrientRow>();

        foreach (var ingredientId in ingredientIds)
        {
            // Site rows and nutrient rows are collected per ingredient and appended once it is
            // done, so both outputs stay grouped by ingredient in ingredientIds order.
            var ingredientRows = new List<SiteAnalysisOverlayByNutrientRow>();
            var ingredientAnalysis = new List<AnalysisOverlayRow>();

            // Unlike BuildOverlayAnalysisRows, an ingredient without overlays is not skipped; a
            // missing entry is treated as an empty list.
            var valuesForIngredient = overlayAnalysisValuesByIngredient.GetValueForKey(ingredientId) ?? new List<IngredientSiteOverlay>();

            var overlaysByNutrient =
                new Dictionary<int, Dictionary<int, (AnalysisDisplayValue DmD, AnalysisDisplayValue ProdD)>>();

            foreach (var siteOverlay in valuesForIngredient)
            {
                // Overlays with site id -1 are left out of both outputs: they get no site row and
                // feed no nutrient row.
                if (siteOverlay.SiteId == -1)
                {
                    continue;
                }

                // One row per remaining site overlay, holding that site's values keyed by nutrient
                // id.
                var siteRow = new SiteAnalysisOverlayByNutrientRow
                {
                    IngredientId = ingredientId,
                    SiteId = siteOverlay.SiteId
                };

                foreach (var kvp in siteOverlay.MergedAnalysis.ToDictionary(a => a.NutrientId))
                {
                    var nutrientId = kvp.Key;

                    if (!overlaysByNutrient.ContainsKey(nutrientId))
                    {
                        overlaysByNutrient[nutrientId] = new Dictionary<int, (AnalysisDisplayValue, AnalysisDisplayValue)>();
                    }

                    // Unlike BuildOverlayAnalysisRows, this method does not filter out nutrient id
                    // 0, and it stores every nutrient even if not requested; only requested ones
                    // are read back in the loop further down.
                    overlaysByNutrient[nutrientId][siteOverlay.SiteId] = (kvp.Value.DisplayValueOnDryMatter, kvp.Value.DisplayValueOnProduct);

                    // The site row receives only requested nutrients; nutrientIds is a list, so
                    // this check scans it once per merged value.
                    if (nutrientIds.Contains(nutrientId))
                    {
                        // Values here carry their own decimals, while IsReadonly is not set and
                        // keeps its default.
                        siteRow.OverlaysByNutrientId[nutrientId] = new AnalysisOverlayValue
                        {
                            CurrentValueOnProduct = kvp.Value.DisplayValueOnProduct.Value,
                            CurrentValueOnDryMatter = kvp.Value.DisplayValueOnDryMatter.Value,
                            OverlayModeOnProduct = kvp.Value.DisplayValueOnProduct.OverlayMode,
                            OverlayModeOnDryMatter = kvp.Value.DisplayValueOnDryMatter.OverlayMode,
                            HasPersistedValue = kvp.Value.DisplayValueOnProduct.ActualPersistedValue.HasValue || kvp.Value.DisplayValueOnDryMatter.ActualPersistedValue.HasValue,
                            NumberOfDecimals = nutrientDisplayFormatters.GetValueForKey(nutrientId).WeightBaseNumberOfDecimals
                        };
                    }
                }

                ingredientRows.Add(siteRow);
            }

            foreach (var nutrientId in nutrientIds)
            {
                // A requested nutrient no site has a value for gives null here, and still gets a
                // row with no site overlays.
                var siteValuesForNutrient = overlaysByNutrient.GetValueForKey(nutrientId);
                var formatter = nutrientDisplayFormatters.GetValueForKey(nutrientId);
                var nutrientRow = new SiteAnalysisOverlayRow
                {
                    NutrientId = nutrientId,
                    IngredientId = ingredientId,
                    NumberOfDecimals = nutrientDisplayFormatters.GetValueForKey(nutrientId).WeightBaseNumberOfDecimals,
                    WeightBaseUnitDescription = formatter.WeightBaseUnit?.DescriptionOrNoDescription
                };

                // Values in nutrient rows carry no decimals or read-only flag of their own; the
                // decimals live on the row.
                siteValuesForNutrient?.ForEach(kvp =>
                {
                    var value = new AnalysisOverlayValue
                    {
                        CurrentValueOnProduct = kvp.Value.ProdD.Value,
                        CurrentValueOnDryMatter = kvp.Value.DmD.Value,
                        OverlayModeOnProduct = kvp.Value.ProdD.OverlayMode,
                        OverlayModeOnDryMatter = kvp.Value.DmD.OverlayMode,
                        HasPersistedValue = kvp.Value.ProdD.ActualPersistedValue.HasValue || kvp.Value.DmD.ActualPersistedValue.HasValue
                    };
                    nutrientRow.OverlaysBySiteId[kvp.Key] = value;
                });

                ingredientAnalysis.Add(nutrientRow);
            }

            // For 2 ingredients that each have sites 1, 2 and -1, with 3 requested nutrients,
            // allRows gets 4 site rows and allAnalysis gets 6 nutrient rows.
            allRows.AddRange(ingredientRows);
            allAnalysis.AddRange(ingredientAnalysis);
        }

        return (allRows, allAnalysis);
    }
}
