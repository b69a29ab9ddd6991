/*
 * Turns each lot's most recent overlay analysis into display rows, with one row per lot and
 * nutrient. BuildRows takes its nutrient ids from the configuration selections and returns two
 * shapes of the same data: a flat list with one row per lot and nutrient, and a list with one row
 * per lot that nests one display value per nutrient. BuildRows also attaches each nutrient's
 * tolerance from lot.ToleranceValues, which CalculateNutrientToleranceForLots fills, so that
 * calculation has to run first for tolerances to appear. BuildLotAnalysisOverviewRows takes its
 * nutrient ids as a parameter and keeps only the raw product and dry-matter values.
 */
using System.Collections.Generic;
using System.Linq;
using Norrorel.Framework.Extensions;
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.BatchProcessing;

namespace Bestmix.Business.Helpers.BatchProcessing.LotAnalysis;

public static class LotAnalysisRowBuilder
{
    /// <summary>
    /// The flat list gets lots × nutrientIds entries, in lot order and then nutrient order. For
    /// example, 2 lots and 3 selected nutrients give 6 internal rows and 2 external rows, each
    /// holding 3 display values.
    /// </summary>
    public static (List<LotAnalysisPerNutrientRow> InternalRows, List<LotAnalysisPerLotRow> ExternalRows) BuildRows(
        List<Lot> lots,
        Configuration configuration,
        int unitSystemId)
    {
        var internalRows = new List<LotAnalysisPerNutrientRow>();
        var externalRows = new List<LotAnalysisPerLotRow>();

        // The order of this collection decides the order of nutrients within each lot, in both
        // returned lists.
        var nutrientIds = configuration.Selections.ObjectCollection2.EntityIds;

        foreach (var lot in lots)
        {
            // Last() throws InvalidOperationException for a lot with no overlay. The rows show the
            // most recent overlay, while the tolerance bounds are computed from the first one.
            var lastOverlay = lot.OverlayAnalysisValues.Last();

            // ToDictionary throws if the analysis or the tolerance values list the same NutrientId
            // twice.
            var overlayByNutrientId = lastOverlay.Analysis.ToDictionary(a => a.NutrientId);
            var toleranceByNutrientId = lot.ToleranceValues.ToDictionary(t => t.NutrientId);

            var externalRow = new LotAnalysisPerLotRow
            {
                LotId = lot.Id
            };

            foreach (var nutrientId in nutrientIds)
            {
                AnalysisValue? analysisValue;

                if (overlayByNutrientId.ContainsKey(nutrientId))
                {
                    analysisValue = overlayByNutrientId.GetValueForKey(nutrientId);
                }
                else
                {
                    // A nutrient missing from the overlay still gets a row. Its placeholder
                    // display values carry only the IsOnDryMatterValue flag, so every selected
                    // nutrient appears for every lot.
                    analysisValue = new AnalysisValue
                    {
                        DisplayValueOnProduct = new AnalysisDisplayValue { IsOnDryMatterValue = false },
                        DisplayValueOnDryMatter = new AnalysisDisplayValue { IsOnDryMatterValue = true }
                    };
                }

                var internalRow = new LotAnalysisPerNutrientRow
                {
                    LotId = lot.Id,
                    NutrientId = nutrientId,
                    UnitSystemId = unitSystemId,
                    AnalysisBaseName = lot.AnalysisBase.Name,
                    DisplayValueOnProduct = analysisValue.DisplayValueOnProduct,
                    DisplayValueOnDryMatter = analysisValue.DisplayValueOnDryMatter,
                    Tolerance = toleranceByNutrientId.GetValueForKey(nutrientId)
                };

                internalRows.Add(internalRow);

                var displayValue = new NutrientAnalysisDisplayValue
                {
                    NutrientId = nutrientId,
                    AnalysisBaseName = lot.AnalysisBase.Name,
                    UnitSystemId = unitSystemId,
                    DisplayValueOnProduct = analysisValue.DisplayValueOnProduct,
                    DisplayValueOnDryMatter = analysisValue.DisplayValueOnDryMatter,
                    Tolerance = toleranceByNutrientId.GetValueForKey(nutrientId)
                };

                externalRow.DisplayValues.Add(displayValue);
            }

            externalRows.Add(externalRow);
        }

        return (internalRows, externalRows);
    }

    /// <summary>
    /// Unlike BuildRows, this method creates no placeholder values. A nutrient missing from the
    /// last overlay gets a row whose two values are null, so a lot with values for 2 of 3 requested
    /// nutrients still yields 3 rows.
    /// </summary>
    public static List<LotAnalysisOverviewRow> BuildLotAnalysisOverviewRows(
        List<Lot> lots,
        List<int> nutrientIds,
        int unitSystemId)
    {
        var rows = new List<LotAnalysisOverviewRow>();

        foreach (var lot in lots)
        {
            var lastOverlay = lot.OverlayAnalysisValues.Last();
            var overlayByNutrientId = lastOverlay.Analysis.ToDictionary(a => a.NutrientId);

            foreach (var nutrientId in nutrientIds)
            {
                // The variable stays null when the nutrient is absent, and the null-conditional
                // accesses below then yield null values instead of throwing.
                AnalysisValue? analysisValue = null;

                if (overlayByNutrientId.ContainsKey(nutrientId))
                {
                    analysisValue = overlayByNutrientId.GetValueForKey(nutrientId);
                }

                var row = new LotAnalysisOverviewRow
                {
                    LotId = lot.Id,
                    NutrientId = nutrientId,
                    UnitSystemId = unitSystemId,
                    DisplayValueOnProduct = analysisValue?.DisplayValueOnProduct?.Value,
                    DisplayValueOnDryMatter = analysisValue?.DisplayValueOnDryMatter?.Value
                };

                rows.Add(row);
            }
        }

        return rows;
    }
}
