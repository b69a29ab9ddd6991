/*
 * Builds the per-site export record for a global market constraint. An optional site-code lookup
 * runs first and can abort with null. Then the caller's market price and the constraint's visible
 * consumption, limits and cost range are copied, with price bands added only when prices are
 * exported.
 */
using Bestmix.Domain.Blobs;
using Bestmix.Domain.DomainObjects;
using Bestmix.Domain.ListObjects;
using Bestmix.Business.Helpers;
using Bestmix.ImportExport.Business.Helpers;
using Bestmix.ImportExport.Domain.Dtos;

namespace Bestmix.ImportExport.Business.Mappers.Export;

public static class ExportFormulaProjectGlobalMarketConstraintMapper
{
    public static async Task<ImportExportFormulaProjectGlobalMarketConstraintForSite> Map(FormulaProjectMaterialMarketConstraint globalMarketConstraint,
        double? marketPrice, bool exportPrices, Configuration configuration, ExportHelper exportHelper, Func<CodeInfo, bool> isValidAndLog)
    {
        var exportMarketMaterialForSite = new ImportExportFormulaProjectGlobalMarketConstraintForSite();

        // When SiteId is not -1, SetCode must set the site code; a false result returns null and
        // nothing else is mapped.
        if (globalMarketConstraint.SiteId != -1)
        {
            if (!await exportHelper.SetCode<ListSite>(x => exportMarketMaterialForSite.SiteCode = x, globalMarketConstraint.SiteId, isValidAndLog,
                configuration.Settings)) return null;
        }

        // The market price is a parameter rather than a value read from the constraint, so it can
        // be null independently of the copied values.
        exportMarketMaterialForSite.Price = marketPrice;
        exportMarketMaterialForSite.Consumption = globalMarketConstraint.VisualConsumption;
        exportMarketMaterialForSite.Minimum = globalMarketConstraint.VisualMinimum;
        exportMarketMaterialForSite.Maximum = globalMarketConstraint.VisualMaximum;
        exportMarketMaterialForSite.CostUnit = globalMarketConstraint.VisualCostUnit;
        exportMarketMaterialForSite.CostFrom = globalMarketConstraint.VisualCostFrom;
        exportMarketMaterialForSite.CostTill = globalMarketConstraint.VisualCostTill;
        // When exportPrices is false, LowerPrice and UpperPrice keep their defaults in the
        // returned record.
        if (exportPrices)
        {
            exportMarketMaterialForSite.LowerPrice = globalMarketConstraint.VisualLowerPrice;
            exportMarketMaterialForSite.UpperPrice = globalMarketConstraint.VisualUpperPrice;
        }

        return exportMarketMaterialForSite;
    }
}
