/*
 * Groups regular rows, summarized rows and price rows of a material consumption report as public
 * fields.
 */
using System.Collections.Generic;
using Newtonsoft.Json;

namespace Bestmix.Domain.Dtos.Report;

public class ReportMaterialConsumptionRows {
	public List<ReportMaterialForecastConsumptionRow> RegularRows;

	public List<ReportMaterialForecastConsumptionRow> SummarizedRows;

	public List<ReportMaterialConsumptionRecipePriceRow> PriceRows;

	public ReportMaterialConsumptionRows() {
		// Starting with empty lists lets callers add rows directly without null checks.
		this.RegularRows = new List<ReportMaterialForecastConsumptionRow>();
		this.SummarizedRows = new List<ReportMaterialForecastConsumptionRow>();
		this.PriceRows = new List<ReportMaterialConsumptionRecipePriceRow>();
	}

	public ReportMaterialConsumptionRows(List<ReportMaterialForecastConsumptionRow> regularRows,
		List<ReportMaterialForecastConsumptionRow> summarizedRows,
		List<ReportMaterialConsumptionRecipePriceRow> priceRows) {
		// The given list references are stored, not copied, so later changes to them show here.
		this.RegularRows = regularRows;
		this.SummarizedRows = summarizedRows;
		this.PriceRows = priceRows;
	}
};
