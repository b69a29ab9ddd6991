/*
 * Builds flat report row objects for a production order project from a production order plus one
 * detail row. One method pairs the order with a lot composition row for the lot allocation report.
 * The other pairs it with a nutrient analysis row for the quality report and assigns each row a
 * sort sequence. Order-level fields such as price, quantities, batch weight and number of batches
 * are copied the same way in both. Lot and nutrient values are taken from the visual properties of
 * the rows, and the quality row also rounds its nutrient bounds.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bestmix.Domain.DomainObjects.Procision;
using Bestmix.Domain.Dtos.Procision.Rows;
using Bestmix.Domain.Enums;
using Bestmix.Domain.Dtos.Report;
using Bestmix.Domain.Dtos.Calvaria.Rows;

namespace Bestmix.Business.Helpers;

public static class ProductionOrderProjectReportHelper
{
    /// <summary>
    /// Copies the order's visual quantities and the lot row's visual and allocation values into one
    /// row. The price is passed in instead of read from the order, and the price list description
    /// is null when the order has no price list.
    /// </summary>
    public static ReportPOProjectLotAllocationRow CreatePOProjectLotAllocationReportRow(ProductionOrder productionOrder, int poProjectId, ProductionOrderLotCompositionRow lotCompositionRow, double? poPrice)
    {
        var reportRow = new ReportPOProjectLotAllocationRow
        {
            ProductionOrderProjectId = poProjectId,
            ProductionOrderId = productionOrder.Id,
            POPrice = poPrice,
            PONetQuantity = productionOrder.VisualQuantity,
            POIngoingQuantity = productionOrder.VisualIngoingQuantity,
            POAllocatedQuantity = productionOrder.VisualAllocatedQuantity,
            POPriceListDescription = productionOrder.IngredientPricelist?.DescriptionOrNoDescription,
            POVisualBatchWeight = productionOrder.VisualBatchWeight,
            PONumberOfBatches = productionOrder.NrOfBatches,
            LotId = lotCompositionRow.Id,
            LotAveragePackagingSize = lotCompositionRow.AveragePackagingSizeWithUnit,
            LotMinimum = lotCompositionRow.VisualMinimum,
            LotMaximum = lotCompositionRow.VisualMaximum,
            LotMinimumQuantity = lotCompositionRow.VisualMinimumQuantity,
            LotMaximumQuantity = lotCompositionRow.VisualMaximumQuantity,
            LotMinimumBatch = lotCompositionRow.VisualMinimumBatch,
            LotMaximumBatch = lotCompositionRow.VisualMaximumBatch,
            LotPercentage = lotCompositionRow.VisualAmountPercentage,
            LotAllocatedQuantity = lotCompositionRow.AllocatedQuantity,
            LotQuantityPerBatch = lotCompositionRow.QuantityPerBatch,
            LotAllocated = lotCompositionRow.Allocated,
            LotPrice = lotCompositionRow.VisualPrice,
            LotIgnoreCompletePackaging = lotCompositionRow.IgnoreCompletePackaging,
            LotLinkedMaterialTypedId = lotCompositionRow.LinkedMaterialTypedId,
            LotLinkedMaterialVersion = lotCompositionRow.LinkedMaterialVersion,
            NumberOfPackagings = lotCompositionRow.NumberOfPackagings,
            NumberOfPackagingsPerBatch = lotCompositionRow.NumberOfPackagingsPerBatch
        };
        return reportRow;
    }

    /// <summary>
    /// Produces one quality row per nutrient analysis row. The sequence comes from
    /// sequenceByNutrientId, and the minimum, maximum and target are rounded to the formatter's
    /// report decimals.
    /// </summary>
    public static ReportPOProjectPOQualityRow CreatePOProjectPOQualityReportRow(
        ProductionOrder selectedProductionOrder,
        int poProjectId,
        ProductionOrderAnalysisRow analysisRow,
        double? poPrice,
        Dictionary<int, int> sequenceByNutrientId,
        int unitSystemId
    )
    {
        // Nutrients missing from the map sort after all known ones. With sequences {3: 1, 8: 4},
        // nutrient 5 gets 4 + 1 = 5. An empty map gives null, and null + 1 stays null.
        var fallbackSequence = sequenceByNutrientId.Any() ? sequenceByNutrientId.Values.Max() : (int?)null;

        var reportRow = new ReportPOProjectPOQualityRow
        {
            ProductionOrderProjectId = poProjectId,
            ProductionOrderId = selectedProductionOrder.Id,
            POPrice = poPrice,
            PONetQuantity = selectedProductionOrder.VisualQuantity,
            POIngoingQuantity = selectedProductionOrder.VisualIngoingQuantity,
            POAllocatedQuantity = selectedProductionOrder.VisualAllocatedQuantity,
            PriceListId = selectedProductionOrder.IngredientPricelistId,
            POVisualBatchWeight = selectedProductionOrder.VisualBatchWeight,
            PONumberOfBatches = selectedProductionOrder.NrOfBatches,
            NutrientId = analysisRow.NutrientId,
            NutrientCode = analysisRow.Nutrient.Code,
            NutrientUnitId = analysisRow.Nutrient.WeightBaseUnit?.Id,
            NutrientOnProductValue = analysisRow.CalculatedDisplayValueOnType,
            UnitSystemId = unitSystemId,
            Sequence = sequenceByNutrientId.TryGetValue(analysisRow.NutrientId, out var sequence) ? sequence : (fallbackSequence + 1)
        };

        // Set after the initializer because they read reportRow's own NutrientDisplayFormatter,
        // which an object initializer cannot reference. Null bounds stay null; for example 12.3456
        // rounded with 2 report decimals becomes 12.35.
        reportRow.NutrientVisualMinimum = analysisRow.VisualMinimum == null ? null : Math.Round(analysisRow.VisualMinimum.Value, reportRow.NutrientDisplayFormatter.WeightBaseNumberOfDecimalsOnReport);
        reportRow.NutrientVisualMaximum = analysisRow.VisualMaximum == null ? null : Math.Round(analysisRow.VisualMaximum.Value, reportRow.NutrientDisplayFormatter.WeightBaseNumberOfDecimalsOnReport);
        reportRow.NutrientVisualTarget = analysisRow.VisualTarget == null ? null : Math.Round(analysisRow.VisualTarget.Value, reportRow.NutrientDisplayFormatter.WeightBaseNumberOfDecimalsOnReport);

        return reportRow;
    }
}
