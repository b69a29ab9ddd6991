/*
 * Builds the per-site export record for a global stock constraint in the same sequence as the
 * other global constraint mappers. A site-code lookup runs first and can abort with null. Next
 * come the caller's stock price and quantity and the visible values from the constraint, then the
 * optional price bands.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Business.Helpers;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Domain.Dtos;

namespace Bestmix.ImportExport.Business.Mappers.Export;

public static class ExportFormulaProjectGlobalStockConstraintMapper
{
    public static async Task<ImportExportFormulaProjectGlobalStockConstraintForSite> Map(FormulaProjectMaterialStockConstraint globalStockConstraint, double? stockPrice,
        double? stock, bool exportPrices, Configuration configuration, ExportHelper exportHelper, Func<CodeInfo, bool> isValidAndLog)
    {
        var exportStockMaterialForSite = new ImportExportFormulaProjectGlobalStockConstraintForSite();

        // Records with SiteId -1 are exported without a site code; for others, the method yields
        // null if SetCode reports false.
        if (globalStockConstraint.SiteId != -1)
        {
            if (!await exportHelper.SetCode<ListSite>(x => exportStockMaterialForSite.SiteCode = x, globalStockConstraint.SiteId, isValidAndLog,
                configuration.Settings)) return null;
        }

        // Stock and StockPrice come from the parameters. The contract stock mapper reads the same
        // FormulaProjectMaterialStockConstraint type but fills ContractStock fields instead.
        exportStockMaterialForSite.StockPrice = stockPrice;
        exportStockMaterialForSite.Stock = stock;
        exportStockMaterialForSite.Consumption = globalStockConstraint.VisualConsumption;
        exportStockMaterialForSite.Minimum = globalStockConstraint.VisualMinimum;
        exportStockMaterialForSite.Maximum = globalStockConstraint.VisualMaximum;
        exportStockMaterialForSite.CostUnit = globalStockConstraint.VisualCostUnit;
        exportStockMaterialForSite.CostFrom = globalStockConstraint.VisualCostFrom;
        exportStockMaterialForSite.CostTill = globalStockConstraint.VisualCostTill;
        // The price bands are copied only on request; otherwise they stay at their defaults.
        if (exportPrices)
        {
            exportStockMaterialForSite.LowerPrice = globalStockConstraint.VisualLowerPrice;
            exportStockMaterialForSite.UpperPrice = globalStockConstraint.VisualUpperPrice;
        }

        return exportStockMaterialForSite;
    }
}
