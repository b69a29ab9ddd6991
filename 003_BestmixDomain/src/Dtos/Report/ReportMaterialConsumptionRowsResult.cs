/*
 * Carries regular, summarized and recipe price rows as settable properties. Its only constructor
 * requires all three lists.
 */
using System.Collections.Generic;

namespace Bestmix.Domain.Dtos.Report;

public class ReportMaterialConsumptionRowsResult
{
    public ReportMaterialConsumptionRowsResult(List<ReportMaterialForecastConsumptionRow> regularMaterialConsumptionRows, List<ReportMaterialForecastConsumptionRow> summarizedMaterialConsumptionRows, List<ReportMaterialConsumptionRecipePriceRow> recipePriceRows)
    {
        // The lists are kept by reference, so the caller and this result share the same instances.
        RegularMaterialConsumptionRows = regularMaterialConsumptionRows;
        SummarizedMaterialConsumptionRows = summarizedMaterialConsumptionRows;
        RecipePriceRows = recipePriceRows;
    }

    public List<ReportMaterialForecastConsumptionRow> RegularMaterialConsumptionRows { get; set; }
    public List<ReportMaterialForecastConsumptionRow> SummarizedMaterialConsumptionRows { get; set; }
    public List<ReportMaterialConsumptionRecipePriceRow> RecipePriceRows { get; set; }
}
