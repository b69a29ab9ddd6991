/*
 * Turns customer overlay analyses of ingredients into grid rows, one row per ingredient and
 * requested nutrient, each holding an AnalysisOverlayValue per customer. Each builder first pivots
 * every customer overlay's MergedAnalysis, keyed by NutrientId, into a nutrient-to-customer map
 * for one ingredient. It then walks nutrientIds in order and emits a CustomerAnalysisOverlayRow
 * per nutrient, with decimals and unit taken from that nutrient's NutrientDisplayFormatter. The
 * second overload also gathers values from the ingredient's site overlays and stores them as
 * read-only entries under a combined customer and site key. BuildRows also returns one row per
 * customer that holds that customer's values by nutrient, leaving out CustomerId -1.
 */
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.Dtos.AnalysisOverlay;
using Bestmix.Domain.DomainObjects;
using System;
using System.Collections.Generic;
using System.Linq;

namespace Bestmix.Business.Helpers.BatchProcessing.IngredientOverlayAnalysis
{
    /// <summary>
    /// Holds no fields, and each method builds new dictionaries and lists per call, so the methods
    /// can be called in any order.
    /// </summary>
    public static class IngredientCustomerOverlayAnalysisRowBuilder
    {
        /// <summary>
        /// Builds analysis overlay rows for all ingredients and nutrients.
        /// </summary>
        public static List<AnalysisOverlayRow> BuildOverlayAnalysisRows(
            List<int> ingredientIds,
            List<int> nutrientIds,
            Dictionary<int, List<IngredientCustomerOverlay>> overlayAnalysisValuesByIngredient,
            Dictionary<int, NutrientDisplayFormatter> nutrientDisplayFormatters,
            HashSet<int> customersSelectedForEditWithUpdatePermission)
        {
            // Rows are appended ingredient by ingredient, and within an ingredient in nutrientIds
            // order. For example, 2 ingredients with overlays and 3 nutrients give 6 rows, with
            // the first ingredient's three rows first.
            List<AnalysisOverlayRow> allRows = new();

            foreach (int ingredientId in ingredientIds)
            {
                List<IngredientCustomerOverlay> valuesForIngredient = overlayAnalysisValuesByIngredient.GetValueForKey(ingredientId);
                // An ingredient with no customer overlays yields no rows at all, not even empty
                // nutrient rows. BuildRows handles this case differently.
                if (valuesForIngredient == null || !valuesForIngredient.Any()) continue;

                // Pivot for this ingredient from nutrient id to customer id to the two display
                // values and the nutrient's quantitative flag. The flag later decides read-only.
                Dictionary<int, Dictionary<int, (AnalysisDisplayValue DisplayValueOnDryMatter, AnalysisDisplayValue DisplayValueOnProduct, bool IsQuantitative)>> overlayValuesByNutrientAndCustomer = new();

                foreach (IngredientCustomerOverlay customerOverlay in valuesForIngredient)
                {
                    // ToDictionary throws ArgumentException if one overlay's MergedAnalysis holds
                    // the same NutrientId twice, so each analysis needs unique nutrient ids.
                    foreach (KeyValuePair<int, AnalysisValue> kvp in 
                        customerOverlay.MergedAnalysis.ToDictionary(a => a.NutrientId))
                    {
                        if (!overlayValuesByNutrientAndCustomer.ContainsKey(kvp.Key))
                            overlayValuesByNutrientAndCustomer[kvp.Key] = new();

                        // If two overlays in the list share a CustomerId, the later one overwrites
                        // the earlier one for every nutrient it carries.
                        overlayValuesByNutrientAndCustomer[kvp.Key][customerOverlay.CustomerId] = 
                            (kvp.Value.DisplayValueOnDryMatter, kvp.Value.DisplayValueOnProduct, kvp.Value.Nutrient.IsQuantitative);
                    }
                }

                List<AnalysisOverlayRow> rowsForIngredient = new();

                // A row is emitted for every requested nutrient, even when no customer has a value
                // for it; such a row just has an empty customer map. Nutrients that appear in the
                // analyses but not in nutrientIds are dropped here.
                foreach (int nutrientId in nutrientIds)
                {
                    Dictionary<int, (AnalysisDisplayValue DisplayValueOnDryMatter, AnalysisDisplayValue DisplayValueOnProduct, bool IsQuantitative)> valuesPerCustomerKv = overlayValuesByNutrientAndCustomer.GetValueForKey(nutrientId);

                    // The formatter is used without a null check, so every id in nutrientIds needs
                    // an entry in nutrientDisplayFormatters.
                    NutrientDisplayFormatter nutrientDisplayFormatter = nutrientDisplayFormatters.GetValueForKey(nutrientId);

                    CustomerAnalysisOverlayRow row = new()
                    {
                        NutrientId = nutrientId,
                        IngredientId = ingredientId,
                        NumberOfDecimals = nutrientDisplayFormatter.WeightBaseNumberOfDecimals,
                        WeightBaseUnitDescription = nutrientDisplayFormatter.WeightBaseUnit?.DescriptionOrNoDescription
                    };

                    if (valuesPerCustomerKv != null && valuesPerCustomerKv.Any())
                    {
                        valuesPerCustomerKv.ForEach(kvp =>
                        {
                            int customerId = kvp.Key;

                            // HasPersistedValue is true when either basis has a stored value.
                            // IsReadonly example: a quantitative nutrient for customer 5 in the
                            // edit set is editable, while the same nutrient for customer 7 outside
                            // the set is read-only, as is any non-quantitative nutrient.
                            AnalysisOverlayValue av = new()
                            {
                                CurrentValueOnProduct = kvp.Value.DisplayValueOnProduct.Value,
                                CurrentValueOnDryMatter = kvp.Value.DisplayValueOnDryMatter.Value,
                                OverlayModeOnProduct = kvp.Value.DisplayValueOnProduct.OverlayMode,
                                OverlayModeOnDryMatter = kvp.Value.DisplayValueOnDryMatter.OverlayMode,
                                HasPersistedValue = kvp.Value.DisplayValueOnProduct.ActualPersistedValue != null || kvp.Value.DisplayValueOnDryMatter.ActualPersistedValue != null,
                                IsReadonly = !kvp.Value.IsQuantitative || !customersSelectedForEditWithUpdatePermission.Contains(customerId)
                            };

                            row.OverlaysByCustomerId[customerId] = av;
                        });
                    }

                    rowsForIngredient.Add(row);
                }

                allRows.AddRange(rowsForIngredient);
            }

            return allRows;
        }

        /// <summary>
        /// Works like the first overload, but writes customer values to OverlaysByOverlayEntityId.
        /// For customers with a SiteIdForOverlayValues, it also adds read-only values from the
        /// ingredient's site overlays.
        /// </summary>
        public static List<AnalysisOverlayRow> BuildOverlayAnalysisRows(
            List<int> ingredientIds,
            List<int> nutrientIds,
            Dictionary<int, List<IngredientCustomerOverlay>> overlayAnalysisValuesByIngredient,
            Dictionary<int, Dictionary<int, IngredientSiteOverlay>> connectedOverlaysBySiteByIngredient,
            Dictionary<int, NutrientDisplayFormatter> nutrientDisplayFormatters,
            HashSet<int> customersSelectedForEditWithUpdatePermission)
        {
            List<AnalysisOverlayRow> allRows = new();

            foreach (int ingredientId in ingredientIds)
            {
                List<IngredientCustomerOverlay> valuesForIngredient = overlayAnalysisValuesByIngredient.GetValueForKey(ingredientId);
                // This is fetched before the empty check. It is enumerated for any customer with a
                // site id, so in that case the ingredient needs an entry here.
                Dictionary<int, IngredientSiteOverlay> connectedOverlaysBySiteForIngredient = connectedOverlaysBySiteByIngredient.GetValueForKey(ingredientId);

                if (valuesForIngredient == null || !valuesForIngredient.Any()) continue;

                Dictionary<int, Dictionary<int, (AnalysisDisplayValue DisplayValueOnDryMatter, AnalysisDisplayValue DisplayValueOnProduct, bool IsQuantitative)>> overlayValuesByNutrientAndCustomer = new();
                // Second pivot from nutrient id to customer id to site id to the display values.
                // No quantitative flag is kept because site values are always read-only.
                Dictionary<int, Dictionary<int, Dictionary<int, (AnalysisDisplayValue DisplayValueOnDryMatter, AnalysisDisplayValue DisplayValueOnProduct)>>> overlayValuesByNutrientAndCustomerAndSite = new();

                foreach (IngredientCustomerOverlay customerOverlay in valuesForIngredient)
                {
                    int? siteId = customerOverlay.Customer.SiteIdForOverlayValues;

                    // The site id only decides whether the lookup happens. When it is set, every
                    // site overlay of the ingredient except the one keyed -1 is taken, not just
                    // the customer's own site. Example: sites {-1, 3, 8} give entries for 3 and 8;
                    // a customer without a site id gets an empty map. The map is rebuilt for each
                    // customer.
                    var connectedOverlayValues =
                        siteId.HasValue
                        ? connectedOverlaysBySiteForIngredient
                            .Where(x => x.Key != -1)
                            .ToDictionary(x => x.Key, x => x.Value.MergedAnalysis.ToDictionary(y => y.NutrientId))
                        : new Dictionary<int, Dictionary<int, AnalysisValue>>();

                    foreach (KeyValuePair<int, AnalysisValue> kvp in customerOverlay.MergedAnalysis.ToDictionary(a => a.NutrientId))
                    {
                        int nutrientId = kvp.Key;

                        if (!overlayValuesByNutrientAndCustomer.ContainsKey(nutrientId))
                            overlayValuesByNutrientAndCustomer[kvp.Key] = new();

                        overlayValuesByNutrientAndCustomer[nutrientId][customerOverlay.CustomerId] = 
                            (kvp.Value.DisplayValueOnDryMatter, kvp.Value.DisplayValueOnProduct, kvp.Value.Nutrient.IsQuantitative);
                    }

                    if (connectedOverlayValues.Any())
                    {
                        // Each entry's key is a site id, and its value maps nutrient id to that
                        // site's AnalysisValue.
                        foreach (var valuesPerCustomerForNutrient in connectedOverlayValues)
                        {
                            int connectedOverlaySiteId = valuesPerCustomerForNutrient.Key;
                            IEnumerable<KeyValuePair<int, AnalysisValue>> valuesPerNutrient = valuesPerCustomerForNutrient.Value;

                            foreach (KeyValuePair<int, AnalysisValue> nutrientValue in valuesPerNutrient)
                            {
                                int nutrientId = nutrientValue.Key;

                                if (!overlayValuesByNutrientAndCustomerAndSite.ContainsKey(nutrientId))
                                    overlayValuesByNutrientAndCustomerAndSite[nutrientId] = new();

                                if (!overlayValuesByNutrientAndCustomerAndSite[nutrientId].ContainsKey(customerOverlay.CustomerId))
                                    overlayValuesByNutrientAndCustomerAndSite[nutrientId][customerOverlay.CustomerId] = new();

                                // The same site values are copied under every customer that has a
                                // site id, so two such customers each hold their own entry for
                                // site 3.
                                overlayValuesByNutrientAndCustomerAndSite[nutrientId][customerOverlay.CustomerId][connectedOverlaySiteId] =
                                    (nutrientValue.Value.DisplayValueOnDryMatter, nutrientValue.Value.DisplayValueOnProduct);
                            }
                        }
                    }
                }

                // The list is typed as CustomerAnalysisOverlayRow. AddRange into the base-typed
                // result list works through IEnumerable covariance.
                List<CustomerAnalysisOverlayRow> rowsForIngredient = new();

                foreach (int nutrientId in nutrientIds)
                {
                    Dictionary<int, (AnalysisDisplayValue DisplayValueOnDryMatter, AnalysisDisplayValue DisplayValueOnProduct, bool IsQuantitative)> valuesPerCustomerKv = overlayValuesByNutrientAndCustomer.GetValueForKey(nutrientId);
                    Dictionary<int, Dictionary<int, (AnalysisDisplayValue DisplayValueOnDryMatter, AnalysisDisplayValue DisplayValueOnProduct)>> valuesPerCustomerAndLinkedSite = overlayValuesByNutrientAndCustomerAndSite.GetValueForKey(nutrientId);

                    NutrientDisplayFormatter nutrientDisplayFormatter = nutrientDisplayFormatters.GetValueForKey(nutrientId);

                    CustomerAnalysisOverlayRow row = new()
                    {
                        NutrientId = nutrientId,
                        IngredientId = ingredientId,
                        NumberOfDecimals = nutrientDisplayFormatter.WeightBaseNumberOfDecimals,
                        WeightBaseUnitDescription = nutrientDisplayFormatter.WeightBaseUnit?.DescriptionOrNoDescription
                    };

                    if (valuesPerCustomerKv != null && valuesPerCustomerKv.Any())
                    {
                        valuesPerCustomerKv.ForEach(kvp =>
                        {
                            int customerId = kvp.Key;

                            AnalysisOverlayValue av = new()
                            {
                                CurrentValueOnProduct = kvp.Value.DisplayValueOnProduct.Value,
                                CurrentValueOnDryMatter = kvp.Value.DisplayValueOnDryMatter.Value,
                                OverlayModeOnProduct = kvp.Value.DisplayValueOnProduct.OverlayMode,
                                OverlayModeOnDryMatter = kvp.Value.DisplayValueOnDryMatter.OverlayMode,
                                HasPersistedValue = kvp.Value.DisplayValueOnProduct.ActualPersistedValue != null || kvp.Value.DisplayValueOnDryMatter.ActualPersistedValue != null,
                                IsReadonly = !kvp.Value.IsQuantitative || !customersSelectedForEditWithUpdatePermission.Contains(customerId)
                            };

                            row.OverlaysByOverlayEntityId[customerId] = av;
                        });
                    }

                    // Site entries are filled independently of customer entries, so a nutrient can
                    // carry site values even when no customer analysis includes it.
                    if (valuesPerCustomerAndLinkedSite != null && valuesPerCustomerAndLinkedSite.Any())
                    {
                        valuesPerCustomerAndLinkedSite.ForEach(valuesPerCustomerForNutrient =>
                        {
                            int customerId = valuesPerCustomerForNutrient.Key;
                            valuesPerCustomerForNutrient.Value.ForEach(kvp =>
                            {
                                int siteId = kvp.Key;
                                // Always read-only, whatever
                                // customersSelectedForEditWithUpdatePermission holds.
                                AnalysisOverlayValue av = new()
                                {
                                    CurrentValueOnProduct = kvp.Value.DisplayValueOnProduct.Value,
                                    CurrentValueOnDryMatter = kvp.Value.DisplayValueOnDryMatter.Value,
                                    OverlayModeOnProduct = kvp.Value.DisplayValueOnProduct.OverlayMode,
                                    OverlayModeOnDryMatter = kvp.Value.DisplayValueOnDryMatter.OverlayMode,
                                    HasPersistedValue = kvp.Value.DisplayValueOnProduct.ActualPersistedValue != null || kvp.Value.DisplayValueOnDryMatter.ActualPersistedValue != null,
                                    IsReadonly = true
                                };
                                // Customer and site id are combined into a single string key for
                                // OverlaysBySiteIdByCustomerId.
                                string overlayKey = CustomerAnalysisOverlayRow.CreateLinkedSiteOverlayKey(customerId, siteId);
                                row.OverlaysBySiteIdByCustomerId[overlayKey] = av;
                            });
                        });
                    }

                    rowsForIngredient.Add(row);
                }

                allRows.AddRange(rowsForIngredient);
            }

            return allRows;
        }

        /// <summary>
        /// Returns two lists at once: per-customer rows, one per overlay whose CustomerId is not
        /// -1, holding values by nutrient; and per-nutrient rows like the first overload's. The
        /// per-nutrient rows get no IsReadonly and no site values.
        /// </summary>
        public static (List<CustomerAnalysisOverlayByNutrientRow> OverlaysCustomerAnalysisRows, List<AnalysisOverlayRow> OverlaysAnalysisRows) BuildRows(
            List<int> ingredientIds,
            List<int> nutrientIds,
            Dictionary<int, List<IngredientCustomerOverlay>> overlayAnalysisValuesByIngredient,
            Dictionary<int, NutrientDisplayFormatter> nutrientDisplayFormatters)
        {
            List<AnalysisOverlayRow> overlaysAnalysisRows = new();
            List<CustomerAnalysisOverlayByNutrientRow> overlaysCustomerAnalysisRows = new();

            foreach (int ingredientId in ingredientIds)
            {
                List<CustomerAnalysisOverlayByNutrientRow> customers = new();
                List<AnalysisOverlayRow> ingredientOverlayAnalysisRows = new();
                // A missing ingredient becomes an empty list, so unlike the overloads it still
                // yields one empty row per nutrient.
                List<IngredientCustomerOverlay> valuesForIngredient = overlayAnalysisValuesByIngredient.GetValueForKey(ingredientId) ?? new();

                // No quantitative flag is kept, because this method never sets IsReadonly.
                Dictionary<int, Dictionary<int, (AnalysisDisplayValue DisplayValueOnDryMatter, AnalysisDisplayValue DisplayValueOnProduct)>> overlayValuesByNutrientAndCustomer = new();

                foreach (IngredientCustomerOverlay customerOverlay in valuesForIngredient)
                {
                    // CustomerId -1 is left out of both outputs. It gets no customer row, and its
                    // values never enter the nutrient pivot.
                    if (customerOverlay.CustomerId != -1)
                    {
                        CustomerAnalysisOverlayByNutrientRow customerOverlayAnalysisRow = new()
                        {
                            IngredientId = ingredientId,
                            CustomerId = customerOverlay.CustomerId
                        };

                        foreach (KeyValuePair<int, AnalysisValue> kvp in customerOverlay.MergedAnalysis.ToDictionary(a => a.NutrientId))
                        {
                            int nutrientId = kvp.Key;

                            if (!overlayValuesByNutrientAndCustomer.ContainsKey(nutrientId))
                                overlayValuesByNutrientAndCustomer[nutrientId] = new();

                            // The pivot records every nutrient in the analysis, but only those in
                            // nutrientIds later become nutrient rows.
                            overlayValuesByNutrientAndCustomer[nutrientId][customerOverlay.CustomerId] = (kvp.Value.DisplayValueOnDryMatter, kvp.Value.DisplayValueOnProduct);

                            // List.Contains is a linear scan, so this check costs one pass over
                            // nutrientIds per analysis value.
                            if (nutrientIds.Contains(nutrientId))
                            {
                                // Each value carries its own nutrient's NumberOfDecimals, because
                                // a customer row mixes nutrients that can have different
                                // precision. This lookup also needs a formatter for every nutrient
                                // in nutrientIds.
                                AnalysisOverlayValue av = new()
                                {
                                    CurrentValueOnProduct = kvp.Value.DisplayValueOnProduct.Value,
                                    CurrentValueOnDryMatter = kvp.Value.DisplayValueOnDryMatter.Value,
                                    OverlayModeOnProduct = kvp.Value.DisplayValueOnProduct.OverlayMode,
                                    OverlayModeOnDryMatter = kvp.Value.DisplayValueOnDryMatter.OverlayMode,
                                    HasPersistedValue = kvp.Value.DisplayValueOnProduct.ActualPersistedValue != null || kvp.Value.DisplayValueOnDryMatter.ActualPersistedValue != null,
                                    NumberOfDecimals = nutrientDisplayFormatters.GetValueForKey(nutrientId).WeightBaseNumberOfDecimals
                                };

                                customerOverlayAnalysisRow.OverlaysByNutrientId[nutrientId] = av;
                            }
                        }

                        // The customer row is added even when none of its nutrients is in
                        // nutrientIds, which leaves OverlaysByNutrientId empty.
                        customers.Add(customerOverlayAnalysisRow);
                    }
                }

                foreach (int nutrientId in nutrientIds)
                {
                    Dictionary<int, (AnalysisDisplayValue DisplayValueOnDryMatter, AnalysisDisplayValue DisplayValueOnProduct)> valuesPerCustomerKv = overlayValuesByNutrientAndCustomer.GetValueForKey(nutrientId);

                    NutrientDisplayFormatter nutrientDisplayFormatter = nutrientDisplayFormatters.GetValueForKey(nutrientId);

                    CustomerAnalysisOverlayRow row = new()
                    {
                        NutrientId = nutrientId,
                        IngredientId = ingredientId,
                        NumberOfDecimals = nutrientDisplayFormatters.GetValueForKey(nutrientId).WeightBaseNumberOfDecimals,
                        WeightBaseUnitDescription = nutrientDisplayFormatter.WeightBaseUnit?.DescriptionOrNoDescription
                    };

                    // The null-conditional call means a nutrient that no customer carries gives a
                    // row with no entries. IsReadonly is left at its default on these values.
                    valuesPerCustomerKv?.ForEach(kvp => {
                        AnalysisOverlayValue av = new ()
                        {
                            CurrentValueOnProduct = kvp.Value.DisplayValueOnProduct.Value,
                            CurrentValueOnDryMatter = kvp.Value.DisplayValueOnDryMatter.Value,
                            OverlayModeOnProduct = kvp.Value.DisplayValueOnProduct.OverlayMode,
                            OverlayModeOnDryMatter = kvp.Value.DisplayValueOnDryMatter.OverlayMode,
                            HasPersistedValue = kvp.Value.DisplayValueOnProduct.ActualPersistedValue != null || kvp.Value.DisplayValueOnDryMatter.ActualPersistedValue != null,                            
                        };

                        row.OverlaysByCustomerId[kvp.Key] = av;
                    });

                    ingredientOverlayAnalysisRows.Add(row);
                }

                // Both lists keep ingredient order. Within an ingredient, customer rows follow the
                // order of the overlay list, and nutrient rows follow nutrientIds.
                overlaysCustomerAnalysisRows.AddRange(customers);
                overlaysAnalysisRows.AddRange(ingredientOverlayAnalysisRows);   
            }

            return (overlaysCustomerAnalysisRows, overlaysAnalysisRows);
        }
    }
}
